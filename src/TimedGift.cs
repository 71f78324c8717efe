using UnityEngine;

/// <summary>
/// A free gift that unlocks after a wait on the device's clock; the wait is kept in PlayerPrefs as the minute the gift
/// unlocks, and the first launch starts it.
/// </summary>
public class TimedGift : MonoBehaviour
{
	public static TimedGift Instance;

	public int waitMinutes = 60;

	void Awake()
	{
		Instance = this;
		if (!PlayerPrefs.HasKey ("TimedGiftUnlockMinute")) {
			StartNextWait ();
		}
	}

	public bool CheckGiftUnlock()
	{
		return NowMinute () >= PlayerPrefs.GetInt ("TimedGiftUnlockMinute");
	}

	public void StartNextWait()
	{
		PlayerPrefs.SetInt ("TimedGiftUnlockMinute", NowMinute () + waitMinutes);
	}

	static int NowMinute()
	{
		return (int)(System.DateTimeOffset.UtcNow.ToUnixTimeSeconds () / 60);
	}
}
