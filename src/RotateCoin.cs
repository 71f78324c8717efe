/*
 * Spins the object at speed degrees per second about its forward axis, or about its up axis when
 * isLightning is set.
 */
using UnityEngine;

public class RotateCoin : MonoBehaviour
{
	public bool isLightning = false;
    public 	float		speed = 150f;

    void	Update ()
    {
			if (!isLightning) {
	        transform.Rotate(Vector3.forward * Time.deltaTime * speed);
			} else {
					transform.Rotate(Vector3.up * Time.deltaTime * speed);
			}
    }
}
