/*
 * Singleton that lives across scenes and decides what the landing screen shows after each game.
 * The options are the first-run tutorial, cross promotion, interstitial ads, coin-earning prompts,
 * the rate prompt, timed gifts, a loaned character or quest progress. FetchLandingBehaviour checks
 * these cases in a fixed priority order, opens the matching popups through UIManager and returns
 * the delay the landing scene waits. AddGamesPlayedTally feeds the per-game counters those checks
 * read, and the loan and quest methods keep state between landings. The quest choice, its progress
 * and the easy-to-hard multiplier are saved in ObscuredPrefs and restored in Awake, so a quest
 * survives a restart.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using BitAnalytics;
using TBM.Server;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameFlowManager : MonoBehaviour
{

	/// <summary>
	/// Selects which branch of GiftPopUpDelay fills the gift screen; only SpecifiedCharacter uses
	/// characterId and only SpecifiedCoins uses coinAmount.
	/// </summary>
	public enum GiftType
	{
		RandomCharacter,
		SpecifiedCharacter,
		RandomCoins,
		SpecifiedCoins,
		RandomCoinTimedGift
	}

	/// <summary>
	/// Set in Awake; GameSceneFlowControl and other scripts reach the manager through it.
	/// </summary>
	public static GameFlowManager Instance;
	/// <summary>
	/// Stays false until the landing scene has opened LandingState; OnApplicationPause does nothing
	/// before then.
	/// </summary>
	public bool hasInitialisedLanding;

	//AD VARS
	ObscuredInt _gamesPlayedTarget = 0;
	/// <summary>
	/// _gamesPlayedTotal and _gamesPlayedScore grow in AddGamesPlayedTally and are cleared only by
	/// ResetVideoChanceState; _gamesPlayedTarget (2 or 3) is the count at which the average score
	/// is tested.
	/// </summary>
	ObscuredInt _gamesPlayedTotal = 0;
	ObscuredInt _gamesPlayedScore = 0;
	/// <summary>
	/// An interstitial is attempted once _gamesSinceInterstitial reaches this value.
	/// </summary>
	ObscuredInt _interstitialFrequency = 4;
	ObscuredInt _gamesSinceInterstitial = 0;
	ObscuredInt _interstitialsViewed = 0;
	ObscuredInt _interstitialVideoFrequency = 5;
	/// <summary>
	/// Counts games since the last cross promo check; at 20 or more a promo is considered again.
	/// </summary>
	ObscuredInt _crossPromoCount = 0;
	/// <summary>
	/// Raised by IterateLoanedCharacterUse; the loan expires on the landing where this has reached
	/// 3.
	/// </summary>
	ObscuredInt _loanUsedCount = 0;
	ObscuredBool _loanedActive = false;
	ObscuredInt _loanedBonus ;
	ObscuredInt _loanedCharacter;
	Character _loanedCharacterObject;
	bool _wasUsingRandom;
	/// <summary>
	/// Character to switch back to when the loan ends, captured just before a loan is offered.
	/// </summary>
	ObscuredInt _characterBeforeLoan;
	bool _seenPromo;
	bool _showLinkGameServices;
	int ratePopUpCount;
	bool showRatePopUp;
	ObscuredInt _freeGiftChance = 8;
	ObscuredInt _firstRunProgress = 0;
	ObscuredBool _isFirstRun;
	ObscuredBool _hasRecievedGift = false;

	/// <summary>
	/// Marks a first run only while the tutorial is incomplete, and calls SetCompletedTutorial
	/// straight away.
	/// </summary>
	public void SetFirstRunState()
	{
		if(!UserAssistant.IsTutorialComplete()) {
			_isFirstRun = true;
			_firstRunProgress = 0;
			UserAssistant.SetCompletedTutorial(null);
		}
	}

	public void ClearFirstRunState()
	{
		_isFirstRun = false;
		_firstRunProgress = 0;
		UserAssistant.SetCompletedTutorial(null);
	}

	/// <summary>
	/// When true, the next resume in OnApplicationPause is ignored and the flag is cleared.
	/// </summary>
	[HideInInspector] public bool isWatchingAd = false;

	/// <summary>
	/// Read by GiftPopUpDelay right after UnlockRandomCharacter to choose the TRY AGAIN label over
	/// the character name.
	/// </summary>
	[HideInInspector] public bool publicAlreadyOwned = false;

	private void Awake()
	{
		hasInitialisedLanding = false;
		Instance = this;
		DontDestroyOnLoad(gameObject);
		isWatchingAd = false;
		SetFirstRunState ();
		CalculateVideoAdWaitTarget ();

		if (!PlayerPrefs.HasKey ("SeenRatePopUp")) {
			PlayerPrefs.SetInt ("SeenRatePopUp", 0);
		}

		// A missing multiplier is stored as 0, overriding the field default of 1, so a fresh
		// install begins with easy quests.
		if (!ObscuredPrefs.HasKey ("activeQuestMultiplier")) {
			ObscuredPrefs.SetInt ("activeQuestMultiplier", 0);
		}
		_activeQuestMultiplier = ObscuredPrefs.GetInt ("activeQuestMultiplier");

		Debug.Log ("MULTIPLIER! " + _activeQuestMultiplier);

		SetUpAds();
		// Runs after the multiplier is loaded, because it picks the easy or hard list from that
		// value.
		SetQuestAwake ();
	}

	private void SetQuestAwake()
	{
		//QUESTING ENABLED
		if (ObscuredPrefs.HasKey("activeQuestArrayIndex")) {

			// SetQuest saves the multiplier after raising it, so a stored 5 means the index was
			// picked from easyQuests (at 4) and 6 means harderQuests.
			if (_activeQuestMultiplier <= 5) {
				//EASY QUEST

				_activeQuest = easyQuests [ObscuredPrefs.GetInt ("activeQuestArrayIndex")];
				_activeQuestProgress = ObscuredPrefs.GetInt ("currentQuestScore");
				_questStarted = true;
			} else {
				//HARD QUEST

				_currentQuestCharacter = CharacterSelectControl.Instance.ReturnCharacterObjectById (ObscuredPrefs.GetInt("questCharacterId"));
				Debug.Log ("Trying to set the character requirement! " + _currentQuestCharacter.name);
				_activeQuest = harderQuests [ObscuredPrefs.GetInt ("activeQuestArrayIndex")];
				_activeQuestProgress = ObscuredPrefs.GetInt ("currentQuestScore");
				_questStarted = true;

			}

		} else {
			SetQuest ();
		}

	}

	private void SetUpAds()
	{
		Ads.AdVendor.Init("YOUR_AD_VENDOR_APP_KEY");
	}

	/// <summary>
	/// Returns seconds to wait before LandingState opens; each returning branch has already opened
	/// its popups. The first matching case wins, while the interstitial and loan-expiry checks run
	/// without returning.
	/// </summary>
	public float FetchLandingBehaviour()
	{
		// The gift state is read once here and reused by the later timed gift branch.
		bool timedGift = TimedGift.Instance.CheckGiftUnlock();
		ratePopUpCount = PlayerPrefs.GetInt ("SeenRatePopUp");


		Debug.Log (_activeQuest.questText + " : " + _activeQuest.requiredScore);
		Debug.Log ("Is the quest complete? " + CheckQuestCompletion ());


		// _firstRunProgress counts first-run landings: the first shows the tutorial after a short
		// delay, and the second and later show the free gift.
		if (_isFirstRun) {
			_seenPromo = true;

			_firstRunProgress += 1;
			if (_firstRunProgress == 1) {
				Analytics.Event("Start Tutorial Steps");
				StartCoroutine (SpawnTutorialPopUp ());
				return 0;
			} else if (_firstRunProgress >= 2) {
				UIManager.Instance.OpenPopup("FreeGiftPopUpState");
				UIManager.Instance.OpenPopup("CoinsUntilUnlockState");
				return 1f;
			}
			return 0;
		} else if (!_seenPromo || _crossPromoCount >= 20) {
			if (!UsingLoanedCharacter ()) {
				_crossPromoCount = 0;
				if (UserAssistant.DisplayAds () || !_seenPromo) {
					StartCoroutine (SpawnCrossPromo ());
					return 0;
				}
			}
		}

		// The counter resets only when an interstitial is actually shown, so an unavailable ad is
		// retried on the next landing.
		if (_gamesSinceInterstitial >= _interstitialFrequency) {
			if (UserAssistant.DisplayAds ()) {
				if (Ads.AdVendor.InterstitialAvailable ()) {
					Debug.Log ("Display ads? " + UserAssistant.DisplayAds ());
					_gamesSinceInterstitial = 0;
					Ads.AdVendor.ShowInterstitial ();
				}
			}
		} 

		// At expiry the previous character is restored before the later checks run.
		if (_loanedActive){
			if (_loanUsedCount >= 3) {
				Analytics.Event ("Loan Character Expired", _loanedCharacterObject.name, "Loan Character Expired");
				ResetLoanedState (true);
			}
		}

		if (CheckQuestCompletion ()) {

			UIManager.Instance.OpenPopup ("QuestCollectPopUpState");
			UIManager.Instance.OpenPopup ("CoinsUntilUnlockState");

			return 0f;
		}

		// This whole block is skipped while a loan is active or a timed gift is ready.
		if (!UsingLoanedCharacter () && !TimedGift.Instance.CheckGiftUnlock ()) {
			if (_gamesPlayedTarget == _gamesPlayedTotal) {
				Debug.Log ("You reached your game play target so try serve an ad!");

				// Integer division happens before the float assignment: a target of 3 with scores
				// 10, 10 and 15 gives 35 / 3 = 11, which is above 10.
				float averageScore = _gamesPlayedScore / _gamesPlayedTarget;
				Debug.Log ("Average score is " + averageScore);
				if (averageScore > 10) {
					UIManager.Instance.OpenPopup("EarnCoinsPopUpState");
					UIManager.Instance.OpenPopup("CoinsUntilUnlockState");
					ResetVideoChanceState();
					return 1;
				}

			} 

			// If the target is reached with a low average, the tally keeps growing, and from the
			// fourth game this prompt opens regardless of score.
			if (_gamesPlayedTotal >= 4 && !TimedGift.Instance.CheckGiftUnlock()) {
				UIManager.Instance.OpenPopup("EarnCoinsPopUpState");
				UIManager.Instance.OpenPopup("CoinsUntilUnlockState");
				ResetVideoChanceState();
				return 1;
			}

			// Set by FlagRatePopUp and cleared here, so the prompt opens once per flag.
			if (showRatePopUp)
			{
				UIManager.Instance.OpenPopup ("RateGamePopUp");
				UIManager.Instance.OpenPopup ("CoinsUntilUnlockState");
				showRatePopUp = false;
				return 0.5f;
			}

		}

		if (timedGift && !UsingLoanedCharacter()) {
			UIManager.Instance.OpenPopup("TimedGiftPopUpState");
			UIManager.Instance.OpenPopup("CoinsUntilUnlockState");
			return 0f;
		}


		// A loan is offered only when some character is still unowned and giftUnlockTier is at
		// least 2.
		if ( !CharacterOwnership.Instance.AllCharactersOwned() && UserAssistant.LocalUser.giftUnlockTier >= 2){
			if (!_loanedActive) {
				bool forceSpawn = false;
				// The first offer is forced once for players with under 100 coins; the pref key
				// stops it repeating.
				if (!PlayerPrefs.HasKey ("ShownLoanCharacter")) {
					if (UserAssistant.LocalUser.currency < 100) {
						forceSpawn = true;
						PlayerPrefs.SetInt("ShownLoanCharacter", 1);
					}
				}
				// Otherwise there is a 20 percent chance, since Range(0, 100) yields 0 to 99.
				int randomNum = Random.Range (0, 100);	
				if (randomNum < 20 || forceSpawn) {
					_characterBeforeLoan = CharacterOwnership.Instance.currentSelectedCharacter;
					LoanCharacterInitialise ();
					UIManager.Instance.OpenPopup ("LoanCharacterPopUpState");
					return 0.5f;
				}
			} else if (_loanedActive) {
				UIManager.Instance.OpenPopup ("LoanCharacterPopUpState");
				return 0.5f;
			}

		}

		// Three in four of the remaining landings show quest progress; setting _questStarted lets
		// UpdateQuest start counting.
		if (!CheckQuestCompletion () && Random.Range(0,100) < 75) {
			_questStarted = true;
			UIManager.Instance.OpenPopup ("QuestProgressState");
			UIManager.Instance.OpenPopup ("CoinsUntilUnlockState");

			return 0f;
		}

		UIManager.Instance.OpenPopup ("TimedGiftPopUpState");
		UIManager.Instance.OpenPopup ("CoinsUntilUnlockState");
		return 0;
	}

	/// <summary>
	/// Uses the count read at the last FetchLandingBehaviour call; any value of 4 or more except
	/// 1000 arms the prompt for the next landing.
	/// </summary>
	public void FlagRatePopUp()
	{
		if (ratePopUpCount >= 4 && ratePopUpCount != 1000) {
			showRatePopUp = true;
		}
	}

	/// <summary>
	/// The loan popup takes priority; otherwise a link prompt armed by SetLinkGameServiceCheck
	/// shows once before the usual gift states.
	/// </summary>
	public void CheckCoinCap()
	{
		if (UsingLoanedCharacter ()) {
			UIManager.Instance.OpenPopup("LoanCharacterPopUpState");
		} else {
			if (_showLinkGameServices) {
				_showLinkGameServices = false;
				UIManager.Instance.OpenPopup ("LinkToGameServicesPopUp");
			} else {
				UIManager.Instance.OpenPopup ("TimedGiftPopUpState");
				UIManager.Instance.OpenPopup ("CoinsUntilUnlockState");
			}
		}
	}

	/// <summary>
	/// Picks a new target and clears the tally, so the next average covers a fresh set of games.
	/// </summary>
	private void ResetVideoChanceState()
	{
		Debug.Log ("Resetting values");
		CalculateVideoAdWaitTarget();
		_gamesPlayedTotal = 0;
		_gamesPlayedScore = 0;
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, giving 2 or 3.
	/// </summary>
	private void CalculateVideoAdWaitTarget()
	{
		int ranNum = Random.Range (2, 4);
		_gamesPlayedTarget = ranNum;
		Debug.Log ("Will be waiting " + _gamesPlayedTarget + " turns until it will try serve an ad");
	}

	/// <summary>
	/// Updates the video-chance average, interstitial spacing and cross promo counters together,
	/// once per call.
	/// </summary>
	public void AddGamesPlayedTally(int score)
	{
		_gamesPlayedScore += score;
		_gamesPlayedTotal += 1;
		_gamesSinceInterstitial += 1;
		_crossPromoCount += 1;
		Debug.Log ("We now stand at " + _gamesPlayedTotal + " games played and a score of " + _gamesPlayedScore);
	}

	/// <summary>
	/// Prepares a loan without activating it; AcceptLoanCharacter makes it active. The bonus comes
	/// from PickBonusAmount, which returns 100.
	/// </summary>
	public void LoanCharacterInitialise()
	{
		_loanedCharacter = CharacterOwnership.Instance.ReturnRandomCharacter();
		_loanUsedCount = 0;
		_loanedCharacterObject = CharacterSelectControl.Instance.ReturnCharacterObjectById(_loanedCharacter);
		_loanedBonus = PickBonusAmount();
	}

	/// <summary>
	/// wasUsingRandom is kept so ResetLoanedState can restore the random-character setting.
	/// </summary>
	public void AcceptLoanCharacter(bool wasUsingRandom)
	{
		_loanedActive = true;
		_wasUsingRandom = wasUsingRandom;
		Analytics.Event ("Accepted Loan Character", _loanedCharacterObject.name, "Loan Character Accept");
	}

	public Character LoanedCharacterInfo()
	{
		return _loanedCharacterObject;
	}

	private int PickBonusAmount()
	{
		return 100;
	}

	/// <summary>
	/// Returns the uses counted so far by IterateLoanedCharacterUse; the loan expires once this
	/// reaches 3.
	/// </summary>
	public int RemainingLoanTurns()
	{
		return _loanUsedCount;
	}

	public void IterateLoanedCharacterUse()
	{
		_loanUsedCount += 1;
	}

	public int BonusAmount()
	{
		return _loanedBonus;
	}

	/// <summary>
	/// Clears the loan and restores the random-character flag; with change true it also switches
	/// back to the character saved before the loan. _loanedCharacterObject stays set.
	/// </summary>
	public void ResetLoanedState(bool change = true)
	{
		_loanedBonus = 0;
		_loanUsedCount = 0;
		_loanedCharacter = -1;
		_loanedActive = false;
		CharacterSelectControl.Instance.spawnRandomCharacter = _wasUsingRandom;
		_wasUsingRandom = false;
		if (change) {
			CharacterSelectControl.Instance.ChangeGameCharacter(_characterBeforeLoan, false);
		}
	}

	public bool UsingLoanedCharacter()
	{
		return _loanedActive;
	}

	/// <summary>
	/// Swaps in the loaned character and applies CharacterOwnership's unlocked material to it.
	/// </summary>
	public void SpawnLoanedCharacter()
	{
		GameObject characterObj = CharacterSelectControl.Instance.ChangeGameCharacter (_loanedCharacter, false);
		characterObj.GetComponent<Character> ().ChangeCharacterMaterial (CharacterOwnership.Instance._unlockedMaterial);
	}


	IEnumerator SpawnTutorialPopUp()
	{
		yield return new WaitForSeconds (0.35f);
		UIManager.Instance.OpenPopup ("TutorialPopUpState");
	}

	/// <summary>
	/// Opens one of four promo popups at equal odds (Range(0, 4) yields 0 to 3), then marks the
	/// promo as seen.
	/// </summary>
	IEnumerator SpawnCrossPromo()
	{
		yield return new WaitForSeconds (0.2f);
		int ranNum = Random.Range(0,4);
		switch (ranNum) {
		case 0: 
			UIManager.Instance.OpenPopup("MMRCrossPromoPopUpState");
			break;
		case 1:
			UIManager.Instance.OpenPopup("ForestHomeCrossPromoPopUpState");
			break;
		case 2:
			UIManager.Instance.OpenPopup("WRTCrossPromoPopUpState");
			break;
		case 3:
			UIManager.Instance.OpenPopup("HammerTimeCrossPromoPopUpState");
			break;
		}
		_seenPromo = true;
	}

	/// <summary>
	/// The first coin gift of a first run pays 120 and ends the first-run state; any other call
	/// pays 20.
	/// </summary>
	public int PickGiftAmount()
	{
		if (_isFirstRun && !_hasRecievedGift) {
			_hasRecievedGift = true;
			_isFirstRun = false;
			Analytics.Event ("Finish Tutorial Steps");
			return 120;
		}

		Analytics.Event ("Random Coin Gift Amount", 20f);
		return 20;
	}

	/// <summary>
	/// Rolls 0 to 99: 76 to 99 pays 120 (24 percent), 46 to 75 pays 110 (30 percent), and 0 to 45
	/// pays 100 (46 percent).
	/// </summary>
	public int PickTimedGiftAmount()
	{
		int ranNum = Random.Range (0, 100);
		if (ranNum > 75) {
			return 120;
		}
		if (ranNum > 45) {
			return 110;
		}
		return 100;
	}

	/// <summary>
	/// Arms the link prompt that CheckCoinCap shows, but only when the player is not authenticated.
	/// </summary>
	public void SetLinkGameServiceCheck()
	{
		if (!ServerAssistant.IsAuthenticated ()) {
			_showLinkGameServices = true;
		}
	}

	/// <summary>
	/// Closes all states and popups first so the gift screen opens alone, then hands off to
	/// GiftPopUpDelay.
	/// </summary>
	public void ServeGiftPopUp(GiftType giftType, int characterId = -1, int coinAmount = 0, float delay = 0.45f)
	{
		UIManager.Instance.CloseAllStates ();
		UIManager.Instance.CloseAllPopUps ();
		StartCoroutine (GiftPopUpDelay (giftType, characterId, coinAmount, delay));
	}

	/// <summary>
	/// Blocks back input during the delay, then opens GiftOpenState and configures it by gift type;
	/// the random coin types ignore coinAmount and roll their own amount.
	/// </summary>
	IEnumerator GiftPopUpDelay(GiftType giftType, int characterId = -1, int coinAmount = 0, float delay = 0.45f)
	{
		UIManager.Instance.SetBackBlock ();
		yield return new WaitForSeconds (delay);

		UIState thisState = UIManager.Instance.Open ("GiftOpenState");
		GiftOpenState giftState = thisState.StateObject.GetComponent <GiftOpenState> ();

		if (giftType == GiftType.SpecifiedCharacter) {
			giftState.UnlockCharacterById(characterId);
			Character charObj = CharacterSelectControl.Instance.ReturnCharacterObjectById(characterId);
			giftState.SetName (charObj.name + "!");
			giftState.SetCharacterSound (charObj);
		}

		if (giftType == GiftType.RandomCharacter) {
			Character charObj = giftState.UnlockRandomCharacter();
			if (publicAlreadyOwned) {
				giftState.SetName ("TRY  AGAIN!");
			} else {
				giftState.SetName (charObj.name + "!");
			}
			giftState.SetCharacterSound (charObj);
			giftState.SetRandomPresent();
		}

		if (giftType == GiftType.SpecifiedCoins) {
			giftState.UnlockCoinAmount();
			giftState.SetCoins (coinAmount);
			giftState.SetCoinPresent ();
		}

		if (giftType == GiftType.RandomCoins) {
			giftState.UnlockCoinAmount();
			// Calling PickGiftAmount here can end the first-run state.
			giftState.SetCoins (PickGiftAmount ());
			giftState.SetCoinPresent ();
		}

		if (giftType == GiftType.RandomCoinTimedGift) {
			giftState.UnlockCoinAmount();
			giftState.SetCoins (PickTimedGiftAmount ());
			giftState.showNotificationSlider = true;
			giftState.SetCoinPresent ();
		}
	}

	void OnApplicationFocus(bool focus)
	{
	}

	/// <summary>
	/// Runs on resume; an ad return is skipped once so it does not raise the gift popup.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (!paused) {
			// Skipped until the landing has opened and the UI and gift singletons exist.
			if (UIManager.Instance == null || TimedGift.Instance == null || !hasInitialisedLanding) {
				return;
			} else {
				if (isWatchingAd) {
					isWatchingAd = false;
					return;
				}

				if (TimedGift.Instance.CheckGiftUnlock ()) {
					UIManager.Instance.CheckGiftDisplay ();
				}
			}
		}
	}

	///********QUEST*********

	//QUESTS
	public List <Quest> easyQuests = new List<Quest> {
		new Quest (1, 50, "Accumulate   points!"),
		new Quest (2, 3, "Collect   fast   forwards!"),
		new Quest (3, 10, "Collect   coins!"),
		new Quest (4, 10, "Reach   flags!")
	};
	/// <summary>
	/// Positions in this list and in easyQuests are saved as activeQuestArrayIndex, so reordering
	/// or shortening either list changes or invalidates restored quests.
	/// </summary>
	public List <Quest> harderQuests = new List<Quest> {
		new Quest (1, 250, "Accumulate   points!"),
		new Quest (1, 350, "Accumulate   points!"),
		new Quest (1, 450, "Accumulate   points!"),
		new Quest (1, 500, "Accumulate   points!"),
		new Quest (1, 200, "Accumulate   points!"),
		new Quest (2, 10, "Collect   fast   forwards!"),
		new Quest (2, 15, "Collect   fast   forwards!"),
		new Quest (2, 8, "Collect   fast   forwards!"),
		new Quest (3, 30, "Collect   coins!"),
		new Quest (3, 40, "Collect   coins!"),
		new Quest (3, 25, "Collect   coins!"),
		new Quest (4, 40, "Reach   flags!"),
		new Quest (4, 60, "Reach   flags!"),
		new Quest (4, 30, "Reach   flags!"),
		new Quest (4, 50, "Reach   flags!")
	};

	Quest _activeQuest;
	bool _questStarted;
	ObscuredInt _currentQuestProgress;
	ObscuredInt _activeQuestProgress = 0;
	/// <summary>
	/// Loaded from prefs in Awake; it rises by one per new quest up to 6, and below 5 SetQuest
	/// picks easy quests.
	/// </summary>
	ObscuredInt _activeQuestMultiplier = 1;
	ObscuredInt _currentQuestCharacterId;
	Character _currentQuestCharacter;

	/// <summary>
	/// Resets progress, picks a random quest and saves its index; hard quests also pick an owned
	/// character that must be selected for progress to count. A fresh install at 0 gets easy quests
	/// until the multiplier reaches 5, then hard ones with the multiplier held at 6.
	/// </summary>
	public void SetQuest()
	{
		_questStarted = false;
		_activeQuestProgress = 0;
		ObscuredPrefs.SetInt ("currentQuestScore", _activeQuestProgress);


		if (_activeQuestMultiplier < 5) {
			//EASY QUESTS
			int ranNum = Random.Range (0, easyQuests.Count);
			_activeQuest = easyQuests [ranNum];
			ObscuredPrefs.SetInt ("activeQuestArrayIndex", ranNum);
		} else {
			//HARD QUESTS
			//DETERMINE THE DUMMY CHARACTER
			Character randCharacter = CharacterSelectControl.Instance.GetRandomOwnedCharacter();
			ObscuredPrefs.SetInt ("questCharacterId", randCharacter.id);
			_currentQuestCharacter = randCharacter;

			int ranNum = Random.Range (0, harderQuests.Count);
			_activeQuest = harderQuests [ranNum];
			ObscuredPrefs.SetInt ("activeQuestArrayIndex", ranNum);
		}

		if (_activeQuestMultiplier < 6) {
			_activeQuestMultiplier += 1;
			ObscuredPrefs.SetInt ("activeQuestMultiplier", _activeQuestMultiplier);
		}
	}

	/// <summary>
	/// The quest is complete once progress reaches or passes requiredScore.
	/// </summary>
	public bool CheckQuestCompletion()
	{
		if (_activeQuest.requiredScore <= _activeQuestProgress) {
			Debug.Log ("The quest is complete!");
			return true;
		}
		return false;
	}

	public Quest ReturnQuest()
	{
		return _activeQuest;
	}

	/// <summary>
	/// Counts only once a quest is started or restored; hard quests count only with the quest
	/// character selected. The last addition can overshoot: 48 plus 5 toward 50 saves 53.
	/// </summary>
	public void UpdateQuest(int amount)
	{
		if (!_questStarted)
			return;

		if (_currentQuestCharacter != null && _activeQuestMultiplier > 5) {
			if (CharacterOwnership.Instance.currentSelectedCharacter != _currentQuestCharacter.id) {
				return;
			}
		}

		if (_activeQuestProgress < _activeQuest.requiredScore) {
			_activeQuestProgress += amount;
			ObscuredPrefs.SetInt ("currentQuestScore", _activeQuestProgress);
		}
	}

	/// <summary>
	/// Formats progress over target; for hard quests it picks and saves a quest character if none
	/// is set, then names it.
	/// </summary>
	public string GetQuestProgress()
	{
		if (_activeQuestMultiplier <= 5) {
			return _activeQuest.questText + "  (" + _activeQuestProgress + "/" + _activeQuest.requiredScore + ")";
		} else {
			if (_currentQuestCharacter == null) {
				Character randCharacter = CharacterSelectControl.Instance.GetRandomOwnedCharacter ();
				ObscuredPrefs.SetInt ("questCharacterId", randCharacter.id);
				_currentQuestCharacter = randCharacter;
			}
			return _activeQuest.questText + "  (" + _activeQuestProgress + "/" + _activeQuest.requiredScore + ")" + "  using   the   " + _currentQuestCharacter.animalName;
		}

	}
}
