/*
 * Generates an endless five-column tile track in chunks of rows, each with a random hidden path,
 * and judges every move against that path. GridLoaderInit builds two chunks and loads the first
 * chunk's path. Each move passed to GetCurrentPosition updates currentTilePosition and consumes
 * the next expected path tile. When a chunk is finished, it builds another ahead and may pool an
 * old one behind. BuildGrid and CalculatePath share _runningY and _builtChunk, so a chunk's path
 * is computed right after its tiles and before _builtChunk advances. A wrong step, a skipped tile
 * or leaving the edge sets _gameOver and tells the character control to sink; TankCube's sequence
 * records the run through Reset and reloads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LANTAVAN.Server;
using GooglePlayGames;
using CodeStage.AntiCheat.ObscuredTypes;

public class GridLoader : MonoBehaviour
{
	  /// <summary>
	  /// Column count of every chunk; x runs 0 to 4, and a move outside that range is a fall off
	  /// the edge.
	  /// </summary>
	  private const int gridX = 5;

    /// <summary>
    /// One generated block of rows: its tiles keyed by grid position, the hidden path through them,
    /// and its home-row tiles. A chunk's index in GridChunks equals its id, because CheckCleanUp
    /// nulls old slots instead of removing them.
    /// </summary>
    public class GridChunk
    {
        /// <summary>
        /// Every tile of the chunk in spawn order, used to clear and pool them.
        /// </summary>
        public List<TilePos> objects;
        public Dictionary<Vector2, TilePos> Tiles;
        public int id;
        /// <summary>
        /// After CalculatePath, holds only the tiles above the home row, in walking order.
        /// </summary>
        public List<Vector2> solutionPath;
        /// <summary>
        /// Index of the first off-home-row entry in the untrimmed walk, i.e. how many home-row
        /// squares the walk crossed first.
        /// </summary>
        public int solutionStartIndex;
        public TilePos firstTile;
        /// <summary>
        /// Square just above the last path tile, which is the next chunk's home row.
        /// </summary>
        public Vector2 dismountTarget;
        public int gridLength;
        /// <summary>
        /// Absolute y of the chunk's home row.
        /// </summary>
        public int chunkStartY;
        /// <summary>
        /// The two flagged corners of the home row.
        /// </summary>
        public List<TilePos> confettiTiles;
        public List<TilePos> startTiles;

        public GridChunk(Dictionary<Vector2, TilePos> tiles, int Id, List<TilePos> obj, int length, int startY, List<TilePos> confetti, List<TilePos> startT)
        {
            objects = obj;
            Tiles = tiles;
            id = Id;
            gridLength = length;
            chunkStartY = startY;
            confettiTiles = confetti;
            startTiles = startT;
        }
    }
    public enum MoveDirection
    {
        Forward,
        Left,
        Right
    }

    public static GridLoader Instance;
    public GameUIHandler gameUI;

    /// <summary>
    /// Absolute y of the next row to be built, so also the number of rows built so far.
    /// </summary>
    private int _runningY;
    /// <summary>
    /// Only feeds GridSize.y; chunk heights come from startLength instead.
    /// </summary>
    private int gridY = 8;

    private ObscuredInt _score = 0;

    public AnimationCurve cameraCurve;
    private Coroutine _cameraMove;

    [SerializeField]
    private GameObject ATile;
    [SerializeField]
    private GameObject BTile;
    [SerializeField]
    private GameObject FlagTile;

    private Vector2 GridSize;

    public AnimationCurve fallCurve;

    public bool onHomeBase = true;

    public MoveCube characterControl;

    float shakeDelay = 0.55f;
    int currentPuzzleProgression = 1;

    /// <summary>
    /// Index into GridChunks of the chunk the player is crossing.
    /// </summary>
    int _chunkProgression = 0;
    /// <summary>
    /// Number of chunks built so far, and therefore the id of the next one.
    /// </summary>
    int _builtChunk = 0;
    /// <summary>
    /// Chunks cleared this run; it gates hints, path fading and row timers.
    /// </summary>
    int _platScore= 0;
    public bool _gameOver = false;
    bool startedPath = false;

    /// <summary>
    /// Row count of the next chunk, including its home row.
    /// </summary>
    int startLength = 3;

    int lightningBoosters = 0;

    public List<GridChunk> GridChunks = new List<GridChunk>();

    bool startA = true;
    bool safePlateFirstEnter = false;
    float cameraMoveBuffer = 0.0f;

    /// <summary>
    /// Percent chance, out of 100, that a chunk's first path tile carries lightning.
    /// </summary>
    ObscuredInt _lightningProbability = 15;

    /// <summary>
    /// When true, Update eases the camera after the character; when false, each forward move runs
    /// MoveCameraWithCube.
    /// </summary>
    bool _smoothFollow = true;
    float _smoothSpeed = 1f;

    /// <summary>
    /// Path tiles still to step on in the current chunk. It is the same List object as that chunk's
    /// solutionPath, so removing from it empties the chunk's path too.
    /// </summary>
    private List<Vector2> _runningSolution;
    /// <summary>
    /// y of the current chunk's last path tile, i.e. its top row; moving past it means the chunk is
    /// over.
    /// </summary>
    private float _runningStartingY;

		public ObscuredInt coinsCollected = 0;

    /// <summary>
    /// Seconds passed to FadePath; it drops 0.15 per cleared chunk while above 0.9.
    /// </summary>
    float _fadeTime = 3.0f;

    private Coroutine _questTimeCheck;

    private Coroutine _aidCoroutine;

    /// <summary>
    /// Oldest chunk not yet pooled by CheckCleanUp.
    /// </summary>
    private int _destroyIndex;

		private const float cubeSize = 1f;

    /// <summary>
    /// Player's grid square; it starts in the middle column of the first home row, where the first
    /// path walk is seeded.
    /// </summary>
    public Vector2 currentTilePosition = new Vector2(2, 0);

    void Awake()
    {
			Instance = this;
    }

    public void GridLoaderInit()
    {
			// Initialise
			characterControl.IgnoreInput(true);

			GridSize = new Vector2(gridX, gridY);
			_gameOver = false;

			BuildGrid(); // Build 1st chunk
			BuildGrid(); // 2nd chunk

			//LOAD ANS STORE FIRST ANSWER DATA
			_runningSolution = GridChunks[_chunkProgression].solutionPath;
			// y of chunk 0's last path tile; for the first three-row chunk this is 2.
			_runningStartingY = GridChunks[_chunkProgression].solutionPath[GridChunks[_chunkProgression].solutionPath.Count - 1].y;

			currentPuzzleProgression = GridChunks[_chunkProgression].solutionStartIndex;

			lightningBoosters = 0;

			coinsCollected = 0;

			// Defaults to 1 on first launch; the saved value is used as an index into the
			// characters array, and the id is read from that entry.
			if (!PlayerPrefs.HasKey("LastCharacter"))
			{
					PlayerPrefs.SetInt("LastCharacter", 1);
			}
			CharacterOwnership.Instance.currentSelectedCharacter = CharacterSelectControl.Instance.characters[PlayerPrefs.GetInt("LastCharacter")].id;

			// A loaned character is spawned instead of the owned selection.
			if (!GameFlowManager.Instance.UsingLoanedCharacter())
			{
					CharacterSelectControl.Instance.ChangeGameCharacter(CharacterOwnership.Instance.GetCurrentSelectedCharacter(), false);
			}
			else
			{
					GameFlowManager.Instance.SpawnLoanedCharacter();
			}
    }


    public bool CheckGameOver()
    {
        return _gameOver;
    }

    /// <summary>
    /// Records the finished run (analytics, high score, achievements, last score, quest, play
    /// tally), then reloads the active scene, which recreates this loader with fresh state.
    /// </summary>
    public void Reset()
    {
			BitAnalytics.Analytics.Event("Game Over", _score);
			BitAnalytics.Analytics.Event("Coins Collected On Path", coinsCollected);

			// Only a beaten stored best is written locally and to the game service.
			if (_score > UserAssistant.LocalUser.highScore)
			{
					UserAssistant.SetHighScore(_score, null);
					GameService.UpdateHighscore(_score);
			}

			AchievementTriggers.UnlockScoreBasedAchievement(_score);

			ObscuredPrefs.SetInt("LastScore", _score);

			if (GameFlowManager.Instance.ReturnQuest().questType == 1)
			{
					// Quest for score of the run
				GameFlowManager.Instance.UpdateQuest(_score);
			}

			GameFlowManager.Instance.AddGamesPlayedTally(_score);
			if (GameFlowManager.Instance.UsingLoanedCharacter())
			{
					GameFlowManager.Instance.IterateLoanedCharacterUse();
			}

			Application.LoadLevel(Application.loadedLevel);
    }

		/// <summary>
		/// Spawns one chunk of pooled tiles from row _runningY upward, adds it to GridChunks and
		/// computes its path. Row count comes from startLength, which grows by one per chunk from 3
		/// to 9. A 9-row chunk resets it to a random 6–8 before the increment, so chunks run 3, 4,
		/// 5, 6, 7, 8, 9, then 7 to 9.
		/// </summary>
		private void BuildGrid()
		{
			// Calculat Grid size & increases
			int length = startLength;
			if (startLength == 9)
			{
					startLength = Random.Range(6, 9);
			}

			List<TilePos> tiles = new List<TilePos>();
			List<TilePos> starts = new List<TilePos>();
			List<TilePos> confettiTiles = new List<TilePos>();

			// Map of opjects for easy instanciation
			Dictionary<Vector2, TilePos> currentGridTiles = new Dictionary<Vector2, TilePos>();

			int startingY = _runningY;
			// For the first chunk this is 0; _runningY is also still 0 then.
			if (_builtChunk == 0)
			{
					startingY = 0;
			}

			for (int i = 0; i < length; i++)
			{
					for (int j = 0; j < GridSize.x; j++)
					{
							GameObject objToSpawn;
							int isFlag = 0;
							bool spawningFlag = false;

							// startA flips after every tile and persists across chunks; with an
							// odd column count, A and B alternate along rows and between rows.
							if (startA == true)
							{
									objToSpawn = ObjectPool.instance.GetObjectForType("PartA", true);
									objToSpawn.transform.position = new Vector3(j * cubeSize, -0.22f, i * cubeSize + startingY);
									// The two home-row corners get flags: -1 on the left, 1 on the
									// right.
									if ((i == 0 && j == 0) || (i == 0 && j == GridSize.x - 1))
									{
											if (j == 0)
											{
													isFlag = -1;
											}
											else
											{
													isFlag = 1;
											}
											spawningFlag = true;
									}
									startA = !startA;

							}
							else
							{
									objToSpawn = ObjectPool.instance.GetObjectForType("PartB", true);
									objToSpawn.transform.position = new Vector3(j * cubeSize, -0.22f, i * cubeSize + startingY);
									if ((i == 0 && j == 0) || (i == 0 && j == GridSize.x - 1))
									{
											if (j == 0)
											{
													isFlag = -1;
											}
											else
											{
													isFlag = 1;
											}
											spawningFlag = true;
									}
									startA = !startA;
							}

							// Keys use absolute y, so lookups by player position need no chunk
							// offset.
							var vec = new Vector2(j, i + startingY);
							var tile = objToSpawn.GetComponent<TilePos>();
							tiles.Add(tile);
							tile.Initialise(vec, shakeDelay);
							tile.gridLoader = this;

							if (spawningFlag)
							{
									tile.SetFlagOn(isFlag);
									confettiTiles.Add(tile);
							}

							tile.ChangeToNormal();
							tile.fallIndex = i;
							// Row 0 is the home row; its tiles are not animated in for the very
							// first chunk, and later rows animate only while the run is on.
							if (i == 0)
							{
									starts.Add(tile);
									tile.ChangeToHome();
									if(_builtChunk != 0)
											tile.AnimateIn(i);
							}
							else if (!_gameOver)
									tile.AnimateIn(i);

							currentGridTiles.Add(vec, tile);
					}
			}

			// startY keeps this chunk's home row before _runningY moves past it; _runningY must
			// advance before CalculatePath, whose walk runs up to it.
			int startY = _runningY;
			_runningY += length;

			GridChunks.Add(new GridChunk(currentGridTiles, _builtChunk, tiles, length, startY, confettiTiles, starts));

			// The first path starts at the player's square. Later paths start one row above the
			// previous chunk's last path tile, which is this chunk's home row, so consecutive
			// paths join up.
			if (GridChunks.Count == 1)
			{
					CalculatePath(currentTilePosition, _builtChunk);
			}
			else
			{
					Vector2 newpos = new Vector2(GridChunks[_builtChunk-1].solutionPath[GridChunks[_builtChunk-1].solutionPath.Count-1].x, GridChunks[_builtChunk-1].solutionPath[GridChunks[_builtChunk-1].solutionPath.Count-1].y + 1);
					CalculatePath(newpos, _builtChunk);

			}

			// Advanced only after CalculatePath, because SquareExists reads
			// GridChunks[_builtChunk] during the walk.
			_builtChunk++;

			if(startLength < 9)
					startLength++;
		}

    /// <summary>
    /// Random walk from currentPosition that steps right, left or up without revisiting a square
    /// until it leaves the newest chunk's top row. It then trims the walk to the rows above the
    /// start and marks the tiles. Example in rows 0–2 from (2,0): (2,0),(3,0),(3,1),(3,2),(4,2)
    /// trims to (3,1),(3,2),(4,2), with solutionStartIndex 2.
    /// </summary>
    void CalculatePath(Vector2 currentPosition, int chunkId)
    {
        List<Vector2> options = new List<Vector2>();

        GridChunks[chunkId].solutionPath = new List<Vector2>();
        GridChunks[chunkId].solutionPath.Add(currentPosition);

        while (currentPosition.y < _runningY)
        {
            // percent is 0–10; on the top row, sideways steps are offered only when it is 5 or
            // less, 6 chances in 11 per step.
            int percent = Random.Range(0, 11);

            options = new List<Vector2>();

            Vector2 option = new Vector2(currentPosition.x + 1, currentPosition.y);
            if (option.x < gridX && option != currentPosition && !SquareExists(option))
            {
                if (currentPosition.y != _runningY - 1 || percent <= 5)
                {
                    options.Add(option);
                }
            }

            option = new Vector2(currentPosition.x - 1, currentPosition.y);
            if (option.x >= 0 && option != currentPosition && !SquareExists(option))
            {
                if (currentPosition.y != _runningY - 1 || percent <= 5)
                {
                    options.Add(option);
                }
            }
            
            // Forward is never offered from the top row, so the walk either goes sideways there or
            // falls through to the no-option branch.
            option = new Vector2(currentPosition.x, currentPosition.y + 1);
            if (option.y < _runningY && option != currentPosition && !SquareExists(option))
            {
                options.Add(option);
            }

            // Below the top row, forward is always free because the walk never goes down. So the
            // else branch only happens on the top row, where it moves past _runningY without
            // recording and ends the loop.
            if (options.Count > 0)
            {
                currentPosition = options[Random.Range(0, options.Count)];
                GridChunks[chunkId].solutionPath.Add(currentPosition);
            }
            else
            {
                currentPosition = new Vector2(currentPosition.x, currentPosition.y + 1);
            }

        }

        // Calculate solution index start
        List<Vector2> adjustedSolution = new List<Vector2>();
        bool startSolution = false;
        for (int i = 0; i < GridChunks[chunkId].solutionPath.Count; i++)
        {
						TilePos curTile = GridChunks[chunkId].Tiles[GridChunks[chunkId].solutionPath[i]];

            // Drops the leading entries still on the starting row; the first kept entry becomes
            // the chunk's first tile.
            if (curTile.TilePosition.y != GridChunks[chunkId].solutionPath[0].y)
            {
                if (startSolution == false)
                {
                    GridChunks[chunkId].solutionStartIndex = i;
                    curTile.isFirstSolutionTile = true;
                    GridChunks[chunkId].firstTile = curTile;
                    startSolution = true;
                }
                adjustedSolution.Add(curTile.TilePosition);
            } 
        }

        GridChunks[chunkId].solutionPath = adjustedSolution;

        // Each tile is told the square it is entered from and the one it leaves toward. The first
        // tile is entered from the home row below, and the last leaves upward to the next home
        // row. Every chunk has at least three rows, so the trimmed path has at least two entries
        // and i+1 exists at i == 0.
        for (int i = 0; i < adjustedSolution.Count; i++)
        {
            TilePos curTile = GridChunks[chunkId].Tiles[adjustedSolution[i]];
            if (i == 0)
            {
                curTile.SetSolutionPathVector(new Vector2(adjustedSolution[i].x, adjustedSolution[i].y - 1), adjustedSolution[i+1]);
            }
            else if (i > 0 && i < adjustedSolution.Count - 1)
            {
                curTile.SetSolutionPathVector(adjustedSolution[i - 1], adjustedSolution[i + 1]);
            }
            else
            {
                curTile.SetSolutionPathVector(adjustedSolution[i - 1], new Vector2(adjustedSolution[i].x, adjustedSolution[i].y + 1));

            }
            if (curTile.isFirstSolutionTile)
            {
                // Random.Range(0, 100) yields 0–99, so a probability of 15 means 15 chances in
                // 100.
                int lightningProb = Random.Range(0, 100);
                if (lightningProb < _lightningProbability)
                {
                    curTile.SpawnLightning();
                }
                curTile.ChangeToPath(0);
            }
            if (i == GridChunks[chunkId].solutionPath.Count - 1)
            {
                curTile.isLastSolutionTile = true;
                GridChunks[chunkId].dismountTarget = new Vector2(curTile.TilePosition.x, curTile.TilePosition.y + 1);
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame, then gives each row of the chunk a timer offset that grows
    /// row by row, with extra time for each path tile in the row. With shakeDelay 0.55, a first row
    /// holding two path tiles gets runningTotal 1.045 and offset 1.045. totalTimer then becomes
    /// 0.55 + 1.045 = 1.595 for the next row.
    /// </summary>
    IEnumerator CalculateTimerOffset(int chunkId)
    {
        yield return new WaitForEndOfFrame();

        float totalTimer = 0;

        int yProg = GridChunks[chunkId].chunkStartY;

        for (int i = 0; i < GridChunks[chunkId].gridLength; i++)
        {
            float runningTotal = 0.0f;
            for (int j = 0; j < gridX; j++)
            {
                int y = i + yProg;
                Vector2 newVec = new Vector2(j, y);

                if (GridChunks[_chunkProgression].Tiles[newVec].IsPath())
                {
                    runningTotal += shakeDelay * 0.95f;
                }
            }
            yProg = GridChunks[chunkId].chunkStartY;
            for (int j = 0; j < gridX; j++)
            {
                int y = i + yProg;
                Vector2 newVec = new Vector2(j, y);
                
                GridChunks[_chunkProgression].Tiles[newVec].SetTimerOffset(totalTimer + runningTotal);
            }

            totalTimer += shakeDelay + runningTotal;
        }
    }

    /// <summary>
    /// True if pos is already on the path being generated; it reads GridChunks[_builtChunk], which
    /// is the chunk CalculatePath is filling, since _builtChunk has not advanced yet.
    /// </summary>
    bool SquareExists(Vector2 pos)
    {
        for (int i = 0; i < GridChunks[_builtChunk].solutionPath.Count; i++)
        {
            if (GridChunks[_builtChunk].solutionPath[i].x == pos.x && GridChunks[_builtChunk].solutionPath[i].y == pos.y)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies one move to currentTilePosition and decides the result: a path tile consumed, a
    /// chunk finished, a step onto a safe plate, or the end of the run.
    /// </summary>
    public void GetCurrentPosition(MoveDirection direction)
    {
        gameUI.HideGameSwipe();

        // With fewer than 3 clears, each move restarts the 1.5 s hint timer. Above 3, a pending
        // hint is stopped. At exactly 3, the pending timer is left running.
        if (_platScore > 3 && _aidCoroutine != null)
        {
            StopCoroutine(_aidCoroutine);
        }
        else if (_platScore < 3)
        {
            if (_aidCoroutine != null)
                StopCoroutine(_aidCoroutine);

            _aidCoroutine = StartCoroutine(CheckAidRequired());
        }

        switch (direction)
        {
            case MoveDirection.Right:
                currentTilePosition.x += 1;
                break;
            case MoveDirection.Left:
                currentTilePosition.x -= 1;
                break;
            case MoveDirection.Forward:
                currentTilePosition.y += 1;

                if (!_smoothFollow)
                {
                    if (_cameraMove != null)
                        StopCoroutine(_cameraMove);

                    _cameraMove = StartCoroutine(MoveCameraWithCube());
                }
                
                break;
        }

        bool gameOver = false;
        bool overEdge = false;

        if (currentTilePosition.x < 0 || currentTilePosition.x > GridSize.x - 1)  // Off x or gridX
        {
            overEdge = true;
            BitAnalytics.Analytics.Event("Game Over : Off Edge", _score);
            gameOver = true;
        }
        else if (currentTilePosition.y > _runningStartingY)                       // Reached end of sequence
        {
            if (_runningSolution.Count > 0) // Not at end yet
            {
                gameOver = true;
            }
            else
            {
                if (GameFlowManager.Instance.ReturnQuest().questType == 4)
                {
                    // No Platform Repeat
                    GameFlowManager.Instance.UpdateQuest(1);
                }
								// Type 5 counts only if CheckQuestCountDown has not run out, i.e.
								// no 4-second gap since the last correct tile.
								if (GameFlowManager.Instance.ReturnQuest().questType == 5 && !_timeExpired)
								{
										//Time Quest 
										GameFlowManager.Instance.UpdateQuest(1);
								}

                AudioHandler.Instance.soundFx.PlayOneShot(AudioHandler.Instance.clearPlatform, AudioHandler.Instance.soundFxVolume);
                safePlateFirstEnter = true;
                startedPath = false;
                currentPuzzleProgression = GridChunks[_chunkProgression].solutionStartIndex;
                GridChunks[_chunkProgression].firstTile.ChangeToPath(0);

                // Clear grids
                for (int i = 0; i < GridChunks[_chunkProgression].objects.Count; i++)
                {
                    GridChunks[_chunkProgression].objects[i].ClearGrid();
                }

                // The next chunk is built before cleanup, so CheckCleanUp sees the updated
                // _builtChunk.
                BuildGrid();
                CheckCleanUp();
                _platScore++;

                onHomeBase = true;

                // Plays confetti on the two flag corners of the chunk being entered.
                for (int i = 0; i < 2; i++)
                {
                    GridChunks[_chunkProgression + 1].confettiTiles[i].ConfettiParticlePlay();
                }

                for (int i = 0; i < GridChunks[_chunkProgression].startTiles.Count; i++)
                {
                    GridChunks[_chunkProgression + 1].startTiles[i].FinishTileEffect();
                }

                // Each clear shortens the fade by 0.15 s and the shake delay by 0.025 s, down to
                // roughly 0.9 s and 0.15 s.
                if (_fadeTime > 0.9f)
                    _fadeTime -= 0.15f;

                if (shakeDelay > 0.15f)
                    shakeDelay -= 0.025f;

                for (int i = 0; i < GridChunks[_chunkProgression].solutionPath.Count; i++)
                {
                    TilePos curTile = GridChunks[_chunkProgression].Tiles[GridChunks[_chunkProgression].solutionPath[i]];
                    if (curTile.isFirstSolutionTile)
                    {
                        curTile.ChangeToPath(0);
                    }
                }
            }

            // Runs in both branches, so the player's square, now that chunk's home row, is looked
            // up in the next chunk.
            _chunkProgression++;

            // Shares the chunk's solutionPath list, so each RemoveAt below also shortens that
            // list.
            _runningSolution = GridChunks[_chunkProgression].solutionPath;
            _runningStartingY = GridChunks[_chunkProgression].solutionPath[GridChunks[_chunkProgression].solutionPath.Count - 1].y;
            
        }

        if (!overEdge)
        {
            TilePos curTile = GridChunks[_chunkProgression].Tiles[currentTilePosition];
            if (!gameOver)
            {
                // Path already complete but still on the top row, as after a sideways step there:
                // the run ends.
                if (_runningSolution.Count == 0)   // Finished path
                {
                    gameOver = true;               // Extra solution step
                }
                else if (currentTilePosition == _runningSolution[0])
                {
                    if (_questTimeCheck != null)
                        StopCoroutine(_questTimeCheck);

                    // Each correct tile restarts the 4-second quest countdown.
                    _questTimeCheck = StartCoroutine(CheckQuestCountDown());

                    curTile.TriggerPickup();
                    _runningSolution.RemoveAt(0);
                    _score++;
                    gameUI.IterateScore();

                    if (curTile.isFirstSolutionTile)
                    {
                        safePlateFirstEnter = false;
                        startedPath = true;

                        // Once four chunks are cleared, row timers are set as soon as the path is
                        // entered.
                        if (_platScore >= 4)
                            StartCoroutine(CalculateTimerOffset(_chunkProgression));

                        // Reveal Path
                        ChangeColour(_chunkProgression);

                        onHomeBase = false;
                    }
                }
                else if(!curTile.IsSafePlate())
                {
                    gameOver = true;
                }
            }
        }

        if (gameOver)
        {
            if (!overEdge)
                BitAnalytics.Analytics.Event("Game Over : Wrong Path", _score);
            _gameOver = true;
            characterControl.SetInput(false);
            characterControl.TankCubeAndPillar(true);
        }
    }

    public int GetScore()
    {
        return _score;
    }

    /// <summary>
    /// After half a second, shows the bare path of the current chunk, or with homeplate set, of the
    /// previous one.
    /// </summary>
    IEnumerator RevealPath(bool homeplate = false)
    {
        yield return new WaitForSeconds(0.5f);

        if (homeplate)
            ChangeColour(_chunkProgression - 1, true);
        else
            ChangeColour(_chunkProgression, true);


    }

    /// <summary>
    /// Marks the tiles of a chunk's remaining path, skipping any position not in its Tiles. Until
    /// two chunks are cleared, the path is shown outright. After that it fades over _fadeTime with
    /// a second argument of 0.08 per entry, e.g. 0.4 for five tiles. justPath only shows the path.
    /// </summary>
    void ChangeColour(int chunkId, bool justPath = false)
    {
        List<Vector2> solutions = GridChunks[chunkId].solutionPath;
        List<TilePos> paths = new List<TilePos>();
        for (int i = 0; i < solutions.Count; i++)
        {
            if (GridChunks[chunkId].Tiles.ContainsKey(solutions[i]))
            {
                paths.Add(GridChunks[chunkId].Tiles[solutions[i]]);
            }
        }

        for (int i = 0; i < paths.Count; i++)
        {
            if (!justPath)
            {
                if (_platScore >= 2)
                {
                    paths[i].FadePath(_fadeTime, GridChunks[chunkId].solutionPath.Count * 0.08f);
                }
                else
                {
                    paths[i].ChangeToPath();
                }
            }
            else
            {
                paths[i].ShowTilePath();
            }
        }
    }

    public void FreezeAllPillars()
    {
        for (int i = 0; i < GridChunks.Count; i++)
        {
            // Skips slots nulled by CheckCleanUp.
            if (GridChunks[i] != null)
            {
		            var enumerator = GridChunks[i].Tiles.GetEnumerator();
		            while (enumerator.MoveNext())
		            {
		                enumerator.Current.Value.StopTrackingPillar();
		            }
            }
        }
    }

    /// <summary>
    /// Blocks input, sinks the current tile, freezes pillars and drops the character, then reloads
    /// through Reset. A beaten high score first gets its swipe, sounds and celebration with longer
    /// waits.
    /// </summary>
    IEnumerator TankCube(bool withPillar)
    {
        characterControl.SetInput(false);

        // A fall off the edge leaves x outside 0–4, where there is no tile.
        if (currentTilePosition.x >= 0 && currentTilePosition.x < GridSize.x)
            GridChunks[_chunkProgression].Tiles[currentTilePosition].TankCube();

        yield return new WaitForSeconds(0.2f);

        FreezeAllPillars();

        CubeFall();

        if (_score > UserAssistant.LocalUser.highScore)
        {
            gameUI.ShowSwipe(4);
            yield return new WaitForSeconds(1f);
            AudioHandler.Instance.soundFx.PlayOneShot(AudioHandler.Instance.clearPlatform, AudioHandler.Instance.soundFxVolume);
            AudioHandler.Instance.soundFx.PlayOneShot(AudioHandler.Instance.highScoreFlurry, AudioHandler.Instance.soundFxVolume);
            gameUI.TriggerNewHighScore();
            yield return new WaitForSeconds(3.25f);

            Reset();
        }

        yield return new WaitForSeconds(2f);

        Reset();
    }

    public void TankCubeAndPillar(bool withPillar = true)
    {
        StartCoroutine(TankCube(withPillar));
    }

    /// <summary>
    /// Setting _gameOver also stops the follow in Update, so the camera holds while the character
    /// drops 20 units over 1.5 s.
    /// </summary>
    public void CubeFall()
    {
        if (_cameraMove != null)
            StopCoroutine(_cameraMove);

        _gameOver = true;

        StartCoroutine(MoveObjectDown(characterControl.character.transform, characterControl.character.transform.position, new Vector3(characterControl.character.transform.position.x, characterControl.character.transform.position.y - 20, characterControl.character.transform.position.z), 1.5f));

        AudioHandler.Instance.soundFx.PlayOneShot(AudioHandler.Instance.lose, AudioHandler.Instance.soundFxVolume);
    }

    /// <summary>
    /// Progress i runs from 0 to 1 over time seconds and is shaped by fallCurve; the last frame can
    /// evaluate slightly past 1.
    /// </summary>
    public IEnumerator MoveObjectDown(Transform thisTransform, Vector3 startPos, Vector3 endPos, float time)
    {
        var i = 0.0f;
        var rate = 1.0f / time;
        while (i < 1.0f)
        {
            i += Time.deltaTime * rate;
            thisTransform.position = Vector3.Lerp(startPos, endPos, fallCurve.Evaluate(i));
            yield return null;
        }
    }

    /// <summary>
    /// Once more than three chunks are built, pools the oldest live chunk's tiles and nulls its
    /// slot, keeping list indices equal to chunk ids. Example: on the second clear, _builtChunk
    /// becomes 4 while the player leaves chunk 1, so chunk 0 is pooled.
    /// </summary>
    void CheckCleanUp()
    {
        if (_builtChunk > 3)
        {
            int cleanSize = GridChunks[_destroyIndex].objects.Count;
            for (int i = 0; i < cleanSize; i++)
            {
                // Tile coroutines are stopped first so none keep running on an object handed back
                // to the pool.
                GridChunks[_destroyIndex].objects[i].StopCoroutinesBeforePool();
                ObjectPool.instance.PoolObject(GridChunks[_destroyIndex].objects[i].gameObject);
            }

            GridChunks[_destroyIndex] = null;
            _destroyIndex++;
        }
    }

    /// <summary>
    /// Spends a lightning booster and plays out the rest of the current chunk's path automatically,
    /// with player input ignored until AutoCompleteChunk ends.
    /// </summary>
    public void AutoCompletePoints()
    {
        lightningBoosters--;
        characterControl.IgnoreInput(true);

        // Add lightning pattern
        for (int i = 0; i < GridChunks[_chunkProgression].solutionPath.Count; i++)
        {
            TilePos pathTile = GridChunks[_chunkProgression].Tiles[GridChunks[_chunkProgression].solutionPath[i]];
            pathTile.BounceLineFade();
        }
        StartCoroutine(AutoCompleteChunk());
    }

    private IEnumerator AutoCompleteChunk()
    {
        // From another column of the home row, first step across to the entry tile's column.
        while (currentTilePosition.y < _runningSolution[0].y && currentTilePosition.x != _runningSolution[0].x)
        {
            characterControl.ProcessJump();
            yield return new WaitForSeconds(0.125f);
            characterControl.PressMoveCube(ComparePoints(currentTilePosition, new Vector2(_runningSolution[0].x, currentTilePosition.y)));
            yield return new WaitForSeconds(0.05f);
        }

        // Taken before the loop because _runningSolution shrinks as each tile is reached.
        int completeCount = _runningSolution.Count;
        for (int i = 0; i < completeCount; i++)
        {
            int direction = ComparePoints(currentTilePosition, _runningSolution[0]);
            characterControl.ProcessJump();
            yield return new WaitForSeconds(0.125f);
            characterControl.PressMoveCube(direction);
            yield return new WaitForSeconds(0.05f);
        }

        // Jump onto homeplate
        characterControl.ProcessJump();
        yield return new WaitForSeconds(0.125f);
        // Code 2 is a forward step, onto the next chunk's home row.
        characterControl.PressMoveCube(2);
        yield return new WaitForSeconds(0.05f);
        characterControl.IgnoreInput(false);
        yield return null;
    }

    /// <summary>
    /// Direction code from start to end: 0 when end lies at higher x on the same row, 1 at lower x,
    /// 2 ahead in the same column, and -1 for anything else, such as a diagonal.
    /// GetRequiredMovement uses the same 0–2 codes.
    /// </summary>
    int ComparePoints(Vector2 start, Vector2 end)
    {
        int returnValue = -1;
        if (start.x < end.x && start.y == end.y)
        {
            returnValue = 0;
        }
        else if (start.x > end.x && start.y == end.y)
        {
            returnValue = 1;
        }
        else if (start.x == end.x && end.y > start.y)
        {
            returnValue = 2;
        }

        return returnValue;
    }

    /// <summary>
    /// Moves this object 1 unit forward in z over 0.15 s, unless the run has ended.
    /// </summary>
    IEnumerator MoveCameraWithCube()
    {
        if (!_gameOver)
        {
            var rate = 1.0f / 0.15f;
            var index = 0.0f;
            Vector3 from = transform.position;
            Vector3 to = new Vector3(transform.position.x, transform.position.y, transform.position.z + 1);

            while (index < 1.0f)
            {
                index += rate * Time.deltaTime;
                transform.position = Vector3.Lerp(from, to, index);
                yield return null;
            }
        }
    }

    void Update()
    {
        // Eases this object's z toward 7.5 units behind the character; with speed 1, each frame
        // closes deltaTime of the gap, about 1.7% at 60 fps.
        if (_smoothFollow && !_gameOver)
        {
            Vector3 point = new Vector3(transform.position.x, transform.position.y, characterControl.transform.position.z - 7.5f);
            transform.position = Vector3.Lerp(transform.position, point, _smoothSpeed * Time.deltaTime);
        }

    }

    private bool _timeExpired;
    /// <summary>
    /// Sets _timeExpired 4 seconds after starting, since the rate is 0.25 per second.
    /// </summary>
    public IEnumerator CheckQuestCountDown()
    {   // Time Out Quest
        _timeExpired = false;
        float index = 0.0f;
        float rate = 0.25f;

        while (index < 1.0f)
        {
            index += Time.deltaTime * rate;
            yield return null;
        }

        yield return null;
        _timeExpired = true;
    }

    /// <summary>
    /// Hint code for the swipe UI: 0 or 1 to move along x toward the target, 2 for forward, and 4
    /// for no hint. 4 is also returned after the run ends or once more than three chunks are
    /// cleared. On the home row the target is the first path tile's column; otherwise it is the
    /// next path tile.
    /// </summary>
    public int GetRequiredMovement()
    {
        if (_gameOver || _platScore > 3)
        {
            return 4;
        }

        if (onHomeBase)
        {
            TilePos cur = null;

            for (int i = 0; i < GridChunks[_chunkProgression].solutionPath.Count; i++)
            {
                TilePos curTile = GridChunks[_chunkProgression].Tiles[GridChunks[_chunkProgression].solutionPath[i]];

                if (curTile.isFirstSolutionTile)
                {
                    cur = curTile;
                }
            }

            if (cur != null)
            {
                if (currentTilePosition.x < cur.TilePosition.x)
                {
                    return 0;
                }
                else if (currentTilePosition.x > cur.TilePosition.x)
                {
                    return 1;
                }
                else if (currentTilePosition.x == cur.TilePosition.x)
                {
                    return 2;
                }
            }
        }
        else
        {
            // Path finished: only the forward step to the next home row remains.
            if (_runningSolution.Count == 0)
            {
                return 2;
            }

            if (currentTilePosition.x < _runningSolution[0].x && currentTilePosition.y == _runningSolution[0].y)
            {
                return 0;
            }
            else if (currentTilePosition.x > _runningSolution[0].x && currentTilePosition.y == _runningSolution[0].y)
            {
                return 1;
            }
            else if (currentTilePosition.x == _runningSolution[0].x)
            {
                return 2;
            }
        }
        
        return 4;
    }

    /// <summary>
    /// Shows the hint after 1.5 s; since each move restarts this, the hint appears only after a
    /// pause.
    /// </summary>
    IEnumerator CheckAidRequired()
    {
        if (_gameOver)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(1.5f);

            gameUI.ShowSwipe(GetRequiredMovement());
        }
    }

    public void InitTutorial()
    {
        _aidCoroutine = StartCoroutine(CheckAidRequired());
    }
}
