using UnityEngine;

/// <summary>
/// A playable animal (a prefab in CharacterSelectControl.characters); a copy of it stands on the cube.
/// </summary>
public class Character : MonoBehaviour
{
	public int id;
	public string animalName;
	public MeshRenderer rend;

	public void ChangeCharacterMaterial(Material material)
	{
		rend.material = material;
	}
}
