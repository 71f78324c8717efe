using UnityEngine;

/// <summary>
/// The gift reveal state: it unlocks the gift, names it and shows its present.
/// </summary>
public class GiftOpenState : MonoBehaviour
{
	public bool showNotificationSlider;
	public string giftName;
	public Character giftCharacter;
	public string present;
	public int coins;
	public bool coinAmountShown;

	void OnEnable()
	{
		showNotificationSlider = false;
		giftName = "";
		giftCharacter = null;
		present = "";
		coins = 0;
		coinAmountShown = false;
	}

	public void UnlockCharacterById(int id)
	{
		CharacterOwnership.Instance.UnlockCharacter (id);
	}

	/// <summary>
	/// Picks any character; one owned already sets GameFlowManager's publicAlreadyOwned.
	/// </summary>
	public Character UnlockRandomCharacter()
	{
		Character[] characters = CharacterSelectControl.Instance.characters;
		Character picked = characters [Random.Range (0, characters.Length)];
		GameFlowManager.Instance.publicAlreadyOwned = CharacterOwnership.Instance.IsOwned (picked.id);
		UnlockCharacterById (picked.id);
		return picked;
	}

	public void SetName(string text)
	{
		giftName = text;
	}

	/// <summary>
	/// The revealed character, whose sound the reveal plays.
	/// </summary>
	public void SetCharacterSound(Character character)
	{
		giftCharacter = character;
	}

	public void SetRandomPresent()
	{
		present = "random present";
	}

	public void UnlockCoinAmount()
	{
		coinAmountShown = true;
	}

	/// <summary>
	/// The player gets the coins.
	/// </summary>
	public void SetCoins(int amount)
	{
		coins = amount;
		UserAssistant.LocalUser.currency += amount;
	}

	/// <summary>
	/// Collecting the timed gift (the one with the notification slider) starts the wait for the next.
	/// </summary>
	public void SetCoinPresent()
	{
		present = "coin present";
		if (showNotificationSlider) {
			TimedGift.Instance.StartNextWait ();
		}
	}
}
