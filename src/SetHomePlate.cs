/*
 * MakeFlag spawns a copy of flagObject parented to the position transform, snapped to its origin,
 * and hides pathObj.
 */
using UnityEngine;

public class SetHomePlate : MonoBehaviour
{
    public GameObject flagObject;
    public Transform position;

    public GameObject pathObj;

    public void MakeFlag()
    {
        GameObject flag = (GameObject)Instantiate(flagObject, position.position, flagObject.transform.rotation);
        flag.transform.parent = position;
        flag.transform.localPosition = Vector3.zero;
        pathObj.SetActive(false);
    }
}
