using UnityEngine;

/// <summary>
/// The scene's sound effects, played through one source.
/// </summary>
public class AudioHandler : MonoBehaviour
{
	public static AudioHandler Instance;

	public AudioSource soundFx;
	public AudioClip clearPlatform;
	public AudioClip highScoreFlurry;
	public AudioClip lose;
	public float soundFxVolume = 1f;

	void Awake()
	{
		Instance = this;
	}
}
