using UnityEngine;

/// <summary>
/// Which characters the player owns (kept in PlayerPrefs, so it lasts across scene loads and launches) and which
/// one is selected.
/// </summary>
public class CharacterOwnership : MonoBehaviour
{
	public static CharacterOwnership Instance;

	public int currentSelectedCharacter;
	// The character that a first launch selects (GridLoader's characters[1]) is owned from the start.
	public int starterCharacter = 1;
	public Material _unlockedMaterial;

	void Awake()
	{
		Instance = this;
	}

	public int GetCurrentSelectedCharacter()
	{
		return currentSelectedCharacter;
	}

	public bool IsOwned(int id)
	{
		return id == starterCharacter || PlayerPrefs.GetInt ("CharacterOwned" + id) == 1;
	}

	public void UnlockCharacter(int id)
	{
		PlayerPrefs.SetInt ("CharacterOwned" + id, 1);
	}

	public bool AllCharactersOwned()
	{
		return System.Array.TrueForAll (CharacterSelectControl.Instance.characters, character => IsOwned (character.id));
	}

	/// <summary>
	/// Returns the id of a character not owned yet, to lend.
	/// </summary>
	public int ReturnRandomCharacter()
	{
		Character[] unowned = System.Array.FindAll (CharacterSelectControl.Instance.characters, character => !IsOwned (character.id));
		return unowned [Random.Range (0, unowned.Length)].id;
	}
}
