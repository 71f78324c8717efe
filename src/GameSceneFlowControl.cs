/*
 * On scene start, asks GameFlowManager which popups to show, waits the returned delay, then opens
 * LandingState and sets hasInitialisedLanding.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameSceneFlowControl : MonoBehaviour
{

	// Use this for initialization
	void Start()
	{
		StartCoroutine (DelayWhileSpawnNewContent (GameFlowManager.Instance.FetchLandingBehaviour()));
	}

	IEnumerator DelayWhileSpawnNewContent(float delay) {
		yield return new WaitForSeconds (delay);
		
		UIManager.Instance.Open ("LandingState");	
		GameFlowManager.Instance.hasInitialisedLanding = true;
	}

}
