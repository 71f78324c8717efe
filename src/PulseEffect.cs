/*
 * Each time the object is enabled, fades its renderer's material alpha from 0.5 to 0 over 0.3 s
 * while keeping the colour, then deactivates the object; the next enable restarts the pulse.
 */
using UnityEngine;
using System.Collections;

public class PulseEffect : MonoBehaviour
{

    public MeshRenderer rend;

    void OnEnable()
    {
        StartCoroutine(FadePathLerp());
    }

    IEnumerator FadePathLerp()
    {
        var duration = 0.3f;
        var startA = 0.5f;
        var i = 0.0f;
        var rate = 1.0f / duration;
        while (i < 1.0f)
        {
            i += Time.deltaTime * rate;
            float a = Mathf.Lerp(startA, 0.0f, i);
            rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, a);
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
