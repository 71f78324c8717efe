using UnityEngine;
using System.Collections;

/// <summary>
/// The player's cube. The arrow keys move it one cell while input is on and not ignored; each move is judged by
/// GridLoader. The spawned character model stands on it.
/// </summary>
public class MoveCube : MonoBehaviour
{
	public GameObject character;

	bool _inputOn;
	bool _ignoreInput;

	// Move codes as GridLoader uses them: 0 right, 1 left, 2 forward.
	static readonly GridLoader.MoveDirection[] directions = {
		GridLoader.MoveDirection.Right,
		GridLoader.MoveDirection.Left,
		GridLoader.MoveDirection.Forward
	};

	public void IgnoreInput(bool ignore)
	{
		_ignoreInput = ignore;
	}

	public void SetInput(bool on)
	{
		_inputOn = on;
	}

	void Update()
	{
		if (!_inputOn || _ignoreInput)
			return;

		if (Input.GetKeyDown (KeyCode.RightArrow)) {
			Jump (0);
		} else if (Input.GetKeyDown (KeyCode.LeftArrow)) {
			Jump (1);
		} else if (Input.GetKeyDown (KeyCode.UpArrow)) {
			Jump (2);
		}
	}

	void Jump(int code)
	{
		ProcessJump ();
		PressMoveCube (code);
	}

	/// <summary>
	/// The character hops up and lands again.
	/// </summary>
	public void ProcessJump()
	{
		StartCoroutine (Hop ());
	}

	IEnumerator Hop()
	{
		character.transform.localPosition = Vector3.up * 0.5f;
		yield return new WaitForSeconds (0.15f);
		character.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Moves the cube one cell and has GridLoader judge the move. Works while input is ignored, so the lightning
	/// replay can drive it.
	/// </summary>
	public void PressMoveCube(int code)
	{
		GridLoader.Instance.GetCurrentPosition (directions [code]);
		Vector2 cell = GridLoader.Instance.currentTilePosition;
		transform.position = new Vector3 (cell.x, transform.position.y, cell.y);
	}

	public void TankCubeAndPillar(bool withPillar)
	{
		GridLoader.Instance.TankCubeAndPillar (withPillar);
	}
}
