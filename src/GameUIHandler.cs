using UnityEngine;

/// <summary>
/// The in-game overlay: the run's score, the swipe hint (0 right, 1 left, 2 forward, 4 none) and the new high score
/// banner.
/// </summary>
public class GameUIHandler : MonoBehaviour
{
	public int score;
	public int swipeHint = 4;
	public bool showingNewHighScore;

	public void IterateScore()
	{
		score = GridLoader.Instance.GetScore ();
	}

	public void ShowSwipe(int code)
	{
		swipeHint = code;
	}

	public void HideGameSwipe()
	{
		swipeHint = 4;
	}

	public void TriggerNewHighScore()
	{
		showingNewHighScore = true;
	}
}
