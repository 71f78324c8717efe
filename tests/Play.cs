using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Plays the game as built by the start: launches, key presses, frames, and a player who knows the route.
/// </summary>
static class Play
{
	static readonly KeyCode[] keys = { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.UpArrow };

	public static GridLoader Grid { get { return GridLoader.Instance; } }

	/// <summary>A first launch on a new device, up to the landing.</summary>
	public static void Install()
	{
		PlayerPrefs.DeleteAll ();
		UserAssistant.LocalUser = new UserAssistant.User ();
		Restart ();
	}

	/// <summary>The app is closed and launched again, up to the landing.</summary>
	public static void Restart()
	{
		if (GameFlowManager.Instance != null)
			Object.Destroy (GameFlowManager.Instance.gameObject);
		GameStart.Launch ();
		Wait (1.5f);
	}

	/// <summary>A launch with the given saved quest (index into the easy or hard list), started.</summary>
	public static void WithQuest(int index, int multiplier = 1)
	{
		PlayerPrefs.SetInt ("activeQuestArrayIndex", index);
		PlayerPrefs.SetInt ("activeQuestMultiplier", multiplier);
		Restart ();
	}

	public static void Wait(float seconds)
	{
		Engine.Step (0.05f, (int)(seconds / 0.05f + 0.5f));
	}

	public static void Move(int code)
	{
		Engine.Press (keys [code]);
		Engine.Step (0.05f);
	}

	public static GridLoader.GridChunk CurrentChunk()
	{
		float row = Grid.currentTilePosition.y;
		return Grid.GridChunks.Find (c => c != null && row >= c.chunkStartY && row < c.chunkStartY + c.gridLength);
	}

	/// <summary>The move onto the next route cell: 0 right, 1 left, 2 forward.</summary>
	public static int NextMove()
	{
		Vector2 at = Grid.currentTilePosition;
		List<Vector2> route = CurrentChunk ().solutionPath;
		Vector2 target = route.Count > 0 ? route [0] : new Vector2 (at.x, at.y + 1);
		return target.x > at.x ? 0 : target.x < at.x ? 1 : 2;
	}

	/// <summary>Follows the route from the home row onto the entry tile, with no lightning there to replay the rest.</summary>
	public static void ToEntry()
	{
		CurrentChunk ().firstTile.lightning.SetActive (false);
		while (Grid.onHomeBase)
			Move (NextMove ());
	}

	/// <summary>Follows the route of the current platform onto the next home row.</summary>
	public static void ClearPlatform()
	{
		GridLoader.GridChunk chunk = CurrentChunk ();
		while (CurrentChunk () == chunk)
			Move (NextMove ());
	}

	/// <summary>Steps off the side and waits for the next landing.</summary>
	public static void EndRun()
	{
		GridLoader run = Grid;
		while (!run.CheckGameOver ())
			Move (1);
		while (Grid == run)
			Engine.Step (0.05f);
		Wait (1.5f);
	}

	public static bool IsOpen(string screen)
	{
		UIState state = UIManager.Instance.states.Find (s => s.name == screen) ?? UIManager.Instance.popups.Find (s => s.name == screen);
		return state.StateObject.activeSelf;
	}

	public static string Quest()
	{
		return GameFlowManager.Instance.GetQuestProgress ();
	}
}
