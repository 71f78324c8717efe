using UnityEngine;
using System.Collections;

/// <summary>
/// One floor tile of a platform (prefabs PartA and PartB), pooled and reused. GridLoader places it and marks it as a
/// home plate or a route tile; the cube's steps pick up what lies on it. From the fifth platform it shakes and falls
/// on GridLoader's timer.
/// </summary>
public class TilePos : MonoBehaviour
{
	public GridLoader gridLoader;
	public int fallIndex;
	public Vector2 TilePosition;
	public bool isFirstSolutionTile;

	public SetHomePlate homePlate;
	public GameObject pathObj;
	public GameObject coin;
	public GameObject lightning;
	public GameObject pulse;
	public GameObject confetti;

	bool _isLastSolutionTile;
	bool _isHome;
	bool _isPath;
	float _shakeDelay;
	Coroutine _timer;
	Coroutine _fade;

	/// <summary>
	/// The last route tile of a platform carries its coin.
	/// </summary>
	public bool isLastSolutionTile
	{
		get { return _isLastSolutionTile; }
		set {
			_isLastSolutionTile = value;
			coin.SetActive(value);
		}
	}

	/// <summary>
	/// Forgets everything from the tile's earlier use: route, flag, pickups and effects.
	/// </summary>
	public void Initialise(Vector2 position, float shakeDelay)
	{
		TilePosition = position;
		_shakeDelay = shakeDelay;
		isFirstSolutionTile = false;
		isLastSolutionTile = false;
		ChangeToNormal ();
		lightning.SetActive (false);
		pulse.SetActive (false);
		confetti.SetActive (false);
		for (int i = homePlate.position.childCount - 1; i >= 0; i--) {
			Destroy (homePlate.position.GetChild (i).gameObject);
		}
	}

	public void ChangeToNormal()
	{
		_isHome = false;
		_isPath = false;
		pathObj.SetActive (false);
	}

	public void ChangeToHome()
	{
		_isHome = true;
	}

	/// <summary>
	/// Home plates are safe: a step onto one never ends the run.
	/// </summary>
	public bool IsSafePlate()
	{
		return _isHome;
	}

	/// <summary>
	/// side is -1 on the left corner and 1 on the right, so the flag stands on the platform's outer edge.
	/// </summary>
	public void SetFlagOn(int side)
	{
		homePlate.position.localPosition = new Vector3 (side * 0.4f, 0.5f, 0);
		homePlate.MakeFlag ();
	}

	/// <summary>
	/// The tile rises into place, row by row.
	/// </summary>
	public void AnimateIn(int row)
	{
		Vector3 rest = transform.position;
		transform.position = rest - Vector3.up * 10;
		StartCoroutine (MoveTo (rest, 0.3f, row * 0.05f));
	}

	public void SetSolutionPathVector(Vector2 previous, Vector2 next)
	{
		_isPath = true;
	}

	public bool IsPath()
	{
		return _isPath;
	}

	/// <summary>
	/// Shows the tile as route and keeps it shown.
	/// </summary>
	public void ChangeToPath(float delay = 0)
	{
		if (_fade != null)
			StopCoroutine (_fade);
		ShowTilePath ();
	}

	public void ShowTilePath()
	{
		pathObj.SetActive (true);
	}

	/// <summary>
	/// Shows the tile as route, then turns it back to floor once delay and fadeTime have passed.
	/// </summary>
	public void FadePath(float fadeTime, float delay)
	{
		ChangeToPath ();
		_fade = StartCoroutine (HidePath (delay + fadeTime));
	}

	IEnumerator HidePath(float after)
	{
		yield return new WaitForSeconds (after);
		pathObj.SetActive (false);
	}

	public void SpawnLightning()
	{
		lightning.SetActive (true);
	}

	/// <summary>
	/// The cube reached this route tile. A lightning pickup replays the rest of the route once this move is judged;
	/// the coin goes to the player.
	/// </summary>
	public void TriggerPickup()
	{
		if (lightning.activeSelf) {
			lightning.SetActive (false);
			if (GameFlowManager.Instance.ReturnQuest ().questType == 2) {
				GameFlowManager.Instance.UpdateQuest (1);
			}
			StartCoroutine (AutoComplete ());
		}
		if (coin.activeSelf) {
			coin.SetActive (false);
			gridLoader.coinsCollected += 1;
			if (GameFlowManager.Instance.ReturnQuest ().questType == 3) {
				GameFlowManager.Instance.UpdateQuest (1);
			}
			UserAssistant.LocalUser.currency += 1;
		}
	}

	IEnumerator AutoComplete()
	{
		yield return new WaitForEndOfFrame ();
		gridLoader.AutoCompletePoints ();
	}

	public void SetTimerOffset(float offset)
	{
		_timer = StartCoroutine (ShakeAndFall (offset));
	}

	/// <summary>
	/// After the offset the tile shakes for its shake delay, then falls. The cube still on it ends the run as a wrong
	/// step does, and falls with it.
	/// </summary>
	IEnumerator ShakeAndFall(float offset)
	{
		yield return new WaitForSeconds (offset);
		Vector3 rest = transform.position;
		for (float shaken = 0; shaken < _shakeDelay; shaken += Time.deltaTime) {
			transform.position = new Vector3 (rest.x + (shaken % 0.1f < 0.05f ? 0.05f : -0.05f), rest.y, rest.z);
			yield return null;
		}
		transform.position = rest;
		if (gridLoader.currentTilePosition == TilePosition && !gridLoader.CheckGameOver ()) {
			gridLoader._gameOver = true;
			gridLoader.characterControl.SetInput (false);
			gridLoader.characterControl.TankCubeAndPillar (true);
		} else {
			Fall (0);
		}
	}

	public void StopTrackingPillar()
	{
		if (_timer != null)
			StopCoroutine (_timer);
	}

	/// <summary>
	/// The tile under the cube at the run's end drops.
	/// </summary>
	public void TankCube()
	{
		Fall (0);
	}

	/// <summary>
	/// A cleared platform drops away, row by row.
	/// </summary>
	public void ClearGrid()
	{
		StopTrackingPillar ();
		Fall (fallIndex * 0.1f);
	}

	void Fall(float delay)
	{
		StartCoroutine (MoveTo (transform.position - Vector3.up * 20, 1.5f, delay));
	}

	IEnumerator MoveTo(Vector3 target, float time, float delay)
	{
		yield return new WaitForSeconds (delay);
		StartCoroutine (gridLoader.MoveObjectDown (transform, transform.position, target, time));
	}

	public void ConfettiParticlePlay()
	{
		Replay (confetti);
	}

	public void FinishTileEffect()
	{
		Replay (pulse);
	}

	public void BounceLineFade()
	{
		Replay (pulse);
	}

	void Replay(GameObject effect)
	{
		effect.SetActive (false);
		effect.SetActive (true);
	}

	public void StopCoroutinesBeforePool()
	{
		StopAllCoroutines ();
	}
}
