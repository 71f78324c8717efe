// The start: it does the engine's part. It builds what the game's Unity scene holds, wired as the inspector would,
// steps frames, takes typed moves and prints what a player would see. The tests build the game through this code.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class GameStart
{
	/// <summary>
	/// Each name becomes a hidden child screen of UI, added to UIManager.popups in this order;
	/// OpenPopup looks screens up by these names, and View lists the open ones in this order.
	/// </summary>
	static readonly string[] Popups = {
		"TutorialPopUpState", "FreeGiftPopUpState", "CoinsUntilUnlockState", "MMRCrossPromoPopUpState",
		"ForestHomeCrossPromoPopUpState", "WRTCrossPromoPopUpState", "HammerTimeCrossPromoPopUpState",
		"QuestCollectPopUpState", "EarnCoinsPopUpState", "RateGamePopUp", "TimedGiftPopUpState",
		"LoanCharacterPopUpState", "QuestProgressState", "LinkToGameServicesPopUp"
	};
	const string Usage = "Commands: left, right, forward, play, pause, resume, wait, quit";
	/// <summary>
	/// Indexed by GameUIHandler.swipeHint, using the same codes as MoveCube (0 right, 1 left, 2
	/// forward); View reads it only while the code is below 3.
	/// </summary>
	static readonly string[] Hints = { "right", "left", "forward", "", "" };

	static GameObject partA, partB;
	static Character[] characters;
	static Material unlockedMaterial;

	/// <summary>
	/// A launch: the assets are made once, the game scene is loaded, and GameFlowManager (which survives loads) is
	/// added.
	/// </summary>
	public static void Launch()
	{
		// The assets and the scene builder are made on the first launch only. A second
		// RegisterScene would add another builder at index 1, while LoadScene(0) would still run
		// the first one.
		if (partA == null) {
			// A single flag is shared by the home plates of both tile prefabs.
			GameObject flag = new GameObject ("Flag");
			partA = Tile ("PartA", flag);
			partB = Tile ("PartB", flag);
			// Ids follow the array order, 0 to 3. CharacterOwnership.starterCharacter is 1, so the
			// Fox is owned from the start.
			characters = new[] { Animal (0, "Chick"), Animal (1, "Fox"), Animal (2, "Pig"), Animal (3, "Cow") };
			unlockedMaterial = new Material { name = "Unlocked" };
			Engine.RegisterScene (BuildScene);
		}
		// The assets above were made before any scene was playing, so Engine never registered
		// them; this load destroys only the previous run's root objects.
		Engine.LoadScene (0);
		// This object is added after the load has finished, so its behaviour awakes at once and
		// finds the scene's static Instance fields already set.
		new GameObject ("GameFlowManager").AddComponent<GameFlowManager> ();
	}

	static GameObject Tile(string name, GameObject flag)
	{
		GameObject tile = new GameObject (name);
		TilePos pos = tile.AddComponent<TilePos> ();
		pos.pathObj = Child (tile, "Path");
		pos.coin = Child (tile, "Coin");
		pos.coin.AddComponent<RotateCoin> ();
		pos.lightning = Child (tile, "Lightning");
		pos.lightning.AddComponent<RotateCoin> ().isLightning = true;
		pos.pulse = Effect (tile, "Pulse");
		pos.confetti = Effect (tile, "Confetti");
		pos.homePlate = tile.AddComponent<SetHomePlate> ();
		pos.homePlate.flagObject = flag;
		// The flag anchor's children mark a placed flag: Cell draws F while it has any, and
		// TilePos.Initialise destroys them when the tile is reused.
		pos.homePlate.position = Child (tile, "FlagAnchor").transform;
		pos.homePlate.pathObj = pos.pathObj;
		return tile;
	}

	static GameObject Effect(GameObject parent, string name)
	{
		GameObject effect = Child (parent, name);
		PulseEffect pulse = effect.AddComponent<PulseEffect> ();
		pulse.rend = effect.AddComponent<MeshRenderer> ();
		pulse.rend.material = new Material { name = name, color = new Color (1, 1, 1, 0.5f) };
		return effect;
	}

	static Character Animal(int id, string animal)
	{
		Character character = new GameObject (animal).AddComponent<Character> ();
		character.id = id;
		character.animalName = animal;
		character.rend = character.gameObject.AddComponent<MeshRenderer> ();
		character.rend.material = new Material { name = animal };
		return character;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject (name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>
	/// This runs inside Engine.LoadScene while the scene is loading, so no Awake runs until every
	/// field below has been wired, as the inspector would have it.
	/// </summary>
	static void BuildScene()
	{
		MoveCube cube = new GameObject ("Cube").AddComponent<MoveCube> ();
		// x 2 is the middle of the five columns, 0 to 4, that View draws.
		cube.transform.position = new Vector3 (2, 0.5f, 0);

		GameObject camera = new GameObject ("Main Camera");
		camera.transform.position = new Vector3 (2, 10, -7.5f);
		GridLoader grid = camera.AddComponent<GridLoader> ();
		grid.characterControl = cube;
		grid.gameUI = new GameObject ("GameUI").AddComponent<GameUIHandler> ();
		// A straight line from (0, 0) to (1, 1); in this engine a time of 0.5 evaluates to 0.5.
		grid.fallCurve = new AnimationCurve (new Keyframe (0, 0), new Keyframe (1, 1));
		camera.AddComponent<OrentationChecker> ().cam = camera.AddComponent<Camera> ();

		ObjectPool pool = new GameObject ("Pool").AddComponent<ObjectPool> ();
		pool.objectPrefabs = new[] { partA, partB };
		// The counts pair with objectPrefabs by index: 90 copies of PartA and 90 of PartB.
		pool.amountToBuffer = new[] { 90, 90 };
		pool.gridLoader = grid;

		AudioHandler audio = new GameObject ("Audio").AddComponent<AudioHandler> ();
		audio.soundFx = audio.gameObject.AddComponent<AudioSource> ();

		UIManager ui = new GameObject ("UI").AddComponent<UIManager> ();
		ui.backBlock = Child (ui.gameObject, "BackBlock");
		ui.backBlock.SetActive (false);
		// The order matters: Command treats states[0] as the landing screen, and View treats
		// states[1] as the gift screen.
		ui.states.Add (State (ui, "LandingState"));
		ui.states.Add (State (ui, "GiftOpenState"));
		// The screen is already inactive when this component is added, so its OnEnable reset runs
		// only when the gift state is opened.
		ui.states [1].StateObject.AddComponent<GiftOpenState> ();
		foreach (string popup in Popups) {
			ui.popups.Add (State (ui, popup));
		}

		new GameObject ("TimedGift").AddComponent<TimedGift> ();
		CharacterSelectControl select = new GameObject ("Characters").AddComponent<CharacterSelectControl> ();
		select.characters = characters;
		select.gameObject.AddComponent<CharacterOwnership> ()._unlockedMaterial = unlockedMaterial;
		new GameObject ("SceneFlow").AddComponent<GameSceneFlowControl> ();
	}

	/// <summary>
	/// Every screen starts hidden; it shows only while UIManager keeps its StateObject active.
	/// </summary>
	static UIState State(UIManager ui, string name)
	{
		GameObject screen = Child (ui.gameObject, name);
		screen.SetActive (false);
		return new UIState { name = name, StateObject = screen };
	}

	/// <summary>
	/// The landing's play button: the landing closes, input goes on and the swipe hints start.
	/// </summary>
	public static void Play()
	{
		// MoveCube.Update acts only when input is on and not ignored, so both calls below are
		// needed before a key moves the cube.
		UIManager.Instance.CloseAllStates ();
		UIManager.Instance.CloseAllPopUps ();
		GridLoader.Instance.characterControl.IgnoreInput (false);
		GridLoader.Instance.characterControl.SetInput (true);
		GridLoader.Instance.InitTutorial ();
	}

	/// <summary>
	/// Runs a typed command, then half a second of frames; a run that ends is played on to the next landing, showing
	/// its last frame.
	/// </summary>
	public static string Command(string command)
	{
		// An unknown command, or play away from the landing screen, returns a message without
		// playing any frames.
		switch (command) {
		case "left":
			// Press holds the key for the next frame only, so MoveCube sees it in the first of the
			// ten frames stepped below.
			Engine.Press (KeyCode.LeftArrow);
			break;
		case "right":
			Engine.Press (KeyCode.RightArrow);
			break;
		case "forward":
			Engine.Press (KeyCode.UpArrow);
			break;
		case "play":
			if (!UIManager.Instance.states [0].StateObject.activeSelf)
				return "Play is on the landing screen.";
			Play ();
			break;
		case "pause":
			Engine.Pause (true);
			break;
		case "resume":
			Engine.Pause (false);
			break;
		case "wait":
			break;
		default:
			return Usage;
		}
		// Ten frames of 0.05 s add up to the half second.
		Engine.Step (0.05f, 10);
		string view = View ();
		GridLoader run = GridLoader.Instance;
		if (!run.CheckGameOver ())
			return view;
		// GridLoader.Instance changes only when a scene load builds a new one. The view is taken
		// before each step, so it shows the old run's last frame.
		while (GridLoader.Instance == run) {
			view = View ();
			Engine.Step (0.05f);
		}
		// A further 30 frames (1.5 s) let the new landing start up. run still refers to the old
		// GridLoader, so its score is read after the reload.
		Engine.Step (0.05f, 30);
		return view + "The run is over with " + run.GetScore () + " points.\n\n" + View ();
	}

	/// <summary>
	/// What the player sees: open screens, score and hint, then the rows ahead, the farthest on top.
	/// </summary>
	public static string View()
	{
		StringBuilder text = new StringBuilder ();
		List<string> open = new List<string> ();
		foreach (UIState screen in UIManager.Instance.states) {
			if (screen.StateObject.activeSelf)
				open.Add (screen.name);
		}
		foreach (UIState screen in UIManager.Instance.popups) {
			if (screen.StateObject.activeSelf)
				open.Add (screen.name);
		}
		text.AppendLine ("Open: " + string.Join (", ", open));
		GiftOpenState gift = UIManager.Instance.states [1].StateObject.GetComponent<GiftOpenState> ();
		if (gift.gameObject.activeSelf)
			text.AppendLine ("Gift: " + gift.present + ", " + gift.giftName + (gift.coinAmountShown ? " " + gift.coins + " coins" : ""));
		GridLoader grid = GridLoader.Instance;
		text.AppendLine ("Score " + grid.gameUI.score + "   Coins " + UserAssistant.LocalUser.currency + "   Best " + UserAssistant.LocalUser.highScore
			+ (grid.gameUI.swipeHint < 3 ? "   Swipe " + Hints [grid.gameUI.swipeHint] : "")
			+ (grid.gameUI.showingNewHighScore ? "   NEW HIGH SCORE!" : ""));
		// Ten rows are drawn. For example, with the cube on row 3, rows 11 down to 2 are shown, so
		// one row behind the cube stays visible.
		int cubeRow = (int)grid.currentTilePosition.y;
		for (int y = cubeRow + 8; y >= cubeRow - 1; y--) {
			for (int x = 0; x < 5; x++) {
				text.Append (Cell (grid, new Vector2 (x, y)));
			}
			text.AppendLine ();
		}
		// This line names a cube falling with a tile, or one whose run has ended another way.
		if (grid.CheckGameOver ())
			text.AppendLine ("The cube falls.");
		return text.ToString ();
	}

	/// <summary>
	/// @ the cube, # route shown, $ coin, z lightning, F flag, = home row, . floor; a fallen tile is blank.
	/// </summary>
	static char Cell(GridLoader grid, Vector2 cell)
	{
		// Once the run is over, the tile under the cube is drawn in place of @.
		if (cell == grid.currentTilePosition && !grid.CheckGameOver ())
			return '@';
		// The first chunk holding the cell decides what is drawn; null chunks are skipped.
		foreach (GridLoader.GridChunk chunk in grid.GridChunks) {
			TilePos tile;
			if (chunk == null || !chunk.Tiles.TryGetValue (cell, out tile))
				continue;
			// A dropping tile is blank as soon as it passes below -1. A tile rising in starts 10
			// below its rest and stays blank until it climbs past that.
			if (tile.transform.position.y < -1)
				return ' ';
			// When several marks apply, the order here decides which is drawn: lightning, then
			// coin, route, flag, home row.
			if (tile.lightning.activeSelf)
				return 'z';
			if (tile.coin.activeSelf)
				return '$';
			if (tile.pathObj.activeSelf)
				return '#';
			if (tile.homePlate.position.childCount > 0)
				return 'F';
			return tile.IsSafePlate () ? '=' : '.';
		}
		return ' ';
	}

	public static void Main()
	{
		Launch ();
		// Thirty frames let Start and the opening coroutines run before the first view is printed.
		Engine.Step (0.05f, 30);
		Console.WriteLine (Usage);
		Console.WriteLine (View ());
		string line;
		// The loop ends at end of input or on quit; lines are trimmed, so surrounding spaces do
		// not matter.
		while ((line = Console.ReadLine ()) != null && line.Trim () != "quit") {
			Console.WriteLine (Command (line.Trim ()));
		}
	}
}
