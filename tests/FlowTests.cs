/*
 * Drives the flow manager through launches, finished runs and landings, and checks which popups
 * open, which gifts and loans are handed out, and how quests and coins are counted. Each test
 * starts from Play.Install, which wipes PlayerPrefs and the in-memory user, so no saved state
 * carries over between tests. The helpers below read the open main popups from UIManager and fetch
 * the gift screen from the second UI state. Runs end through Play.EndRun, which waits past the
 * reload so the next landing's popups are in place before they are read.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FlowTests
{
	static GameFlowManager Flow { get { return GameFlowManager.Instance; } }

	/// <summary>A landing as GameSceneFlowControl asks for it; returns the main popups it opened.</summary>
	static List<string> Landing()
	{
		UIManager.Instance.CloseAllPopUps ();
		Flow.FetchLandingBehaviour ();
		Play.Wait (0.5f);
		return OpenPopups ();
	}

	static List<string> OpenPopups()
	{
		List<string> open = new List<string> ();
		foreach (UIState popup in UIManager.Instance.popups) {
			// A popup counts as open when its state object is active; the coin counter is left out
			// so the lists hold only the main popups.
			if (popup.StateObject.activeSelf && popup.name != "CoinsUntilUnlockState")
				open.Add (popup.name);
		}
		return open;
	}

	static GiftOpenState Gift(GameFlowManager.GiftType type, int characterId = -1, int coins = 0)
	{
		Flow.ServeGiftPopUp (type, characterId, coins);
		Play.Wait (0.5f);
		Assert.True (Play.IsOpen ("GiftOpenState"));
		// The gift screen is taken from the second entry of UIManager's states, once the check
		// above has shown GiftOpenState is open.
		return UIManager.Instance.states [1].StateObject.GetComponent<GiftOpenState> ();
	}

	static int OnCube()
	{
		return Play.Grid.characterControl.character.GetComponent<Character> ().id;
	}

	[Fact]
	public void AFirstLaunchShowsTheTutorialThenTheFreeGiftUntilItIsCollected()
	{
		// A fresh install opens the tutorial popup alone.
		Play.Install ();
		Assert.Equal (new[] { "TutorialPopUpState" }, OpenPopups ());

		GameStart.Play ();
		Play.EndRun ();
		// A finished run before any gift has been collected offers the free gift over the landing.
		Assert.Equal (new[] { "FreeGiftPopUpState" }, OpenPopups ());
		Assert.True (Play.IsOpen ("LandingState"));

		Gift (GameFlowManager.GiftType.RandomCoins);
		// Collecting the free coin gift from zero leaves 120 coins, and the next finished run no
		// longer offers it.
		Assert.Equal (120, UserAssistant.LocalUser.currency);
		GameStart.Play ();
		Play.EndRun ();
		Assert.DoesNotContain ("FreeGiftPopUpState", OpenPopups ());
	}

	[Fact]
	public void TheLandingShowsOnePopupInPriorityOrder()
	{
		Play.Install ();
		// Quest 0 saved with 50 points: the launch shows only the cross-promo popup, and the next
		// landing shows only quest collection.
		PlayerPrefs.SetInt ("currentQuestScore", 50);
		Play.WithQuest (0);
		Assert.Contains ("CrossPromoPopUpState", Assert.Single (OpenPopups ()));
		Assert.Equal (new[] { "QuestCollectPopUpState" }, Landing ());

		Flow.SetQuest ();
		// Two tallies of 33 may already bring the earn-coins popup; if they do not, a third tally
		// must, and then it is the landing's only popup.
		Flow.AddGamesPlayedTally (33);
		Flow.AddGamesPlayedTally (33);
		if (!Landing ().Contains ("EarnCoinsPopUpState")) {
			Flow.AddGamesPlayedTally (33);
			Assert.Equal (new[] { "EarnCoinsPopUpState" }, Landing ());
		}

		// Four further tallies of zero bring the earn-coins popup back and show exactly one
		// interstitial ad.
		int interstitials = Ads.AdVendor.InterstitialsShown;
		for (int i = 0; i < 4; i++)
			Flow.AddGamesPlayedTally (0);
		Assert.Equal (new[] { "EarnCoinsPopUpState" }, Landing ());
		Assert.Equal (interstitials + 1, Ads.AdVendor.InterstitialsShown);

		// After one landing with SeenRatePopUp stored as 4, flagging the rate popup makes it the
		// next landing's only popup.
		PlayerPrefs.SetInt ("SeenRatePopUp", 4);
		Landing ();
		Flow.FlagRatePopUp ();
		Assert.Equal (new[] { "RateGamePopUp" }, Landing ());

		// An unlock minute of 0 makes the timed gift due, so it takes the landing; after
		// StartNextWait the landing shows one popup, either quest progress or the timed gift.
		PlayerPrefs.SetInt ("TimedGiftUnlockMinute", 0);
		Assert.Equal (new[] { "TimedGiftPopUpState" }, Landing ());

		TimedGift.Instance.StartNextWait ();
		Assert.Contains (Assert.Single (Landing ()), new[] { "QuestProgressState", "TimedGiftPopUpState" });
	}

	[Fact]
	public void FiveEasyQuestsComeFirstThenHardOnesNameAnOwnedCharacter()
	{
		// The first four quests set after an install come from the easy list, and their text names
		// no character; the fifth comes from the hard list and ends with the Fox.
		Play.Install ();
		for (int i = 0; i < 4; i++) {
			Flow.SetQuest ();
			Assert.Contains (Flow.ReturnQuest (), Flow.easyQuests);
		}
		Assert.DoesNotContain ("using", Play.Quest ());

		Flow.SetQuest ();
		Assert.Contains (Flow.ReturnQuest (), Flow.harderQuests);
		Assert.EndsWith ("using   the   Fox", Play.Quest ());
	}

	[Fact]
	public void HardQuestsCountOnlyWithTheirCharacterAndComeBackAfterARestart()
	{
		Play.Install ();
		// A saved hard quest for character 2 with 5 points shows 5 of 250 with the Pig. Points
		// scored while another character is selected leave it at 5, points with character 2 raise
		// it to 15, and the 15 is still there after a restart.
		PlayerPrefs.SetInt ("questCharacterId", 2);
		PlayerPrefs.SetInt ("currentQuestScore", 5);
		Play.WithQuest (0, 6);
		Assert.Equal ("Accumulate   points!  (5/250)  using   the   Pig", Play.Quest ());

		Flow.UpdateQuest (10);
		Assert.Contains ("(5/250)", Play.Quest ());
		CharacterOwnership.Instance.currentSelectedCharacter = 2;
		Flow.UpdateQuest (10);
		Assert.Contains ("(15/250)", Play.Quest ());

		Play.Restart ();
		Assert.Equal ("Accumulate   points!  (15/250)  using   the   Pig", Play.Quest ());
	}

	[Fact]
	public void ALoanPutsTheCharacterOnTheCubeForThreeRuns()
	{
		// With gift unlock tier 2 after a restart, the next finished run offers a loan.
		Play.Install ();
		Play.Restart ();
		UserAssistant.LocalUser.giftUnlockTier = 2;
		GameStart.Play ();
		Play.EndRun ();
		Assert.Equal (new[] { "LoanCharacterPopUpState" }, OpenPopups ());

		Character loaned = Flow.LoanedCharacterInfo ();
		// The loaned character is not owned; after the loan is accepted and spawned, it stands on
		// the cube with the Unlocked material.
		Assert.False (CharacterOwnership.Instance.IsOwned (loaned.id));
		Flow.AcceptLoanCharacter (true);
		Flow.SpawnLoanedCharacter ();
		Assert.Equal (loaned.id, OnCube ());
		Assert.Equal ("Unlocked", Play.Grid.characterControl.character.GetComponent<Character> ().rend.material.name);

		// The loaned character stays on the cube through two further runs, each ending on the loan
		// popup again. The third run ends the loan: character 1 is back, no loan is in use and the
		// next character is set to spawn at random.
		for (int run = 1; run <= 2; run++) {
			GameStart.Play ();
			Play.EndRun ();
			Assert.Equal (loaned.id, OnCube ());
			Assert.Equal (new[] { "LoanCharacterPopUpState" }, OpenPopups ());
		}
		GameStart.Play ();
		Play.EndRun ();
		Assert.Equal (1, OnCube ());
		Assert.False (Flow.UsingLoanedCharacter ());
		Assert.True (CharacterSelectControl.Instance.spawnRandomCharacter);
	}

	[Fact]
	public void EachGiftTypeUnlocksAndNamesItsGift()
	{
		Play.Install ();
		Play.Restart ();

		// A specified-character gift unlocks character 3 and names it Cow.
		GiftOpenState gift = Gift (GameFlowManager.GiftType.SpecifiedCharacter, 3);
		Assert.True (CharacterOwnership.Instance.IsOwned (3));
		Assert.Equal ("Cow!", gift.giftName);

		gift = Gift (GameFlowManager.GiftType.RandomCharacter);
		Assert.True (CharacterOwnership.Instance.IsOwned (gift.giftCharacter.id));
		// A random-character gift is named TRY AGAIN when it lands on an owned character; once
		// characters 0 and 2 are unlocked too, the test expects every random pick to be owned.
		Assert.Equal (Flow.publicAlreadyOwned ? "TRY  AGAIN!" : gift.giftCharacter.name + "!", gift.giftName);
		CharacterOwnership.Instance.UnlockCharacter (0);
		CharacterOwnership.Instance.UnlockCharacter (2);
		Assert.Equal ("TRY  AGAIN!", Gift (GameFlowManager.GiftType.RandomCharacter).giftName);

		// Random coins plus 75 specified coins total 95, so the random coin gift here gives 20.
		Gift (GameFlowManager.GiftType.RandomCoins);
		Gift (GameFlowManager.GiftType.SpecifiedCoins, -1, 75);
		Assert.Equal (95, UserAssistant.LocalUser.currency);

		// A due timed gift pays 100, 110 or 120 coins on top of the 95, and afterwards it is no
		// longer due.
		PlayerPrefs.SetInt ("TimedGiftUnlockMinute", 0);
		gift = Gift (GameFlowManager.GiftType.RandomCoinTimedGift);
		Assert.Contains (gift.coins, new[] { 100, 110, 120 });
		Assert.Equal (95 + gift.coins, UserAssistant.LocalUser.currency);
		Assert.False (TimedGift.Instance.CheckGiftUnlock ());
	}

	[Fact]
	public void CoinCapShowsTheLoanOrLinksGameServicesOnceOrTheTimedGift()
	{
		// With the game-services link check set, the first coin-cap check opens the link popup and
		// the second opens the timed gift instead. Once a loan is initialised and declined, the
		// coin cap opens the loan popup.
		Play.Install ();
		Flow.SetLinkGameServiceCheck ();
		UIManager.Instance.CloseAllPopUps ();
		Flow.CheckCoinCap ();
		Assert.Equal (new[] { "LinkToGameServicesPopUp" }, OpenPopups ());
		UIManager.Instance.CloseAllPopUps ();
		Flow.CheckCoinCap ();
		Assert.Equal (new[] { "TimedGiftPopUpState" }, OpenPopups ());

		Flow.LoanCharacterInitialise ();
		Flow.AcceptLoanCharacter (false);
		UIManager.Instance.CloseAllPopUps ();
		Flow.CheckCoinCap ();
		Assert.Equal (new[] { "LoanCharacterPopUpState" }, OpenPopups ());
	}

	[Fact]
	public void AResumeAfterTheLandingShowsTheUnlockedTimedGiftButNotAfterAnAd()
	{
		// Relaunching after destroying the flow manager makes a resume arrive right at launch, and
		// the due timed gift does not open then. After the landing settles, a resume during an ad
		// shows nothing, and the following resume opens the timed gift alone.
		Play.Install ();
		Object.Destroy (Flow.gameObject);
		GameStart.Launch ();
		PlayerPrefs.SetInt ("TimedGiftUnlockMinute", 0);
		Engine.Pause (true);
		Engine.Pause (false);
		Assert.False (Play.IsOpen ("TimedGiftPopUpState"));

		Play.Wait (1.5f);
		UIManager.Instance.CloseAllPopUps ();
		Flow.isWatchingAd = true;
		Engine.Pause (true);
		Engine.Pause (false);
		Assert.False (Play.IsOpen ("TimedGiftPopUpState"));

		Engine.Pause (true);
		Engine.Pause (false);
		Assert.Equal (new[] { "TimedGiftPopUpState" }, OpenPopups ());
	}
}
