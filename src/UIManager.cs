using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One screen of the UI, found by name: a full state (one open at a time) or a popup (shown over it).
/// </summary>
public class UIState
{
	public string name;
	public GameObject StateObject;
}

/// <summary>
/// Opens and closes the UI's states and popups by name.
/// </summary>
public class UIManager : MonoBehaviour
{
	public static UIManager Instance;

	public List<UIState> states = new List<UIState> ();
	public List<UIState> popups = new List<UIState> ();
	public GameObject backBlock;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Closes the open state and the back block, then opens the named state.
	/// </summary>
	public UIState Open(string stateName)
	{
		CloseAllStates ();
		backBlock.SetActive (false);
		UIState state = states.Find (s => s.name == stateName);
		state.StateObject.SetActive (true);
		return state;
	}

	public void OpenPopup(string popupName)
	{
		popups.Find (p => p.name == popupName).StateObject.SetActive (true);
	}

	public void CloseAllStates()
	{
		states.ForEach (s => s.StateObject.SetActive (false));
	}

	public void CloseAllPopUps()
	{
		popups.ForEach (p => p.StateObject.SetActive (false));
	}

	/// <summary>
	/// Blocks input until the next state opens.
	/// </summary>
	public void SetBackBlock()
	{
		backBlock.SetActive (true);
	}

	/// <summary>
	/// Shows the unlocked timed gift in place of whatever popup was up.
	/// </summary>
	public void CheckGiftDisplay()
	{
		CloseAllPopUps ();
		OpenPopup ("TimedGiftPopUpState");
		OpenPopup ("CoinsUntilUnlockState");
	}
}
