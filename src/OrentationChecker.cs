/*
 * Keeps the camera's orthographic size matched to the screen orientation, 7.75 in portrait and 5
 * in landscape, at start and every frame.
 */
using UnityEngine;

public class OrentationChecker : MonoBehaviour 
{

	public Camera cam;

	int currentRot;

	// Use this for initialization
	void Start () 
	{
		SetCurrentRot ();
	}

	void SetCurrentRot()
	{
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown){
			currentRot = 0;
		} else {
			currentRot = 1;
		}
		ChangeOrientation (currentRot);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Orientations that are neither portrait nor landscape stay -1, which ChangeOrientation
		// treats as landscape.
		int rotToUse = -1;

		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown){
			rotToUse = 0;
		}
		if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) {
			rotToUse = 1;
		}

		if (rotToUse != currentRot) {
			ChangeOrientation(rotToUse);
		}
	}

	void ChangeOrientation(int dir = 0)
	{
		if (dir == 0) {
			currentRot = 0;
			cam.orthographicSize = 7.75f;
		} else {
			currentRot = 1;
			cam.orthographicSize = 5;
		}
	}
}
