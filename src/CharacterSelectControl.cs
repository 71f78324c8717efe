using UnityEngine;

/// <summary>
/// Knows every playable character and puts the chosen one on the cube.
/// </summary>
public class CharacterSelectControl : MonoBehaviour
{
	public static CharacterSelectControl Instance;

	public Character[] characters;
	public bool spawnRandomCharacter;

	void Awake()
	{
		Instance = this;
	}

	public Character ReturnCharacterObjectById(int id)
	{
		return System.Array.Find (characters, character => character.id == id);
	}

	public Character GetRandomOwnedCharacter()
	{
		Character[] owned = System.Array.FindAll (characters, character => CharacterOwnership.Instance.IsOwned (character.id));
		return owned [Random.Range (0, owned.Length)];
	}

	/// <summary>
	/// Replaces the model on the cube with a copy of the character and returns it.
	/// </summary>
	public GameObject ChangeGameCharacter(int id, bool select)
	{
		MoveCube cube = GridLoader.Instance.characterControl;
		if (cube.character != null) {
			Destroy (cube.character);
		}
		cube.character = (GameObject)Instantiate (ReturnCharacterObjectById (id).gameObject);
		cube.character.transform.parent = cube.transform;
		cube.character.transform.localPosition = Vector3.zero;
		return cube.character;
	}
}
