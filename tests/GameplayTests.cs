/*
 * Plays runs key by key through Play and checks the grid: platform building and pooling, each
 * platform's route, scoring, game over, falling rows, the swipe hint, lightning, coins, the camera
 * and reused tiles. Route cells are Vector2 values of column and row, and moves are coded 0 right,
 * 1 left and 2 forward. Each test starts from a fresh install. Time passes only through Play.Wait
 * and the one frame after each move, so every timing below is counted in 0.05-second frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GameplayTests
{
	static GridLoader Grid { get { return Play.Grid; } }

	/// <summary>
	/// Searches every live chunk for the cell; null slots are chunks already dropped, and a cell
	/// held by no chunk gives null.
	/// </summary>
	static TilePos Tile(Vector2 cell)
	{
		foreach (GridLoader.GridChunk chunk in Grid.GridChunks) {
			if (chunk != null && chunk.Tiles.ContainsKey (cell))
				return chunk.Tiles [cell];
		}
		return null;
	}

	[Fact]
	public void StartBuildsTwoPlatformsWithRoutesAndOpensTheLanding()
	{
		Play.Install ();

		// The start builds two platforms, and the two pools together then hold 35 fewer than 180
		// objects.
		Assert.Equal (2, Grid.GridChunks.Count);
		Assert.Equal (180 - 35, ObjectPool.instance.pooledObjects [0].Count + ObjectPool.instance.pooledObjects [1].Count);
		foreach (GridLoader.GridChunk chunk in Grid.GridChunks) {
			List<Vector2> route = chunk.solutionPath;
			// Each route runs from the row after the platform's first row to its last row. Each
			// step must make the absolute column change plus the row change equal one, so a step
			// from (2,5) to (3,5) or to (2,6) passes.
			Assert.Equal (chunk.chunkStartY + 1, route [0].y);
			Assert.Equal (chunk.chunkStartY + chunk.gridLength - 1, route [route.Count - 1].y);
			for (int i = 1; i < route.Count; i++)
				Assert.Equal (1, System.Math.Abs (route [i].x - route [i - 1].x) + route [i].y - route [i - 1].y);
			// The entry tile's path marker is shown, the last route tile holds a coin, and both
			// corner home tiles, columns 0 and 4, carry a child on their home plate.
			Assert.True (chunk.firstTile.pathObj.activeSelf);
			Assert.True (chunk.Tiles [route [route.Count - 1]].coin.activeSelf);
			Assert.NotNull (chunk.startTiles [0].homePlate.position.GetChild (0));
			Assert.NotNull (chunk.startTiles [4].homePlate.position.GetChild (0));
		}
		Character onCube = Grid.characterControl.character.GetComponent<Character> ();
		// The cube starts with the character at index 1.
		Assert.Equal (CharacterSelectControl.Instance.characters [1].id, onCube.id);
		Assert.True (Play.IsOpen ("TutorialPopUpState"));
		Assert.True (Play.IsOpen ("LandingState"));
	}

	[Fact]
	public void RouteStepsScoreAndHomeRowSideStepsAreSafe()
	{
		Play.Install ();
		GameStart.Play ();
		// One step sideways and back on the home row, moving left unless the cube is at column 0,
		// is not game over and scores nothing.
		int side = Grid.currentTilePosition.x > 0 ? 1 : 0;
		Play.Move (side);
		Play.Move (1 - side);
		Assert.False (Grid.CheckGameOver ());
		Assert.Equal (0, Grid.GetScore ());

		// Reaching the entry tile and taking one more route step scores 2, which the UI also
		// shows. After five seconds, each tile's path marker shows exactly when the tile is on the
		// route.
		Play.ToEntry ();
		Play.Move (Play.NextMove ());

		Assert.Equal (2, Grid.GetScore ());
		Assert.Equal (2, Grid.gameUI.score);
		Play.Wait (5);
		foreach (TilePos tile in Grid.GridChunks [0].objects)
			Assert.Equal (tile.IsPath (), tile.pathObj.activeSelf);
	}

	[Fact]
	public void FromTheThirdPlatformTheRouteFadesAfterItsDelay()
	{
		Play.Install ();
		GameStart.Play ();
		// On the third platform, the last route tile's marker is shown on entry and hidden after
		// 0.08 seconds per route cell plus 2.75 seconds; a 20-cell route gives 4.35 seconds.
		Play.ClearPlatform ();
		Play.ClearPlatform ();
		GridLoader.GridChunk third = Play.CurrentChunk ();
		List<Vector2> route = new List<Vector2> (third.solutionPath);
		Play.ToEntry ();

		Assert.True (third.Tiles [route [route.Count - 1]].pathObj.activeSelf);
		Play.Wait (route.Count * 0.08f + 2.75f);
		Assert.False (third.Tiles [route [route.Count - 1]].pathObj.activeSelf);
	}

	[Fact]
	public void ClearingPlatformsBuildsAheadKeepsThreeAndCountsAFlagQuest()
	{
		Play.Install ();
		// With quest 3, clearing the first platform leaves three chunks, the player on the second,
		// its confetti and start pulses on, and the quest at 1 of 10.
		Play.WithQuest (3);
		GameStart.Play ();
		Play.ClearPlatform ();

		Assert.Equal (3, Grid.GridChunks.Count);
		GridLoader.GridChunk next = Play.CurrentChunk ();
		Assert.Same (Grid.GridChunks [1], next);
		Assert.All (next.confettiTiles, tile => Assert.True (tile.confetti.activeSelf));
		Assert.All (next.startTiles, tile => Assert.True (tile.pulse.activeSelf));
		Assert.Contains ("(1/10)", Play.Quest ());

		// Clearing the second platform empties slot 0 and deactivates the first platform's tiles,
		// while three chunks stay live.
		List<TilePos> first = Grid.GridChunks [0].objects;
		Play.ClearPlatform ();
		Assert.Null (Grid.GridChunks [0]);
		Assert.All (first, tile => Assert.False (tile.gameObject.activeSelf));
		Assert.Equal (3, Grid.GridChunks.FindAll (c => c != null).Count);
	}

	[Fact]
	public void AWrongStepEndsTheRunSavesTheHighScoreAndReloads()
	{
		Play.Install ();
		// From the entry tile the cube steps off the route, going sideways if the route goes
		// forward and forward otherwise. The run ends at once.
		Play.WithQuest (0);
		GooglePlayGames.GameService.Highscore = 0;
		GameStart.Play ();
		Play.ToEntry ();
		GridLoader run = Grid;
		Play.Move (Play.NextMove () == 2 ? 0 : 2);

		Assert.True (run.CheckGameOver ());
		// After 1.5 seconds the new high score is shown and the cube has fallen below -5; four
		// seconds later the grid is rebuilt, and the score of 1 is saved to the user, the
		// leaderboard, LastScore and quest 0 at 1 of 50.
		Play.Wait (1.5f);
		Assert.True (run.gameUI.showingNewHighScore);
		Assert.True (run.characterControl.character.transform.position.y < -5);
		Play.Wait (4);
		Assert.NotSame (run, Grid);
		Assert.Equal (1, UserAssistant.LocalUser.highScore);
		Assert.Equal (1, GooglePlayGames.GameService.Highscore);
		Assert.Equal (1, PlayerPrefs.GetInt ("LastScore"));
		Assert.Contains ("(1/50)", Play.Quest ());
		Assert.Equal (2, Grid.GridChunks.Count);
		Assert.Equal (0, Grid.GetScore ());
	}

	[Fact]
	public void TheRunEndsOffTheSideOrLeavingTheLastRowWithRouteLeft()
	{
		Play.Install ();
		GameStart.Play ();
		// Three left moves from the home row go off the side and end the run.
		for (int i = 0; i < 3; i++)
			Play.Move (1);
		Assert.True (Grid.CheckGameOver ());

		Play.Wait (3);
		GameStart.Play ();
		// Clears platforms until reaching one with more than one route cell on its last row, so
		// the cube reaches that row with route still left; a forward step from there ends the run.
		float lastRow = 0;
		for (;;) {
			GridLoader.GridChunk chunk = Play.CurrentChunk ();
			lastRow = chunk.chunkStartY + chunk.gridLength - 1;
			if (chunk.solutionPath.FindAll (cell => cell.y == lastRow).Count > 1)
				break;
			Play.ClearPlatform ();
		}
		Play.ToEntry ();
		while (Grid.currentTilePosition.y < lastRow)
			Play.Move (Play.NextMove ());
		Play.Move (2);
		Assert.True (Grid.CheckGameOver ());
	}

	[Fact]
	public void FromTheFifthPlatformRowsFallAndTakeAnIdleCubeWithThem()
	{
		Play.Install ();
		GameStart.Play ();
		for (int i = 0; i < 4; i++)
			Play.ClearPlatform ();
		// On the fifth platform the hint holds 4, the value it has right after a move in the swipe
		// hint test.
		Play.Wait (2);
		Assert.Equal (4, Grid.gameUI.swipeHint);
		GridLoader.GridChunk fifth = Play.CurrentChunk ();
		GridLoader run = Grid;
		Play.ToEntry ();
		Assert.False (run.CheckGameOver ());

		// Standing still on the entry tile, the home row has dropped below -1 after 1.5 seconds
		// and the run is over by 4 seconds; five seconds later the grid is rebuilt.
		Play.Wait (1.5f);
		Assert.True (fifth.startTiles [0].transform.position.y < -1);
		Play.Wait (2.5f);
		Assert.True (run.CheckGameOver ());
		Play.Wait (5);
		Assert.NotSame (run, Grid);
	}

	[Fact]
	public void SwipeHintShowsTheNextRouteStepAfterAPause()
	{
		Play.Install ();
		GameStart.Play ();
		// After 1.6 idle seconds the hint equals the next route move; a move puts it back to 4
		// until another 1.6 seconds pass.
		Play.Wait (1.6f);
		Assert.Equal (Play.NextMove (), Grid.gameUI.swipeHint);
		Play.ToEntry ();
		Assert.Equal (4, Grid.gameUI.swipeHint);
		Play.Wait (1.6f);
		Assert.Equal (Play.NextMove (), Grid.gameUI.swipeHint);
	}

	[Fact]
	public void LightningReplaysTheRouteAndCountsAFastForwardQuest()
	{
		Play.Install ();
		// With quest 1 and lightning on the entry tile, leaving the home row replays the rest of
		// the route. Three seconds later the cube is on the second home row with the whole route
		// scored and the quest at 1 of 3.
		Play.WithQuest (1);
		GameStart.Play ();
		GridLoader.GridChunk first = Play.CurrentChunk ();
		int routeLength = first.solutionPath.Count;
		first.firstTile.SpawnLightning ();
		while (Grid.onHomeBase)
			Play.Move (Play.NextMove ());
		Play.Wait (3);

		Assert.False (Grid.CheckGameOver ());
		Assert.Same (Grid.GridChunks [1], Play.CurrentChunk ());
		Assert.True (Grid.onHomeBase);
		Assert.Equal (routeLength, Grid.GetScore ());
		Assert.Contains ("(1/3)", Play.Quest ());

		// A booster used from another column of the home row first steps across to the entry tile's column.
		GridLoader.GridChunk second = Play.CurrentChunk ();
		int secondLength = second.solutionPath.Count;
		// Lightning is hidden here so only the direct AutoCompletePoints call replays the route,
		// and the cube is first moved out of the entry column, away from column 0 where it can.
		second.firstTile.lightning.SetActive (false);
		if (Grid.currentTilePosition.x == second.firstTile.TilePosition.x)
			Play.Move (Grid.currentTilePosition.x > 0 ? 1 : 0);
		Grid.AutoCompletePoints ();
		Play.Wait (5);
		// Both routes are then scored, the cube is on the third platform, and the next route move
		// is still valid.
		Assert.False (Grid.CheckGameOver ());
		Assert.Same (Grid.GridChunks [2], Play.CurrentChunk ());
		Assert.Equal (routeLength + secondLength, Grid.GetScore ());
		Play.Move (Play.NextMove ());
		Assert.False (Grid.CheckGameOver ());
	}

	[Fact]
	public void TheLastRouteTileCoinGoesToThePlayerAndACoinQuest()
	{
		Play.Install ();
		// With quest 2, clearing the first platform picks up its last-tile coin, counted in
		// coinsCollected, in the user's currency and in the quest at 1 of 10.
		Play.WithQuest (2);
		GameStart.Play ();
		Play.ClearPlatform ();

		Assert.Equal (1, (int)Grid.coinsCollected);
		Assert.Equal (1, UserAssistant.LocalUser.currency);
		Assert.Contains ("(1/10)", Play.Quest ());
	}

	[Fact]
	public void CameraFollowsTheCubeAndFitsTheOrientation()
	{
		Play.Install ();
		GameStart.Play ();
		Camera cam = Grid.GetComponent<Camera> ();
		// Portrait gives an orthographic size of 7.75 and landscape gives 5 one frame later;
		// portrait is restored before the run goes on.
		Assert.Equal (7.75f, cam.orthographicSize);
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Play.Wait (0.1f);
		Assert.Equal (5, cam.orthographicSize);
		Screen.orientation = ScreenOrientation.Portrait;

		Play.ClearPlatform ();
		Play.Wait (8);
		// Eight seconds after a platform is cleared, the camera sits 7.5 behind the cube on z, to
		// one decimal place.
		Assert.Equal (Grid.characterControl.transform.position.z - 7.5f, Grid.transform.position.z, 1);
	}

	[Fact]
	public void PulseFadesAndHidesPickupsSpinAndReusedTilesComeBackClean()
	{
		Play.Install ();
		GameStart.Play ();
		TilePos tile = Grid.GridChunks [0].startTiles [2];
		// The pulse fades: 0.15 seconds after FinishTileEffect its alpha is between 0.1 and 0.4,
		// and by 0.4 seconds it is hidden. The last route coin has turned away from zero z
		// rotation.
		tile.FinishTileEffect ();
		Play.Wait (0.15f);
		float alpha = tile.pulse.GetComponent<MeshRenderer> ().material.color.a;
		Assert.InRange (alpha, 0.1f, 0.4f);
		Play.Wait (0.25f);
		Assert.False (tile.pulse.activeSelf);
		Transform coin = Grid.GridChunks [0].Tiles [Grid.GridChunks [0].solutionPath [Grid.GridChunks [0].solutionPath.Count - 1]].coin.transform;
		Assert.NotEqual (0, coin.rotation.eulerAngles.z);

		// After five more platforms are cleared, the newest chunk's tiles must have home-plate
		// children only on the first-row corners, a coin only on the last route tile, a path
		// marker only on the entry tile, and safe plates exactly on fall row 0.
		for (int i = 0; i < 5; i++)
			Play.ClearPlatform ();
		GridLoader.GridChunk reused = Grid.GridChunks [Grid.GridChunks.Count - 1];
		foreach (TilePos t in reused.objects) {
			bool corner = t.fallIndex == 0 && (t.TilePosition.x == 0 || t.TilePosition.x == 4);
			Assert.Equal (corner ? 1 : 0, t.homePlate.position.childCount);
			Assert.Equal (t.isLastSolutionTile, t.coin.activeSelf);
			Assert.Equal (t.isFirstSolutionTile, t.pathObj.activeSelf);
			Assert.Equal (t.fallIndex == 0, t.IsSafePlate ());
		}
	}
}
