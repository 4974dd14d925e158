/*
 * Runs a grid puzzle game on a square board of cubes through one endless coroutine, GameState,
 * which cycles through the menu, play, game-over and revive phases. Every grid query scans the
 * shared allCube list, so each spawn must register its cube there, and each removal must go
 * through RemoveCubeFromAllCubeList before the object returns to CubeObjectPool. In each round the
 * player swipes, and OnSlideForwardPlayer packs the player's row or column against the far wall,
 * popping bombs for points. CheckLine then turns full lines into bombs, and SpawnLevelCube adds
 * the next cube on a round-based schedule. Explosions, score, music cross-fades, the pause
 * slow-down, ads and rate prompts all hang off this loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Audio;

/// <summary>
/// Awake stores this object in the static instance, and RefreshRemoveAdsButtonView reads that
/// instance, so the static helper must not run before Awake.
/// </summary>
public class GameController : MonoBehaviour {
	[SerializeField]
	private bool isSlidePlay = true;
	[SerializeField]
	public int gameSize = 5;
	private List<Block> blockList = new List<Block>();
	/// <summary>
	/// Every cube on the board, the player included. Grid lookups scan this list in order and
	/// return the first cube whose coordinate matches.
	/// </summary>
	private List<Cube> allCube = new List<Cube>();
	[SerializeField]
	private int colorRoundFrequency = 20;
	[SerializeField]
	private float scoreLightChangeRatio = 0.2f;
	[Header("藍方消除震動")]
	[SerializeField]
	private bool bD_isSexy;
	[SerializeField]
	private Vector3 bD_magnetude;
	[SerializeField]
	private float bD_duration;
	[SerializeField]
	private float bD_motion;
	[SerializeField]
	private Ease bD_ease;
	[SerializeField]
	JuicyTextMeshPro scoreText;
	[SerializeField]
	Player player;
	[SerializeField]
	Transform environment;
	[SerializeField]
	Transform table;
	/// <summary>
	/// World x and z of environment, added to grid coordinates to place particles and floating text
	/// over a cell.
	/// </summary>
	Vector3 tableOffset;
	[SerializeField]
	Image hintImage;
	[Header("0-None, 1-Block, 2-BonusBlock, 3-Bomb, 4-FullBomb")]
	[SerializeField]
	Sprite[] hint_sprite;
	int lastColorRound;
	[SerializeField]
	LightChanger lightChanger;
	DateTime gameStartTime;
	[SerializeField]
	private AudioClip spawnBombSfx;
	[SerializeField]
	private AudioClip spawnFullBombSfx;
	[SerializeField]
	private ParticleSystem pumpPar;
	/// <summary>
	/// Count of 100-point levels already announced; AddScore compares the score against
	/// (lastScoreLevel+1)*100.
	/// </summary>
	int lastScoreLevel;
	[SerializeField]
	private AudioClip[] scoreLevelSfx;
	[SerializeField]
	private AudioClip[] scoreLevelSfxSP;
	[SerializeField]
	private ParticleSystem scoreLevelParticles;
	[SerializeField]
	UIManager uiManager;
	/// <summary>
	/// AdjustAudio fades toward the game track while this is true and toward the title track while
	/// it is false.
	/// </summary>
	bool gameMusicState;
	WaitForSeconds spawnInitBlockDelay = new WaitForSeconds(0.075f);
	[Header("音效")]
	[SerializeField]
	private AudioClip[] gameStartSfx;
	[SerializeField]
	private AudioClip[] gameOverSfx;
	[SerializeField]
	private AudioClip[] highScoreVoice;
	[SerializeField]
	private ParticleSystem wallsParticles;
	[SerializeField]
	private Animator uiAnimator;
	/// <summary>
	/// Set by OnGiveUpGame. The input, spawn and round loops poll it so the current game unwinds
	/// back to the menu.
	/// </summary>
	private bool isGiveUpGame;
	[SerializeField]
	AudioClip[] colorRoundSfx;
	[SerializeField]
	Transform fullBombHint;
	[SerializeField]
	ParticleSystem highScoreParticle;
	[SerializeField]
	AudioClip highScoreSfx;
	const string UIParameter = "State";
	public static GameController instance;
	/// <summary>
	/// 0 means no revive has been offered in this game, 1 means the player revived, and 2 means
	/// they declined. OnRevived sets it and Init resets it, so the offer appears at most once per
	/// game.
	/// </summary>
	int reviveTime = 0;
	[Header("Revive")]
	[SerializeField]
	ContinueCheck continueCheck;
	[SerializeField]
	AudioMixerGroup musicMixerGroup;
	bool dontShowRateUsThisTime;
	[SerializeField]
	AudioClip reviveSfx;
	[SerializeField]
	ParticleSystem reviveParticles;
	[SerializeField]
	AudioClip reviveHitGround;
	[SerializeField]
	AudioClip reviveVoice;
	/// <summary>
	/// Reference time for spacing rate prompts; it is set in Start and again each time the prompt
	/// is shown.
	/// </summary>
	DateTime lastRateUsTimes;
	const float rate_us_frequency_minutes = 5f;
	private const string rate_us_pop_up_result = "Rate Us Pop Up Result";
	const string GAME_OVER_Data_Set_Key = "OnGameOver";
	const int adsCDMax = 3;
	/// <summary>
	/// Game overs left before an interstitial. AdsCounter decrements it, and only the AdsEnd
	/// callback refills it to adsCDMax.
	/// </summary>
	int adsCD = adsCDMax;
	bool isGaming;
	/// <summary>
	/// Starts at -20 in Init, and AddRound raises it before each spawn, so the negative rounds only
	/// seed blocks before bombs begin at round 0.
	/// </summary>
	private int round;
	static Color hintColorBlack = new Color(0.2f, 0.2f, 0.2f, 1);
	const string IS_PERMISSION_REQUIRED = "permission";

	#region [User Permission]
	/// <summary>
	/// Persisted through GameDataBridge, so RequestPermission asks once across launches unless
	/// forced.
	/// </summary>
	private bool isPermissionRequired {
		set { GameDataBridge.SetBool(IS_PERMISSION_REQUIRED, value); }
		get { return GameDataBridge.GetBool(IS_PERMISSION_REQUIRED, false); }
	}
	#endregion
	[SerializeField]
	UnityEngine.UI.GraphicRaycaster rayacaster;
	[SerializeField]
	private AnimationCurve playerFallCurve;
	[SerializeField]
	private AudioClip playerFallSfx;
	[SerializeField]
	private AudioClip blockPopSfx;
	/// <summary>
	/// Set by BombAllLeftCrossBombs during the game-over animation. A true value qualifies the
	/// player for the revive offer even below 100 points.
	/// </summary>
	bool isBombAnyCrossBomb;
	[Header("BonusText")]
	[SerializeField]
	TMPro.TextMeshProUGUI bonusText;
	[SerializeField]
	AudioClip bonusVoice;
	[SerializeField]
	private AudioClip slideSFX;
	[SerializeField]
	WallHint wallHint;
	/// <summary>
	/// OnSlideForwardPlayer sets this when any cube actually changes cell. InputManager keeps
	/// asking for swipes until it is true.
	/// </summary>
	bool isMovementComplete = false;
	/// <summary>
	/// Swipe threshold as a fraction of screen width: on a 1080 px wide screen a drag must exceed
	/// 54 px. The bonus text also reuses it as a camera shake magnitude.
	/// </summary>
	const float inputCap = 0.05f;
	Coordinate input_dir = Coordinate.Zero;
	[SerializeField]
	private float slideMoveDuration = 0.5f;
	[SerializeField]
	private Color bombFloatingTextColor = Color.cyan;
	[SerializeField]
	private float bombFontSize = 8f;
	[SerializeField]
	private float tweenOutDuration = 0.5f;
	/// <summary>
	/// OnSlideForwardPlayer adds this to each cross bomb's delay and CrossBombDisapear subtracts it
	/// again. The cross bomb then waits out this time after its prepare effect starts.
	/// </summary>
	public const float crossBombPrepareWait = 0.01f;
	[SerializeField]
	private ParticleSystem crossBombPrepareVFX;
	[SerializeField]
	private AnimationCurve tweenOutCurve;
	[SerializeField]
	private AudioClip crossBombExplodeSFX;
	/// <summary>
	/// Cleared at the start of each round and set when a chained cross bomb fires, so GameState
	/// waits an extra 0.5 s before spawning.
	/// </summary>
	bool isCrossBomb = false;

	[Header("排消震動")]
	[SerializeField]
	private bool lD_isSexy;
	[SerializeField]
	private Vector3 lD_magnetude;
	[SerializeField]
	private float lD_duration;
	[SerializeField]
	private float lD_motion;
	[SerializeField]
	private Ease lD_ease;
	[SerializeField]
	private AudioClip linePopSFX;
	[SerializeField]
	private AnimationCurve cubeMoveCurve;

	#region [Glow]
	/// <summary>
	/// Current bloom value, eased toward targetGlowIntensity in Update. Starting at 3 makes the
	/// bloom begin high and settle after launch.
	/// </summary>
	private float lastGlowIntesity = 3f;
	float targetGlowIntensity;
	#endregion

	bool forceIgnoreInput;
	[SerializeField]
	Vector2 cutOffFrequencyRange;
	bool isHighScore = false;
	[SerializeField]
	ParticleSystem scenePar;
	[SerializeField]
	Vector2 emitRate;
	[SerializeField]
	ParticleSystem highScorePar;
	[SerializeField]
	ParticleSystem cubeParticle;
   
	[SerializeField]
	AudioSource titleMusicSource;
	[SerializeField]
	AudioSource gameMusicSource;
	[SerializeField]
	AudioLowPassFilter[] lowPassFilters;
	/// <summary>
	/// OnGameStart sets this from the UI, and GameState polls it every frame while the menu is
	/// shown.
	/// </summary>
	bool isGameStart = false;
	private const string Analytics_PurchaseResult_Key = "PurchaseResult";
	[SerializeField]
	GameObject removeAdsButton;
	/// <summary>
	/// Drives the time-scale slide in AdjustAudio. InputManager also discards any swipe finished
	/// while this is true.
	/// </summary>
	bool isPause = false;
	[SerializeField]
	Animator tutorialAnimator;
	const string tutorialAnimatorKey = "TutorialOn";
	[SerializeField]
	CanvasGroup loadingPanel;
	/// <summary>
	/// Guards against a second LoadingPanelState coroutine. CloseLoadingPanel clears it, and the
	/// running coroutine then fades the panel out.
	/// </summary>
	bool isShowingLoadingPanel = false;
	[SerializeField]
	AudioClip titleSfx;
	/// <summary>
	/// Caches Camera.main and fetches it again once the cached camera compares equal to null, which
	/// Unity also reports for destroyed objects.
	/// </summary>
	public static Camera mainCamera {
		get {
			if (_mainCamera == null) {
				_mainCamera = Camera.main;
			}

			return _mainCamera;
		}
	}

	private static Camera _mainCamera;

	/// <summary>
	/// Score of the last finished game. It is zeroed on a give-up and read by OnRateUsCheck.
	/// </summary>
	public static int LastScore = 0;

	int score;
	/// <summary>
	/// The enum order matches the integers written to the animator's State parameter: Menu 0,
	/// M_Option 1, Game 2, G_Option 3.
	/// </summary>
	public enum UIState { Menu, M_Option, Game, G_Option }

	/// <summary>
	/// The enum order is also the index into hint_sprite, so that array needs five sprites in this
	/// order.
	/// </summary>
	public enum HintType { None, Block, BonusBlock, Bomb, FullBomb }
	/// <summary>
	/// Reusable destroy-effect particle systems; ParticleManager takes one out for each effect and
	/// returns it when playback ends.
	/// </summary>
	Queue<ParticleSystem> cubeParticlePool = new Queue<ParticleSystem>();
    
	/// <summary>
	/// Unregisters a cube from the grid without pooling it. Callers push it to CubeObjectPool
	/// themselves, sometimes only after an animation finishes.
	/// </summary>
	public void RemoveCubeFromAllCubeList(Cube cube) {
		allCube.Remove(cube);

		if (cube is Block) {
			blockList.Remove(cube as Block);
		}
	}

	#region [Unity Funcitons]
	private void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start() {
		lastRateUsTimes = DateTime.Now;
		RefreshRemoveAdsButtonView();
		RequestPermission();
		// Subscribing before ServiceManager.Init means the first successful connection triggers a
		// submission of the stored top score.
		ServiceManager.onConnected += isSuccess => { if (isSuccess) ServiceManager.SumbmitLeaderBoard("YOUR_LEADERBOARD_ID", GameDataManager.TopScore); };
		ServiceManager.Init();
		StartCoroutine(GameState());
		// The scene's own particle system becomes the first pooled instance; further instances are
		// cloned from it when the queue is empty.
		cubeParticlePool.Enqueue(cubeParticle);
	}

	#endregion

	/// <summary>
	/// Resets per-game state and centres the board and the player. GameState calls it on each
	/// return to the menu, after Clear has pooled the previous game's cubes.
	/// </summary>
	void Init() {
		round = -20;
		lastColorRound = round;
		score = 0;
		targetGlowIntensity = 0.75f;
		isHighScore = false;

		scoreText.SetTextInstant("");
		highScorePar.Stop();

		allCube.Clear();
		blockList.Clear();

		//Determine table parameter
		float num = gameSize * 0.5f;
		// For gameSize 5, num is 2.5 and n is 0.5, so the environment sits at (2.5,0,2.5) and the
		// table at (2,y,2). The player then starts at (2,2), because Mathf.RoundToInt rounds 2.5
		// to the even value 2.
		float n = num % 1;
		environment.localPosition = new Vector3(num, 0, num);

		float tnum = num - n;
		table.localPosition = new Vector3(tnum, table.localPosition.y, tnum);
		tableOffset = new Vector3(environment.position.x, 0, environment.position.z);

		lastScoreLevel = 0;

		int c = Mathf.RoundToInt(num);

		player.MoveToCoordinate(Coordinate.One * c, true);
		// Parks the full-bomb hint at its lowest height; AddRound raises it one step per round.
		fullBombHint.localPosition = Vector3.up * -20f;
		allCube.Add(player);

		player.PlayRotateAnimation(Coordinate.Right);

		SetHint(HintType.None);

		bonusText.transform.localScale = Vector3.zero;
		bonusText.gameObject.SetActive(false);

		player.gameObject.SetActive(true);

		reviveTime = 0;
	}


	/// <summary>
	/// Swaps the sprite and replays an elastic scale pop from zero. DOComplete first finishes any
	/// running pop so that tweens do not stack, and None hides the image.
	/// </summary>
	private void SetHint(HintType hintType) {
		hintImage.sprite = hint_sprite[(int)hintType];
		hintImage.DOComplete();
		hintImage.transform.localScale = Vector3.zero;
		hintImage.transform.DOScale(1f, 0.6f).SetEase(Ease.OutElastic);
		if (hintType == HintType.None) {
			hintImage.gameObject.SetActive(false);
		} else {
			hintImage.gameObject.SetActive(true);
		}

	}





	#region [Spawn Cube]
	/// <summary>
	/// Picks this round's cube from the round's parity. Odd rounds spawn a block, or a bonus block
	/// on bonus rounds. Even rounds spawn a bomb, or fill every empty cell with bombs, and negative
	/// rounds place a seed block every other round. The method then shows the hint for the next
	/// round and returns whether the spawn succeeded.
	/// </summary>
	bool SpawnLevelCube(out Cube spawnedCube) {
		Coordinate pos;
		bool isSuccess = false;
		spawnedCube = null;
		int loopCount = 0;

		#region [Determine round index]
		// Negative rounds reach the seed branch below. For example, round 41 gives loopIndex 41
		// and _round 20.
		int loopIndex = isSlidePlay ? (round) : 1;
		int _round = Mathf.FloorToInt(round / (float)2);
		#endregion

		#region[Determine color hue]
		if (round - lastColorRound >= colorRoundFrequency) {
			lastColorRound += colorRoundFrequency;
			lightChanger.AddHue(scoreLightChangeRatio);

			var main = scoreLevelParticles.main;
			Color c = lightChanger.GetLightColor(2);
			// Darkens the light colour 80% of the way toward black before tinting the level
			// particles with it.
			c = Color.Lerp(c, Color.black, 0.8f);
			main.startColor = new ParticleSystem.MinMaxGradient(c);

			scoreLevelParticles.Play();

			AudioManager.PlaySFX(colorRoundSfx, AudioManager.AudioOutput.Voice);
		}
		#endregion

		// Spacing of bonus rounds in halved-round units: 60 at exactly 90, 30 above 90 up to 150,
		// 20 otherwise up to 330, and 10 beyond that.
		int hintIndex = 999;
		if (_round == 90) {
			hintIndex = 60;
		} else if (_round <= 150 && _round > 90) {
			hintIndex = 30;
		} else if (_round <= 330) {
			hintIndex = 20;
		} else {
			hintIndex = 10;
		}
		#region [Determine bonus level]
		// Sets the bonus seed area: _round 30 gives level 0, 120 gives 1, and 200 or more gives 2.
		// Past 150, every multiple of 90, such as 180 or 270, becomes level 3, which seeds the
		// centre cell (2,2).
		int level = Mathf.RoundToInt(Mathf.Clamp(_round / 100f, 0f, 2f));
		if (_round > 150 && (_round % 90 == 0)) {
			level = 3;
		}
		#endregion

		#region [Demetine Bombs]
		// Even non-negative rounds spawn bombs. When _round is a multiple of 10 (rounds 0, 20, 40
		// and so on), every empty cell gets a bomb instead of just one cell.
		HintType nextHint = HintType.Block;
		//Generate Bomb = true |false.
		if (loopIndex % 2 == 0 && loopIndex >= 0) {
			AudioClip spawnFX = spawnBombSfx;
			if (_round % 10 == 0) {
				spawnFX = spawnFullBombSfx;
				SpawnFullBomb();
			} else {
				isSuccess = SpawnBombRandomly(out spawnedCube);
			}
			// Predicts the next round's bonus. At round 40, (40+1)/2 floors to 20, which divides
			// by hintIndex 20, and round 41 also has _round 20, so the BonusBlock hint matches the
			// bonus spawn that follows.
			int _hint_round = Mathf.FloorToInt((round + 1) / (float)2);
			bool isBonusHint = ((_hint_round % hintIndex) == 0) && (_round > 0);
			if (isBonusHint) {
				nextHint = HintType.BonusBlock;
			}
			AudioManager.PlaySFX(spawnFX, AudioManager.AudioOutput.Sfx);
		#endregion
		} else if (loopIndex >= 0) {
			do {
				#region [Determine what to spawn]
				// Odd rounds alternate: loopIndex 1, 5, 9 and so on spawn plain or bonus blocks,
				// while 3, 7, 11 and so on prefer a cell next to the player once _round reaches
				// 25.
				if (loopIndex % 4 == 1) {
					bool isBonusBlock = ((_round % hintIndex) == 0) && (_round > 0);
					if (isBonusBlock) {

						// Fallback order: try the chosen level without risking a game over, then
						// level 1 the same way, then levels 2 and 1 even if the spawn could end
						// the game.
						if (level < 3) {
							isSuccess = SpawnBonusBlock_PreventGameOver(level);
							if (!isSuccess) {
								isSuccess = SpawnBonusBlock_PreventGameOver(1);
								if (!isSuccess) {
									isSuccess = SpawnBonusBlock(2);
								}
								if (!isSuccess) {
									isSuccess = SpawnBonusBlock(1);
								}
							}
						} else {
							// At level 3, a plain block on (2,2) is swapped for a bonus block, and
							// an empty (2,2) simply gets one. If the cell holds anything else, the
							// normal bonus chain runs starting at level 2.
							Coordinate crossBombSeedPos = new Coordinate(2, 2);
							Cube cubeOnGrid;
							if (GetIfCubeOnGrid<Cube>(crossBombSeedPos, out cubeOnGrid)) {
								Block block = null;
								if (cubeOnGrid is Block) {
									block = (Block)cubeOnGrid;
								}

								if (!(cubeOnGrid is Player) && ((block != null) && (!block.isBonus))) {

									RemoveCubeFromAllCubeList(cubeOnGrid);
									CubeObjectPool.Push(cubeOnGrid);
									isSuccess = SpawnBlockAtCoodinate(new Coordinate(2, 2), true) != null;
								} else {
									isSuccess = SpawnBonusBlock_PreventGameOver(2);
									if (!isSuccess) {
										isSuccess = SpawnBonusBlock_PreventGameOver(1);
										if (!isSuccess) {
											isSuccess = SpawnBonusBlock(2);
										}
										if (!isSuccess) {
											isSuccess = SpawnBonusBlock(1);
										}
									}
								}
							} else {
								spawnedCube = SpawnBlockAtCoodinate(new Coordinate(2, 2), true);
								isSuccess = true;
							}
						}

					} else {
						// Relaxes the placement rules step by step: first no line completion and
						// no game over, then game over allowed, then any empty cell.
						isSuccess = GetRandomAvailableCoordinate(out pos, true, true);
						if (!isSuccess) {
							isSuccess = GetRandomAvailableCoordinate(out pos, true, false);
						}
						if (!isSuccess) {
							isSuccess = GetRandomAvailableCoordinate(out pos, false, false);
						}
						if (isSuccess) {
							spawnedCube = SpawnBlockAtCoodinate(pos);
						}
					}
				} else if (loopIndex % 4 == 3) {
					if (_round >= 25) {
						isSuccess = GetRandomAmongPlayer(out pos, true, true);
						if (!isSuccess) {
							isSuccess = GetRandomAvailableCoordinate(out pos, true, true);
						}
					} else {
						isSuccess = GetRandomAvailableCoordinate(out pos, true, true);
					}
					if (!isSuccess) {
						isSuccess = GetRandomAvailableCoordinate(out pos, true, false);
					}
					if (!isSuccess) {
						isSuccess = GetRandomAvailableCoordinate(out pos, false, false);
					}
					if (isSuccess) {
						spawnedCube = SpawnBlockAtCoodinate(pos);
					}
				}
				#endregion

				#region [Spawn Block to be next seed if needed]
				// Last resort for this pass, with no placement rules beyond the cell being empty
				// and on the board.
				if (!isSuccess) {
					isSuccess = GetRandomAvailableCoordinate(out pos, false, false);
					spawnedCube = SpawnBlockAtCoodinate(pos);
				}
				#endregion

				#region [Hint for next turn]
				int index = Mathf.Clamp(5 - Mathf.FloorToInt(_round / (float)10), 2, 5);
				// After a block round, the next round spawns bombs. When seed = floor((round+1)/2)
				// is a multiple of 10, that bomb round fills the board: round 19 gives seed 10,
				// and round 20 has _round 10.
				nextHint = HintType.Bomb;
				int seed = Mathf.FloorToInt((round + 1) / (float)2);
				if (seed % 10 == 0) {
					nextHint = HintType.FullBomb;
				}
				#endregion

				#region [If can't spawn anything generate bomb]
				// A failed pass bumps loopIndex and loopCount. The retry then matches neither
				// odd-round branch and relies on the unrestricted fallback, and once two passes
				// have failed a random bomb is tried.
				if (!isSuccess) {
					loopIndex++;
					loopCount++;
				}
				if (loopCount == 2) {
					isSuccess = SpawnBombRandomly(out spawnedCube);
				}
				#endregion
			} while (!isSuccess && loopCount < 2);
		} else {
			#region[Spawn seed block in early rounds]
			// Negative rounds: even ones such as -18 or -16 place one block, preferring cells that
			// neither complete a line nor end the game. Odd negative rounds spawn nothing.
			pos = Coordinate.Zero;
			if (Mathf.Abs(loopIndex % 2) == 0) {
				isSuccess = GetRandomAvailableCoordinate(out pos, true, true);
				if (!isSuccess) {
					isSuccess = GetRandomAvailableCoordinate(out pos, false, true);
				}
				if (!isSuccess) {
					isSuccess = GetRandomAvailableCoordinate(out pos, false, false);
				}
				spawnedCube = SpawnBlockAtCoodinate(pos);

			}
			#endregion
		}

		#region [Set hint]
		// Round -1 shows the full-bomb hint because round 0 is even with _round 0, which fills the
		// board.
		if (loopIndex > -1) {
			SetHint(nextHint);
		} else if (loopIndex == -1) {
			SetHint(HintType.FullBomb);
		}
		#endregion

		return isSuccess;
	}

	/// <summary>
	/// Takes a block from the pool, places it on its cell instantly and registers it in both lists
	/// so that grid queries can find it.
	/// </summary>
	Block SpawnBlockAtCoodinate(Coordinate coordinate, bool isBonus = false) {
		Block spawnedBlock;
		spawnedBlock = CubeObjectPool.Pop<Block>();

		spawnedBlock.SetIsBonus(isBonus);

		spawnedBlock.transform.SetParent(environment);
		spawnedBlock.MoveToCoordinate(coordinate, true);
		spawnedBlock.PlaySpawnAnimation();
		blockList.Add(spawnedBlock);
		allCube.Add(spawnedBlock);

		return spawnedBlock;
	}

	/// <summary>
	/// Puts a bonus block on a random empty cell of the level's seed area. If none is empty, a
	/// random plain block there is replaced, while bonus blocks, bombs and the player are left
	/// alone. Returns false when there is neither an empty cell nor a plain block.
	/// </summary>
	bool SpawnBonusBlock(int level) {
		Coordinate[] crossSeedMap = GetBonusBlockSeedArea(level);

		List<Block> crossPos = new List<Block>();
		List<Coordinate> crossPosEmpty = new List<Coordinate>();
		for (int i = 0; i < crossSeedMap.Length; i++) {
			Coordinate map = crossSeedMap[i];

			Cube cube;
			bool mark = !GetIfCubeOnGrid<Cube>(map, out cube);
			if (mark) {
				crossPosEmpty.Add(map);
			} else {
				if (cube is Block) {
					Block block = (Block)cube;
					if (!block.isBonus) {
						crossPos.Add((Block)cube);
					}

				}
			}
		}

		if (crossPosEmpty.Count > 0) {
			Coordinate pos = crossPosEmpty[UnityEngine.Random.Range(0, crossPosEmpty.Count)];
			SpawnBlockAtCoodinate(pos, true);
			return true;
		} else if (crossPosEmpty.Count == 0 && crossPos.Count > 0) {
			Block blockOnPos = crossPos[UnityEngine.Random.Range(0, crossPos.Count)];
			SpawnBlockAtCoodinate(blockOnPos.coordinate, true);
			RemoveCubeFromAllCubeList(blockOnPos);
			// The old block is unregistered only after the new one takes its cell, then it goes
			// back to the pool.
			CubeObjectPool.Push(blockOnPos);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the same candidates as SpawnBonusBlock, but tests each with CheckIfWillGameOver while
	/// treating the new block as a static wall. Rejected candidates are dropped until one passes or
	/// both lists are empty.
	/// </summary>
	bool SpawnBonusBlock_PreventGameOver(int level) {
		Coordinate[] crossSeedMap = GetBonusBlockSeedArea(level);

		List<Block> crossPos = new List<Block>();
		List<Coordinate> crossPosEmpty = new List<Coordinate>();
		for (int i = 0; i < crossSeedMap.Length; i++) {
			Coordinate map = crossSeedMap[i];

			Cube cube;
			bool mark = !GetIfCubeOnGrid<Cube>(map, out cube);
			if (mark) {
				crossPosEmpty.Add(map);
			} else {
				if (cube is Block) {
					Block block = (Block)cube;
					if (!block.isBonus) {
						crossPos.Add((Block)cube);
					}
				}
			}
		}

		while (crossPosEmpty.Count > 0) {
			Coordinate pos = crossPosEmpty[UnityEngine.Random.Range(0, crossPosEmpty.Count)];
			bool isWillGameOver = CheckIfWillGameOver(pos, Cube.CollideMode.Static);
			if (!isWillGameOver) {
				SpawnBlockAtCoodinate(pos, true);
				return true;
			} else {
				crossPosEmpty.Remove(pos);
			}

		}

		while (crossPos.Count > 0) {
			Block blockOnPos = crossPos[UnityEngine.Random.Range(0, crossPos.Count)];
			bool isWillGameOver = CheckIfWillGameOver(blockOnPos.coordinate, Cube.CollideMode.Static);
			if (!isWillGameOver) {
				SpawnBlockAtCoodinate(blockOnPos.coordinate, true);
				RemoveCubeFromAllCubeList(blockOnPos);
				CubeObjectPool.Push(blockOnPos);
				return true;
			} else {
				crossPos.Remove(blockOnPos);
			}
		}

		return false;
	}

	/// <summary>
	/// Level 0 is the border of a 5x5 board without its corners, level 2 is the ring one cell
	/// inward (the levelOne array), and level 1 combines both. Any other level throws. Entries
	/// listed twice are twice as likely to be picked.
	/// </summary>
	Coordinate[] GetBonusBlockSeedArea(int level) {
		Coordinate[] levelZero = new Coordinate[12] {
			new Coordinate(0,1),
			new Coordinate(0,2),
			new Coordinate(0,3),
			new Coordinate(1,0),
			new Coordinate(2,0),
			new Coordinate(3,0),

			new Coordinate(4,1),
			new Coordinate(4,2),
			new Coordinate(4,3),
			new Coordinate(1,4),
			new Coordinate(2,4),
			new Coordinate(3,4)
	    };

		if (level == 0) {
			return levelZero;
		}

		Coordinate[] levelOne = new Coordinate[12] {
			new Coordinate(1,1),
			new Coordinate(1,2),
			new Coordinate(1,3),
			new Coordinate(1,1),
			new Coordinate(2,1),
			new Coordinate(3,1),

			new Coordinate(3,1),
			new Coordinate(3,2),
			new Coordinate(3,3),
			new Coordinate(1,3),
			new Coordinate(2,3),
			new Coordinate(3,3)
		};

		if (level == 2) {
			return levelOne;
		}

		List<Coordinate> levelTwo = new List<Coordinate>();

		levelTwo.AddRange(levelOne);

		levelTwo.AddRange(levelZero);

		if (level == 1) {
			return levelTwo.ToArray();
		}

		throw new Exception();
	}
	/// <summary>
	/// Places one bomb on any empty cell of the board. On failure the out value stays null.
	/// </summary>
	bool SpawnBombRandomly(out Cube bomb) {
		bomb = null;
		Coordinate pos;
		bool success;
		success = GetRandomAvailableCoordinate(out pos, false, false);
		if (success) {
			bomb = SpawnBombAtCoodinate(pos);
		}

		return success;
	}

	/// <summary>
	/// Keeps placing bombs on random empty cells until none remain, so every empty cell ends up
	/// holding a bomb.
	/// </summary>
	void SpawnFullBomb() {
		Cube spawnedCube;
		bool success = true;

		while (success) {
			success = SpawnBombRandomly(out spawnedCube);
		}

		pumpPar.Play();
		PerlinShaker.ShakePosition(mainCamera.transform, new Vector3(0.2f, 0, 0.2f), 0.5f, 10f, true, false, Ease.InOutCubic);
	}

	/// <summary>
	/// Bombs are registered only in allCube, not in blockList, so line checks looking for Block
	/// ignore them.
	/// </summary>
	Bomb SpawnBombAtCoodinate(Coordinate coordinate) {
		Bomb spawnedBomb;
		spawnedBomb = CubeObjectPool.Pop<Bomb>();

		spawnedBomb.transform.SetParent(environment);
		spawnedBomb.MoveToCoordinate(coordinate, true);
		spawnedBomb.PlaySpawnAnimation();
		allCube.Add(spawnedBomb);

		PlayCubeDestroyParticles(spawnedBomb.transform.position);

		return spawnedBomb;
	}

	CrossBomb SpawnCrossBombAtCoordinate(Coordinate coordinate) {
		CrossBomb spawnedCrossBomb;
		spawnedCrossBomb = CubeObjectPool.Pop<CrossBomb>();

		spawnedCrossBomb.transform.SetParent(environment);
		spawnedCrossBomb.MoveToCoordinate(coordinate, true);
		spawnedCrossBomb.PlaySpawnAnimation();
		allCube.Add(spawnedCrossBomb);

		return spawnedCrossBomb;
	}
	#endregion

	#region [Score]
	/// <summary>
	/// A single point animates the text directly, while larger amounts count up at 0.05 s per
	/// point, so 6 points take 0.3 s.
	/// </summary>
	void AddScore(int amount = 1) {

		if (amount == 0)
			return;

		score += amount;
		if (amount == 1) {
			scoreText.SetTextAnimation(score.ToString());
		} else {
			scoreText.SetNumberAnimation(score, amount * 0.05f);
		}

		//現在分數大於最高分數 && 目前不是新紀錄
		if ((score > GameDataManager.TopScore) && (!isHighScore)) {
			AudioManager.PlaySFX(highScoreVoice, AudioManager.AudioOutput.Voice);
			this.isHighScore = true;
			UpdateSceneVFX();
			highScorePar.Play();

			wallHint.FadeAllWall();
		}

		// Advances one level per call: going from 95 to 230 announces only level 1, and the 200
		// mark is announced on the next scoring call.
		if (score >= (lastScoreLevel + 1) * 100) {

			//Check length of scoreLevelSfx
			if (lastScoreLevel < scoreLevelSfx.Length) {
				AudioManager.PlaySFX(scoreLevelSfx[lastScoreLevel], AudioManager.AudioOutput.Voice, 1f);
			} else {
				AudioManager.PlaySFX(scoreLevelSfxSP, AudioManager.AudioOutput.Voice);
			}

			//Add level index = +1 when score is equal to multiple 100.
			lastScoreLevel++;

			lightChanger.NextLightChangerProp();
		}
	}
	#endregion

	#region [Block Spawner]
	/// <summary>
	/// Collects every cell that passes GetIfBlockSpawnAvailable with the given rules and returns
	/// one of them uniformly at random. On failure the out value is Coordinate.Zero, so callers
	/// must check the return value.
	/// </summary>
	bool GetRandomAvailableCoordinate(out Coordinate availableCoordinate, bool isPreventMatch, bool isPreventGameOver) {

		bool success = false;
		availableCoordinate = Coordinate.Zero;
		List<Coordinate> emptyList = new List<Coordinate>();

		for (int x = 0; x < gameSize; x++) {
			for (int y = 0; y < gameSize; y++) {
				if (GetIfBlockSpawnAvailable(new Coordinate(x, y), isPreventMatch, isPreventGameOver)) {
					emptyList.Add(new Coordinate(x, y));
				}
			}
		}

		success = emptyList.Count > 0;

		if (success) {
			availableCoordinate = emptyList[UnityEngine.Random.Range(0, emptyList.Count)];
			emptyList.Remove(availableCoordinate);
		}

		return success;
	}

	/// <summary>
	/// Applies the same rules to the four cells next to the player only; neighbours off the board
	/// fail the inside check and are dropped.
	/// </summary>
	bool GetRandomAmongPlayer(out Coordinate availableCoordinate, bool isPreventMatch, bool isPreventGameOver) {
		List<Coordinate> criticalCoodinates = new List<Coordinate>();
		criticalCoodinates.Add(player.coordinate + Coordinate.Up);
		criticalCoodinates.Add(player.coordinate + Coordinate.Down);
		criticalCoodinates.Add(player.coordinate + Coordinate.Right);
		criticalCoodinates.Add(player.coordinate + Coordinate.Left);
		availableCoordinate = Coordinate.Zero;

		// Removing an entry without advancing i leaves i pointing at the next candidate.
		int i = 0;
		do {
			if (!GetIfBlockSpawnAvailable(criticalCoodinates[i], isPreventMatch, isPreventGameOver)) {
				criticalCoodinates.Remove(criticalCoodinates[i]);
			} else {
				i++;
			}
		} while (i < criticalCoodinates.Count);

		bool success = criticalCoodinates.Count > 0;

		if (success) {
			availableCoordinate = criticalCoodinates[UnityEngine.Random.Range(0, criticalCoodinates.Count)];
		}

		return success;
	}

	/// <summary>
	/// A cell is available when it is empty and on the board, optionally not the last gap in its
	/// row or column, and optionally not a spawn that CheckIfWillGameOver flags.
	/// </summary>
	bool GetIfBlockSpawnAvailable(Coordinate coordinate, bool isPreventMatch, bool isPreventGameOver) {
		Cube cube;
		bool isPrvtMatch = false;
		bool success = GetIfCubeOnGrid<Cube>(coordinate, out cube);
		bool isPrvtGmOvr = false;

		//isPrvtMatch
		int block_x_count = 0;
		int block_y_count = 0;
		// Counts blocks in the cells sharing this x and those sharing this y; only the value after
		// the last iteration counts. With gameSize 5, four blocks already in either line means
		// this block would complete it.
		for (int i = 0; i < gameSize; i++) {
			Coordinate c_x = new Coordinate(coordinate.x, i);
			if (GetIfCubeOnGrid<Block>(c_x, out cube)) {
				block_x_count++;
			}
			Coordinate c_y = new Coordinate(i, coordinate.y);
			if (GetIfCubeOnGrid<Block>(c_y, out cube)) {
				block_y_count++;
			}
			isPrvtMatch = block_x_count == gameSize - 1 || block_y_count == gameSize - 1;
		}

		if (!isPreventMatch) {
			isPrvtMatch = false;
		}

		if (isPreventGameOver) {
			isPrvtGmOvr = CheckIfWillGameOver(coordinate, Cube.CollideMode.Pushable);

		}


		return !success && CheckIfInsideGameSize(coordinate) && !isPrvtMatch && !isPrvtGmOvr;
	}
	#endregion

	#region [Round]
	/// <summary>
	/// The hint rises one unit per round because |round+20| % 20 counts from 0 to 19. At round -19
	/// it sits at -19.15, and it drops back at rounds 0, 20 and 40, the full-bomb rounds.
	/// </summary>
	void AddRound() {
		round++;

		fullBombHint.DOLocalMoveY(-20.15f + Mathf.Abs((round + 20)) % 20, 0.5f).SetEase(Ease.OutBounce);
	}
	#endregion

	#region [Revive]
	/// <summary>
	/// Callback for the revive countdown; the value it stores decides both whether play continues
	/// and which ad AdsCounter shows.
	/// </summary>
	public void OnRevived(bool isRevived) {
		reviveTime = isRevived ? 1 : 2;
	}

	#endregion

	#region [Algorithm]
	/// <summary>
	/// Top-level loop: set up the menu and wait for OnGameStart. Then seed blocks and run rounds
	/// until the game ends or is given up. Finally record the result, handle ads, return to the
	/// menu and pool the cubes.
	/// </summary>
	IEnumerator GameState() {
		lightChanger.ResetHue();
		lightChanger.ResetLightChangerProp();

		uiManager.Resset();
		uiAnimator.SetInteger(UIParameter, 0);
		yield return uiManager.PanelIn(false);
		while (true) {
			// isHighScore still holds the last game's result here because Init below resets it. It
			// selects the celebration instead of the title sound.
			if (isHighScore) {
				AudioManager.PlaySFX(highScoreVoice, AudioManager.AudioOutput.Voice);
				AudioManager.PlaySFX(highScoreSfx,AudioManager.AudioOutput.Sfx);
				highScoreParticle.Play();
		
				PerlinShaker.ShakePosition(mainCamera.transform, Vector3.one * 1.5f, 0.5f, 50f);
			} else {
				AudioManager.PlaySFX(titleSfx, AudioManager.AudioOutput.Voice);
			}

			// Runs before Init, so the menu glow ends at Init's 0.75 target; the call after the
			// start sets 0.5 or 0.85.
			UpdateSceneVFX();
			Init();
			lightChanger.hue = 0.6f;
			lightChanger.ResetLightChangerProp();
			wallsParticles.Clear();

			isGameStart = false;
			isGiveUpGame = false;

			forceIgnoreInput = false;

			while (!isGameStart) {
				yield return null;
			}
			gameStartTime = System.DateTime.Now;

			AudioManager.PlaySFX(gameStartSfx, AudioManager.AudioOutput.Voice);
			uiAnimator.SetInteger(UIParameter, 2);

			gameMusicState = true;
			gameMusicSource.Stop();
			gameMusicSource.Play();

			UpdateSceneVFX();

			lightChanger.NextLightChangerProp();

			yield return uiManager.PanelOut();

			player.PlayRotateAnimation(Coordinate.Left);

			isGaming = true;

			yield return new WaitForSeconds(0.5f);
			yield return StartCoroutine(SpawnInitBlock());

            // A stored top score of 0 is taken to mean a first game, so the tutorial is shown.
            if(GameDataManager.TopScore == 0) {
				OnShowTutorial();
            }

			wallsParticles.Play();

			Cube spawnedCube;

			// Each round reads a swipe and slides, clears full lines, advances the round, spawns,
			// clears again and then tests for game over.
			while (isGaming && !isGiveUpGame) {
				isCrossBomb = false;
				yield return StartCoroutine(InputManager());

				if (!isGiveUpGame) {
					yield return StartCoroutine(CheckLine());
				}

				AddRound();

				if (isCrossBomb && !isGiveUpGame) {
					yield return new WaitForSeconds(0.5f);
				}

				// round % 1 is 0 for every integer, so a cube spawns in every round unless the
				// game was given up.
				if ((round % 1 == 0) && !isGiveUpGame) {
					yield return new WaitForSeconds(0.1f);
					SpawnLevelCube(out spawnedCube);

					// A spawned block that fills a line gets half a second to land before
					// CheckLine clears that line.
					if ((spawnedCube is Block) && (IsCoordinateIsMatch(spawnedCube.coordinate)))

						yield return new WaitForSeconds(0.5f);
				}

				if (!isGiveUpGame) {
					yield return StartCoroutine(CheckLine());
					isGaming = !CheckIsGameOver();
					if (!isGaming) {
						yield return new WaitForSeconds(0.5f);
						isBombAnyCrossBomb = false;
						yield return StartCoroutine(GameOverAnimation());

						if (reviveTime == 0) {
              
							// The revive offer needs a first game over, a cross-bomb bonus or at
							// least 100 points, and a network connection.
							if (isBombAnyCrossBomb || score >= 100) {
								if (Application.internetReachability != NetworkReachability.NotReachable) {
									SuspendAudio();
									// The countdown calls OnRevived. A result of 1 restores
									// isGaming, so the round loop continues after the revive
									// explosion clears room.
									yield return continueCheck.StartCountDown(OnRevived);
									ResumeAudio();
									if (reviveTime == 1) {
										isGaming = true;
										yield return StartCoroutine(ReviveAnimation());
									}
								}
							}
						}
					}
				}
			}

			wallsParticles.Stop();

			// Only a finished game records its score. Giving up zeroes LastScore and clears the
			// high-score flag, so the next menu plays the plain title sound.
			if (!isGiveUpGame) {
				OnGameOver();
			} else {
				LastScore = 0;
				isHighScore = false;
				OnCloseTutorial();
			}
			isGaming = false;
			gameMusicState = false;
			titleMusicSource.Play();

			dontShowRateUsThisTime = false;

			yield return StartCoroutine(AdsCounter());

			lightChanger.hue = 0.5f;
			uiAnimator.SetInteger(UIParameter, 0);
			// The player is hidden only after a real game over, where the animation flung it off
			// the board; after a give-up it stays for Init to reuse.
			if (!isGiveUpGame) {
				player.gameObject.SetActive(false);
			}
			lightChanger.ResetLightChangerProp();
			yield return uiManager.PanelIn(true);


			Clear();

			// AdsCounter sets dontShowRateUsThisTime when an interstitial played, so the player
			// never sees both in the same return to the menu.
			if (!dontShowRateUsThisTime) {
				OnRateUsCheck();
			}
		}
	}
    #region [Audio]

	/// <summary>
	/// Mutes the music mixer group during revive countdowns and ads, but only when audio is on in
	/// settings; ResumeAudio sets it back to -5 dB.
	/// </summary>
	void SuspendAudio() {
		if(SettingManager.audioSetting == SettingManager.Setting_On) {
			musicMixerGroup.audioMixer.SetFloat("Volume", -80f);
		}
	}

	void ResumeAudio() {
		if (SettingManager.audioSetting == SettingManager.Setting_On) {
			musicMixerGroup.audioMixer.SetFloat("Volume", -5f);
		}
	}
	#endregion

	/// <summary>
	/// Places up to nine starter blocks 0.075 s apart, each on a cell that neither completes a line
	/// nor traps the player. Stops early on a give-up or when no such cell remains.
	/// </summary>
	IEnumerator SpawnInitBlock() {
		int initBlockCount = 9;
		for (int i = 0; i < initBlockCount; i++) {
			if (isGiveUpGame) {
				break;
			}

			Coordinate pos;
			bool success = GetRandomAvailableCoordinate(out pos, true, true);
			if (success) {
				SpawnBlockAtCoodinate(pos);
			} else {
				break;
			}

			yield return spawnInitBlockDelay;
		}
	}

	/// <summary>
	/// Drops the player back to the board over 1.5 s, then fires a cross-bomb blast at its cell
	/// that clears and scores its row and column.
	/// </summary>
	IEnumerator ReviveAnimation() {
		reviveParticles.transform.localPosition = player.coordinate.ToVector3();
		reviveParticles.Play();

		player.transform.DOMoveY(0, 1.5f).SetEase(Ease.InCirc);
		player.PlayRotateAnimation(Coordinate.Down);
		AudioManager.PlaySFX(reviveSfx, AudioManager.AudioOutput.Sfx, 1f);
		yield return new WaitForSeconds(1.5f);
		PerlinShaker.ShakePosition(mainCamera.transform, Vector3.up * 2, 1f, 30f, true, false, Ease.OutCirc);
		AudioManager.PlaySFX(reviveHitGround, AudioManager.AudioOutput.Sfx, 1f);
		AudioManager.PlaySFX(reviveVoice, AudioManager.AudioOutput.Voice, 1f);
		OnJuiceDownPlayer();
		yield return StartCoroutine(CrossBombExplode(player.coordinate));
		OnJuiceUpPlayer();
	}

	void OnRateUs() {
		DateTime nowTime = System.DateTime.Now;

		ServiceManager.ShowSystemPopup("Enjoy Push & Pop?", "Support us by rating!", "OK", "Later", RateUsResult);
		lastRateUsTimes = nowTime;
	}

	/// <summary>
	/// Prompts only while the game is unrated and more than 5 minutes after the last prompt. A new
	/// high score qualifies right away. Otherwise, with a top score of 60 and a last score of 80,
	/// the prompt also needs more than 15 minutes.
	/// </summary>
	void OnRateUsCheck() {
		DateTime nowTime = System.DateTime.Now;

		if (!GameDataManager.IsRated) {
			if ((nowTime - lastRateUsTimes).TotalMinutes > rate_us_frequency_minutes) {
				if (isHighScore) {
					OnRateUs();

				} else if (GameDataManager.TopScore > 50) {

					if ((nowTime - lastRateUsTimes).TotalMinutes > rate_us_frequency_minutes * 3 && LastScore > 75) {
						OnRateUs();
					}
				}
			}
		}
	}

	/// <summary>
	/// Logs the answer. A yes marks the game as rated, which stops OnRateUsCheck from asking again,
	/// and opens the store page.
	/// </summary>
	void RateUsResult(DialogResult result) {
		bool thisResult = result == DialogResult.Yes;
		string resultMessage = thisResult ? "Yes" : "NO";
		AnalyticsManager.StartNewDataSet(rate_us_pop_up_result);
		AnalyticsManager.AddStringData(rate_us_pop_up_result, "Result", resultMessage);
		AnalyticsManager.Send(rate_us_pop_up_result);

		if (thisResult) {
			GameDataManager.RegistRated();

			Application.OpenURL(ServiceIDs.GetMarketUrl());
		}
	}

	/// <summary>
	/// Stores the score, submits it and logs the session and total play time.
	/// </summary>
	void OnGameOver() {
		LastScore = score;

		GameDataManager.SetTopScore(score);

		ServiceManager.SumbmitLeaderBoard("YOUR_LEADERBOARD_ID", LastScore);

		DateTime nowTime = System.DateTime.Now;
		TimeSpan dur = nowTime - gameStartTime;
		GameDataManager.AddPlayDuration(dur);
		AnalyticsManager.StartNewDataSet(GAME_OVER_Data_Set_Key);
		AnalyticsManager.AddIntData(GAME_OVER_Data_Set_Key, "Score", LastScore);
		AnalyticsManager.AddIntData(GAME_OVER_Data_Set_Key, "Duration", Mathf.RoundToInt((float)dur.TotalSeconds));
		AnalyticsManager.AddIntData(GAME_OVER_Data_Set_Key, "TotalGameDuration", Mathf.RoundToInt((float)GameDataManager.Play_Duration.TotalSeconds));
		AnalyticsManager.Send(GAME_OVER_Data_Set_Key);

	}

	/// <summary>
	/// VIP players and offline devices skip ads. A game with a revive ends with the rewarded ad.
	/// Otherwise each game over decrements adsCD, and at zero, unless the player set a high score,
	/// an interstitial plays; with a count of 3 that is about every third game.
	/// </summary>
	IEnumerator AdsCounter() {
		if (AdManager.isVIP || Application.internetReachability == NetworkReachability.NotReachable) {
			yield break;
		}
		if (reviveTime == 1) {
			ShowLoadingPanel();
			SuspendAudio();
			yield return AdManager.ShowRewardedAds("YOUR_REWARDED_AD_UNIT_ID", AdsEnd);
			ResumeAudio();
			CloseLoadingPanel();
		} else {
			adsCD--;
			if (adsCD <= 0 && !isHighScore) {
				this.dontShowRateUsThisTime = true;
				ShowLoadingPanel();
				SuspendAudio();
				yield return AdManager.ShowInterstitialAds("YOUR_INTERSTITIAL_AD_UNIT_ID", AdsEnd);
				ResumeAudio();
				CloseLoadingPanel();
			}
		}
	}

	/// <summary>
	/// Asks once across launches unless forced; returns the platform coroutine or null when nothing
	/// is asked.
	/// </summary>
	private UnityEngine.Coroutine RequestPermission(bool forceAsk = false) {
		if (!isPermissionRequired || forceAsk) {
			isPermissionRequired = true;
			return AdManager.RequestPermission();
		}
		return null;
	}

	/// <summary>
	/// Refills the interstitial countdown whenever an ad call reports back, whatever its load
	/// state.
	/// </summary>
	void AdsEnd(AdsLoadState loadState) {
		adsCD = adsCDMax;
	}

	/// <summary>
	/// Turns off UI raycasts, flashes the blocks in the player's row and column and bounces them,
	/// then flings the player upward and sets off any cross bombs that remain.
	/// </summary>
	IEnumerator GameOverAnimation() {
		rayacaster.enabled = false;
		Coordinate playerCoordinate = player.coordinate;

		List<Block> crossBlocks = new List<Block>();

		for (int x = 0; x < gameSize; x++) {
			Block block = ((Block)GetCubeOnGrid<Block>(new Coordinate(playerCoordinate.x, x)));

			if (block != null) {
				crossBlocks.Add(block);
				block.DOFlash(4, 0.6f);
			}

			block = ((Block)GetCubeOnGrid<Block>(new Coordinate(x, player.coordinate.y)));

			if (block != null) {
				block.DOFlash(4, 0.6f);
				crossBlocks.Add(block);
			}
		}

		AudioManager.PlaySFX(gameOverSfx, AudioManager.AudioOutput.Voice);

		yield return new WaitForSeconds(0.9f);

		float totalDuration = 0;


		for (int x = 0; x < crossBlocks.Count; x++) {
			Block block = crossBlocks[x];
			Coordinate currentOffset = block.coordinate - player.coordinate;
			// A larger GetLongistOffset gives a shorter delay: with gameSize 5, a value of 4 waits
			// 0.1 s and a value of 1 waits 0.4 s.
			float delay = (gameSize - currentOffset.GetLongistOffset()) * 0.1f;

			block.transform.DOScaleY(3f, 0.15f).SetEase(Ease.OutCubic).SetDelay(delay);
			block.transform.DOScaleY(0.95f, 0.15f).SetEase(Ease.OutCubic).SetDelay(delay + 0.15f);

			totalDuration = Mathf.Max(totalDuration, delay * 10);
		}

		yield return new WaitForSeconds(0.25f);

		// Plays about one pop sound per 0.1 s of the longest bounce delay, matching the bounce
		// timing.
		for (int x = 1; x < (totalDuration); x++) {
			AudioManager.PlaySFX(blockPopSfx, AudioManager.AudioOutput.Sfx, 1f);
			yield return new WaitForSeconds(0.1f);
		}

		wallHint.FadeAllWall();



		AudioManager.PlaySFX(playerFallSfx, AudioManager.AudioOutput.Sfx, 1f);
		PlayCubeDestroyParticles(player.transform.position);
		player.transform.DOMoveY(14, 0.3f).SetEase(playerFallCurve);

		PerlinShaker.ShakePosition(mainCamera.transform, Vector3.up * 2, 1f, 30f, true, false, Ease.OutCubic);

		yield return new WaitForSeconds(0.15f);

		yield return StartCoroutine(BombAllLeftCrossBombs());
	}

	/// <summary>
	/// Looks up the first remaining cross bomb again after each explosion, because an explosion can
	/// remove cross bombs or create new ones from bonus blocks. Stops when none is left.
	/// </summary>
	IEnumerator BombAllLeftCrossBombs() {
		CrossBomb crossBomb = GetCrossBomb();
		bool isHasBomb = (crossBomb != null);

		isBombAnyCrossBomb = isHasBomb;

		if (isHasBomb) {
			yield return new WaitForSeconds(1f);
			AudioManager.PlaySFX(bonusVoice, AudioManager.AudioOutput.Voice, 1f);
			yield return StartCoroutine(BonusTextAnimation());
		}

		while (crossBomb != null) {
			isHasBomb = true;
			yield return StartCoroutine(CrossBombExplode(crossBomb.coordinate));
			crossBomb = GetCrossBomb();
		}

		if (isBombAnyCrossBomb) {
			yield return new WaitForSeconds(1.5f);
		}

	}

	[SerializeField]
	private float bonusTextStartScale = 2;
	[SerializeField]
	private float bonusTextDuration = 0.5f;
	/// <summary>
	/// Zooms the bonus text from its start scale and fades it in over bonusTextDuration. It returns
	/// then, leaving a fade-out that begins after a further bonusTextDuration.
	/// </summary>
	IEnumerator BonusTextAnimation() {
		bonusText.gameObject.SetActive(true);
		bonusText.transform.localScale = Vector3.one * bonusTextStartScale;
		bonusText.transform.DOScale(1, bonusTextDuration).SetEase(Ease.OutQuad);
		bonusText.color = new Color(1, 1, 1, 0);
		bonusText.DOFade(1f, bonusTextDuration).SetEase(Ease.OutCubic);
		PerlinShaker.ShakePosition(mainCamera.transform, Vector3.one * inputCap, bonusTextDuration, 10, false, false, Ease.OutCirc);
		yield return new WaitForSeconds(bonusTextDuration);
		// Forces full opacity before the fade-out tween, so the fade always starts from solid
		// white.
		bonusText.color = Color.white;
		bonusText.DOFade(0, bonusTextDuration).SetEase(Ease.OutCubic).SetDelay(bonusTextDuration);
	}

	/// <summary>
	/// Takes the player out first so it is kept rather than pooled, then unregisters and pools
	/// every other cube.
	/// </summary>
	void Clear() {
		allCube.Remove(player);
		while (allCube.Count > 0) {
			Cube currentCube = allCube[0];
			RemoveCubeFromAllCubeList(currentCube);
			CubeObjectPool.Push(currentCube);
		}
	}

	/// <summary>
	/// Predicts whether a cube at coordinate would leave the player no move. For each direction it
	/// walks from the player's cell, and an empty cell other than coordinate, or a cube with
	/// collide mode None, means a move exists. Static cubes and the board edge end a direction. In
	/// Static mode the predicted cube also ends the walk, while Pushable mode walks past it. Mode
	/// None returns false at once.
	/// </summary>
	bool CheckIfWillGameOver(Coordinate coordinate, Cube.CollideMode mode) {
		if (mode == Cube.CollideMode.None) {
			return false;
		}

		bool criticalPos = true;

		Coordinate[] dirs = new Coordinate[] {
			Coordinate.Up,
			Coordinate.Left,
			Coordinate.Down,
			Coordinate.Right
		};

		#region [Check four directions]
		for (int i = 0; i < dirs.Length; i++) {
			// Once any direction has a free cell the answer is false, so the remaining directions
			// are skipped.
			if (!criticalPos) {
				break;
			}

			Coordinate dir = dirs[i];
			Coordinate currentPos = player.coordinate;
			bool blocked = false;

			#region[Simulate the player move in each direction]
			while (!blocked) {
				if (GetIfCubeOnGrid<Cube>(currentPos, out Cube stepCube)) {
					if (stepCube.collideMode == Cube.CollideMode.None) {
						criticalPos = false;
						blocked = true;
					} else if (stepCube.collideMode == Cube.CollideMode.Static) {
						blocked = true;
					}
				} else if (currentPos != coordinate) {
					criticalPos = false;
				} else if (mode == Cube.CollideMode.Static) {
					blocked = true;
				}

				currentPos = currentPos + dir;
				if (!CheckIfInsideGameSize(currentPos)) {
					blocked = true;
				}
			}
			#endregion
		}

		#endregion
		return criticalPos;
	}

	/// <summary>
	/// Runs the same four-direction walk on the current board: true only if no direction has an
	/// empty cell or a cube with collide mode None before a Static cube or the edge.
	/// </summary>
	bool CheckIsGameOver() {
		bool criticalPos = true;

		Coordinate[] dirs = new Coordinate[] {
			Coordinate.Up,
			Coordinate.Left,
			Coordinate.Down,
			Coordinate.Right
		};

		for (int i = 0; i < dirs.Length; i++) {
			if (!criticalPos) {
				break;
			}

			Coordinate dir = dirs[i];
			Coordinate currentPos = player.coordinate;
			bool blocked = false;

			while (!blocked) {
				if (GetIfCubeOnGrid<Cube>(currentPos, out Cube stepCube)) {
					if (stepCube.collideMode == Cube.CollideMode.None) {
						criticalPos = false;
						blocked = true;
					} else if (stepCube.collideMode == Cube.CollideMode.Static) {
						blocked = true;
					}
				} else {
					criticalPos = false;
				}

				currentPos = currentPos + dir;
				if (!CheckIfInsideGameSize(currentPos)) {
					blocked = true;
				}
			}
		}

		return criticalPos;

	}
	#endregion

	#region [Player]


	/// <summary>
	/// Repeats swipe and slide attempts until a cube moves or the game is given up.
	/// </summary>
	IEnumerator InputManager() {
		isMovementComplete = false;
		input_dir = Coordinate.Zero;

		while (!isMovementComplete && !isGiveUpGame) {
			yield return StartCoroutine(MouseInput());


			// A swipe finished while paused is discarded, and the player's squash is released.
			if (isPause) {
				OnJuiceUpPlayer();
				yield return null;
			} else {
				float performWait = 0f;

				player.PlayRotateAnimation(input_dir);
				yield return StartCoroutine(OnSlideForwardPlayer(input_dir));

				AudioManager.PlaySFX(slideSFX, AudioManager.AudioOutput.Sfx);

				// When nothing moved, the camera shakes along the swipe and that wall fades before
				// the next swipe is read.
				if (!isMovementComplete) {
					PerlinShaker.ShakePosition(mainCamera.transform, input_dir.ToVector3() * inputCap, 0.5f, 50f);
					wallHint.FadeWall(input_dir);
				} else {
					StartCoroutine(DelayFadeWall(input_dir, performWait));
				}
				if (forceIgnoreInput) {
					isMovementComplete = true;
				}
			}
		}
	}

	IEnumerator DelayFadeWall(Coordinate dir, float delay) {
		yield return new WaitForSeconds(delay);
		wallHint.FadeWall(dir);
	}

	IEnumerator KeyBoardInput() {
		bool isPressDown = false;

		while (!isPressDown && !isGiveUpGame) {
			isPressDown = Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow);
			yield return null;
		}

		OnJuiceDownPlayer();

		input_dir = Coordinate.Zero;
		bool isPressUp = false;
		while (!isPressUp && !isGiveUpGame) {
			if (Input.GetKeyUp(KeyCode.DownArrow)) {
				input_dir = Coordinate.Down;
			}

			if (Input.GetKeyUp(KeyCode.UpArrow)) {
				input_dir = Coordinate.Up;
			}

			if (Input.GetKeyUp(KeyCode.LeftArrow)) {
				input_dir = Coordinate.Left;
			}

			if (Input.GetKeyUp(KeyCode.RightArrow)) {
				input_dir = Coordinate.Right;
			}

			isPressUp = input_dir != Coordinate.Zero;
			yield return null;
		}

		if (isGiveUpGame) {
			input_dir = Coordinate.Zero;
		}
	}

	/// <summary>
	/// Waits for a press and completes once the drag passes the threshold, even before release; a
	/// release below it restarts the wait. Quadrants map to directions: up-right is Right,
	/// down-right is Down, up-left is Up and down-left is Left.
	/// </summary>
	IEnumerator MouseInput() {
		bool isInputComplete = false;
		while (!isInputComplete) {
			Vector2 mouseDownPos = Vector2.zero;
			while (!Input.GetMouseButtonDown(0) && !isGiveUpGame) {
				yield return null;
			}

			mouseDownPos = Input.mousePosition;
			OnJuiceDownPlayer();

			Vector2 deltaVect = Vector2.zero;
			while (!isInputComplete && !isGiveUpGame && !Input.GetMouseButtonUp(0)) {
				Vector2 mouseUpPos = Input.mousePosition;
				deltaVect = mouseUpPos - mouseDownPos;
				isInputComplete = deltaVect.magnitude > Screen.width * inputCap;

				if (isInputComplete) {
					break;
				}
				yield return null;
			}

			isInputComplete = deltaVect.magnitude > Screen.width * inputCap;

			if (isGiveUpGame) {
				input_dir = Coordinate.Zero;
				yield break;
			}

			if (isInputComplete)

			{
				if (deltaVect.x > 0) {
					//		0  pi/2
					if (deltaVect.y > 0) {
						input_dir = Coordinate.Right;
					}//	-pi/2  0
					else if (deltaVect.y < 0) {
						input_dir = Coordinate.Down;
					}
				} else if (deltaVect.x < 0) {
					//		pi/2  pi
					if (deltaVect.y > 0) {
						input_dir = Coordinate.Up;
					}//	- pi  -pi/2
					else if (deltaVect.y < 0) {
						input_dir = Coordinate.Left;
					}
				} else {
					input_dir = Coordinate.Zero;
				}
			} else {
				OnJuiceUpPlayer();
			}
		}
	}

	/// <summary>
	/// Squashes the player while a swipe is held; OnJuiceUpPlayer restores its scale afterwards.
	/// </summary>
	public void OnJuiceDownPlayer() {
		Vector3 juiceScale = new Vector3(1.05f, 0.75f, 1.05f);
		float playerJuiceTime = 0.5f;
		Ease juiceCurve = Ease.OutElastic;
		
		player.transform.DOScale(juiceScale, playerJuiceTime).SetEase(juiceCurve);
	}

	public void OnJuiceUpPlayer() {
		float playerJuiceTime = 0.5f;
		Ease juiceCurve = Ease.OutElastic;
		
		player.transform.DOScale(Vector3.one * 0.95f, playerJuiceTime).SetEase(juiceCurve);
	}
	
	public bool OnMoveForwardPlayer(Coordinate dir) {
		float playerJuiceTime = 0.5f;
		Ease juiceCurve = Ease.OutElastic;
		player.transform.DOScale(Vector3.one, playerJuiceTime).SetEase(juiceCurve);

		bool isSucess = true;
		Coordinate targetCoordinate = player.coordinate + dir;
		Coordinate extraCoordinate = player.coordinate + dir * 2;

		bool isTargetCoordinateWalkable = GetIfGridWalkable(targetCoordinate);
		bool isExtraCoordinateWalkable = GetIfGridWalkable(extraCoordinate);

		if (isTargetCoordinateWalkable) {
			player.MoveToCoordinate(targetCoordinate);
		} else if (isExtraCoordinateWalkable) {
			Cube slideCube = GetCubeOnGrid<Cube>(targetCoordinate);
			slideCube.MoveToCoordinate(extraCoordinate);
			player.MoveToCoordinate(targetCoordinate);
		} else {
			isSucess = false;
		}

		return isSucess;
	}

	/// <summary>
	/// Slides the player's row or column toward dir. Cubes between the player and the nearest
	/// static cube pack against that cube, or against the wall, while bombs and cross bombs in the
	/// run pop. Each scored bomb adds one point, and the coroutine ends after the player's own move
	/// time.
	/// </summary>
	public IEnumerator OnSlideForwardPlayer(Coordinate dir) {
		OnJuiceUpPlayer();

		// For a unit direction one factor is zero. A zero direction keeps the player's
		// coordinates, so unless the player sits on row or column 0 the slide is abandoned.
		int target_x = dir.x == 0 ? player.coordinate.x : 0;
		int target_y = dir.y == 0 ? player.coordinate.y : 0;

		if (target_x * target_y != 0) {
			isMovementComplete = false;
			yield break;
		}

		Coordinate shift = new Coordinate(target_x, target_y);

		// End is the wall cell in dir: with the player at (2,3) and dir (1,0), (0,3)+(5,0) clamps
		// to (4,3).
		Coordinate end = shift + dir * gameSize;

		end = new Coordinate(Mathf.Clamp(end.x, 0, gameSize - 1), Mathf.Clamp(end.y, 0, gameSize - 1));

		Coordinate true_end = end;

		List<Cube> pushableCubes = new List<Cube>();

		// Scans from the wall back to the player's cell, inclusive. A Static cube resets the run,
		// and true_end becomes the cell just before it.
		for (int i = 0; i < gameSize; i++) {
			if (GetIfCubeOnGrid<Cube>(end - dir * i, out Cube cube)) {
				if (cube.collideMode == Cube.CollideMode.Static) {
					pushableCubes.Clear();
					true_end = cube.coordinate - dir;
				} else {
					pushableCubes.Add(cube);
				}
			}

			if (end - dir * i == player.coordinate) {
				break;
			}

		}

		int gapCount = 0;

		// Counts breaks in the run: a jump of more than one cell, or a cube with collide mode
		// None, begins a new group for the staggered timing below.
		for (int i = 1; i < pushableCubes.Count; i++) {
			if (((pushableCubes[i].coordinate - pushableCubes[i - 1].coordinate).GetLongistOffset() != 1)
				|| (pushableCubes[i].collideMode == Cube.CollideMode.None)
				|| (pushableCubes[i - 1].collideMode == Cube.CollideMode.None)) {
				gapCount++;
			}
		}

		List<float> bombDelayList = new List<float>();
		List<Vector3> bombPosList = new List<Vector3>();

		List<float> crossBombDelayList = new List<float>();
		List<Coordinate> crossBombPosList = new List<Coordinate>();

		int gapProgress = 0;
		int bombCount = 0;

		float performWait = 0f;

		float playerMoveOffset = (true_end - player.coordinate).GetLongistOffset();

		int pitchLevel = 0;
		int pitchLevelMax = 0;
		// Each bomb receives pitchLevelMax - pitchLevel, so the bomb farthest from the player gets
		// the highest value.
		for (int i = 0; i < pushableCubes.Count; i++) {
			Cube cube = pushableCubes[i];
            if((cube is Bomb)) {
				pitchLevelMax++;
			}
		}

		for (int i = 0; i < pushableCubes.Count; i++) {
			Cube cube = pushableCubes[i];
			Coordinate lastPos = cube.coordinate;
			if (i > 0) {
				if (((pushableCubes[i].coordinate - pushableCubes[i - 1].coordinate).GetLongistOffset() != 1)
					|| (pushableCubes[i].collideMode == Cube.CollideMode.None)
					|| (pushableCubes[i - 1].collideMode == Cube.CollideMode.None)) {
					gapProgress++;
				}
			}
			Bomb bomb = cube as Bomb;
			CrossBomb crossBomb = cube as CrossBomb;
			if (cube is Bomb) {
				bombCount++;
			} else if (cube is CrossBomb) {
				bombCount++;
			}

			// Cubes pack against true_end, and each bomb ahead frees a slot. With the player at x
			// 0, a block at 2, a bomb at 3 and an empty wall cell at 4, the block lands on 4, the
			// player on 3 and the bomb pops.
			Coordinate nextPos = true_end - dir * (i - bombCount);
			if (lastPos != nextPos) {
				float cubeMoveOffset = (nextPos - lastPos).GetLongistOffset();

				// Time per cell is slideMoveDuration/5, so 0.1 s with the default 0.5.
				float cubeMoveDuration = cubeMoveOffset * slideMoveDuration / 5f;

				// With no gaps every cube uses Evaluate(0). Otherwise the far group gets
				// Evaluate(1) and the group nearest the player Evaluate(0).
				float cubePreDelay = (gapCount == 0) ? 1f : ((float)gapProgress / gapCount);
				float cubeEaseDelay = cubeMoveCurve.Evaluate(1f - cubePreDelay) * slideMoveDuration/5f;
				// A bomb pops when the player's move time minus its own travel time has passed.
				float bombDelay = slideMoveDuration * playerMoveOffset / 5f - cubeMoveDuration;

				if (cube is Player) {
					performWait = cubeMoveDuration + cubeEaseDelay;
				}

				if (bomb != null) {

					bomb.PlayPopOutAnimation(slideMoveDuration / 5f, bombDelay, (pitchLevelMax - pitchLevel));
					pitchLevel++;

					bombDelayList.Add(bombDelay);
					bombPosList.Add(bomb.transform.position);

					RemoveCubeFromAllCubeList(cube);
				} else if (crossBomb != null) {
					crossBomb.PlayPopOutAnimation(slideMoveDuration / 5f, bombDelay);
					crossBombDelayList.Add(bombDelay + crossBombPrepareWait);

					RemoveCubeFromAllCubeList(cube);

					crossBombPosList.Add(cube.coordinate);

				} else {
					cube.MoveToCoordinate(nextPos, cubeMoveCurve, cubeMoveDuration, cubeEaseDelay);
				}

				// Any cube changing cell ends the turn's input loop.
				isMovementComplete = true;

			}
		}

		if (bombDelayList.Count > 0) {
			int addScore = 0;
			for (int i = 0; i < bombDelayList.Count; i++) {
				int amount = 1;
				addScore += amount;
				StartCoroutine(BombDisapear(bombDelayList[i], "+" + amount.ToString(), bombFloatingTextColor, bombPosList[i], bombFontSize));
			}

			AddScore(addScore);

		}

		// Cross bombs go off one after another, each waiting its own delay after the previous one
		// finishes.
		if (crossBombDelayList.Count > 0) {
			for (int i = 0; i < crossBombDelayList.Count; i++) {
				yield return StartCoroutine( CrossBombDisapear( crossBombDelayList[i], crossBombPosList[i]));
			}
			
		}

		// Waits until the player has landed, so line checks see the final board.
		yield return new WaitForSeconds(performWait);
	}

	/// <summary>
	/// Waits for the pop, then shakes the camera with the bD_ settings, shows the floating text and
	/// plays destroy particles at the position.
	/// </summary>
	IEnumerator BombDisapear(float delay, string text, Color color, Vector3 position, float size = 8f, Transform parent = null, bool autoPlay = true) {
		yield return new WaitForSeconds(delay);

		PerlinShaker.ShakePosition(mainCamera.transform, bD_magnetude, bD_duration, bD_motion, bD_isSexy, ease: bD_ease);
		FloatingTextMeshManager.SpawnFloatingTextMesh(text, color, position, size, parent, autoPlay);
		PlayCubeDestroyParticles(position);
	}

	/// <summary>
	/// Waits the stored delay minus the prepare wait, moves the prepare effect to the cell and
	/// plays it, waits the prepare time, then explodes.
	/// </summary>
	IEnumerator CrossBombDisapear(float delay, Coordinate coordinate, Transform parent = null, bool autoPlay = true) {
		yield return new WaitForSeconds(delay - crossBombPrepareWait);

		crossBombPrepareVFX.transform.localPosition = coordinate.ToVector3();
		PerlinShaker.ShakePosition(mainCamera.transform, bD_magnetude, bD_duration, bD_motion, bD_isSexy, ease: bD_ease);
		crossBombPrepareVFX.Play();

		yield return new WaitForSeconds(GameController.crossBombPrepareWait);

		yield return StartCoroutine( CrossBombExplode(coordinate));


	}


	/// <summary>
	/// Clears the whole row and column through coordinate, one point per removed cube, after an
	/// optional delay.
	/// </summary>
	IEnumerator CrossBombExplode(Coordinate coordinate, float delay = 0f) {
		if (delay != 0)
			yield return new WaitForSeconds(delay);



		DistortionManager.Play(Coordinate2TableVector3(coordinate));
		PerlinShaker.ShakePosition(mainCamera.transform, bD_magnetude * 3f, bD_duration * 2f, bD_motion, bD_isSexy, ease: bD_ease);
		AudioManager.PlaySFX(crossBombExplodeSFX, AudioManager.AudioOutput.Sfx, 1f);
		CrossBombWavePool.CrossBombExpode(Coordinate2TableVector3(coordinate), table);

		float maxDelay = 0;

		Queue<CrossBomb> crossBombs = new Queue<CrossBomb>();

		int totalAddScore = 0;

		for (int i = 0; i < gameSize; i++) {
			CrossBomb crossBomb = null;
			Coordinate x_pos = new Coordinate(coordinate.x, i);
			// Cells go off 0.1 s per step from the centre, so a blast at (2,2) reaches (2,0) and
			// (0,2) after 0.2 s.
			float x_delay = Mathf.Abs(coordinate.y - i) * 0.1f;
			if (CrossBombExplode_Grid(x_pos, x_delay, out crossBomb)) {
				totalAddScore += 1;
				if (crossBomb != null) {
					crossBombs.Enqueue(crossBomb);
				}
			}

			Coordinate y_pos = new Coordinate(i, coordinate.y);
			float y_delay = Mathf.Abs(coordinate.x - i) * 0.1f;
			if (CrossBombExplode_Grid(y_pos, y_delay, out crossBomb)) {
				totalAddScore += 1;
				if (crossBomb != null) {
					crossBombs.Enqueue(crossBomb);
				}
			}

			// Cross bombs caught in the blast start their own explosion after the largest delay
			// seen so far, running as separate coroutines. isCrossBomb makes GameState wait before
			// it spawns.
			while (crossBombs.Count > 0) { 
				CrossBomb nextCrossBomb = crossBombs.Dequeue();
				if (nextCrossBomb != null) {
					nextCrossBomb.PlayPopOutAnimation(slideMoveDuration / 5f, 0f);
					isCrossBomb = true;
					maxDelay = Mathf.Max(maxDelay, x_delay, y_delay);
					StartCoroutine(CrossBombExplode(nextCrossBomb.coordinate, maxDelay));
				}
			}
		}

		AddScore(totalAddScore);
	}

	/// <summary>
	/// An empty cell or the player's cell only plays particles and scores nothing. Any other cube
	/// is unregistered and popped, a bonus block leaves a new cross bomb on its cell, and a cross
	/// bomb is handed back for chaining.
	/// </summary>
	bool CrossBombExplode_Grid(Coordinate coordinate, float delay, out CrossBomb crossBomb) {
		crossBomb = null;
		Cube playerCube = GetCubeOnGrid<Cube>(coordinate);

		bool isCubeNotNull = playerCube != null;
		bool isCubeNotPlayer = !(playerCube is Player);
		bool isCubeContinuable = isCubeNotNull && isCubeNotPlayer;

		if (!isCubeContinuable) {
			StartCoroutine(DelayPlayParticle(coordinate.ToVector3() + tableOffset, delay));
			return false;
		}

		RemoveCubeFromAllCubeList(playerCube);

		if (playerCube is Bomb) {
			Bomb playerBomb = (Bomb)playerCube;
			playerBomb.PlayPopOutAnimation(slideMoveDuration / 5f, delay, Mathf.FloorToInt(delay * 10f));
		}

		if (playerCube is CrossBomb) {
			crossBomb = (CrossBomb)playerCube;

		}

		if (playerCube is Block) {
			Block playerBlock = (Block)playerCube;
			playerBlock.PlayPopOutAnimation(slideMoveDuration / 5f, delay);
			if (playerBlock.isBonus) {
				SpawnCrossBombAtCoordinate(playerBlock.coordinate);
			}
		}

		StartCoroutine(BombDisapear(delay, "+ " + 1.ToString(), bombFloatingTextColor, coordinate.ToVector3() + tableOffset, 8f));

		return true;
	}

	IEnumerator DelayPlayParticle(Vector3 position, float delay) {
		yield return new WaitForSeconds(delay);

		PlayCubeDestroyParticles(position);
	}

	/// <summary>
	/// Finds every row and column completely filled with blocks and replaces each of their blocks
	/// with a bomb, or with a cross bomb for bonus blocks.
	/// </summary>
	IEnumerator CheckLine() {
        #region [generate candidate pos]
        List<Coordinate> clearList = new List<Coordinate>();
        for (int x = 0; x < gameSize; x++) {
            for (int y = 0; y < gameSize; y++) {
                clearList.Add(new Coordinate(x, y));
            }
        }
        #endregion

        #region [cut off any invalid line]
        // Any cell without a block marks both its x and its y as incomplete; a player or bomb in a
        // line counts as a gap.
        List<int> badX = new List<int>();
        List<int> badY = new List<int>();

        for (int i = 0; i < gameSize; i++) {
            for (int j = 0; j < gameSize; j++) {
                Coordinate map = new Coordinate(i, j);
                bool b = GetIfCubeOnGrid<Block>(map, out Cube cube);
                if (!b) {
                    if (!badX.Contains(i)) {
                        badX.Add(i);
                    }

                    if (!badY.Contains(j)) {
                        badY.Add(j);
                    }
                }
            }
        }

		// Keeps cells whose column or row is complete. If column x 1 is all blocks, 1 is missing
		// from badX, so all its cells stay.
		clearList = clearList.Where(c => ((!badX.Contains(c.x) || !badY.Contains(c.y)) && !GetIfGridWalkable(c))).ToList();
		#endregion

		bool isMatch = clearList.Count > 0;

		if (isMatch) {

			List<Block> needToClean = new List<Block>();

			for (int i = 0; i < clearList.Count; i++) {
				if (GetIfCubeOnGrid<Block>(clearList[i], out Cube block)) {
					block.transform.DOScale(new Vector3(1, 1, 1), tweenOutDuration * 0.33f).SetEase(tweenOutCurve);
					needToClean.Add((Block)block);
					// Unregistered right away, so the bomb spawned on the same cell below is the
					// only cube the grid sees there.
					RemoveCubeFromAllCubeList(block);
				}
			}

			yield return new WaitForSeconds(tweenOutDuration * 0.33f);

			for (int i = 0; i < needToClean.Count; i++) {
				Block block = needToClean[i];
				block.DOFlash(2, tweenOutDuration * 0.33f);
			}

			yield return new WaitForSeconds(tweenOutDuration * 0.33f);

			for (int i = 0; i < needToClean.Count; i++) {
				{
					Block block = needToClean[i];
					block.transform.DOScale(new Vector3(1, 0, 1), tweenOutDuration / 2f).SetEase(tweenOutCurve);
				    block.transform.DOMoveY(-.51f, tweenOutDuration / 2f).SetEase(tweenOutCurve);
				    if (block.isBonus) {
					    SpawnCrossBombAtCoordinate(block.coordinate);
				    } else {
					    SpawnBombAtCoodinate(block.coordinate);
				    }
				    PlayCubeDestroyParticles(block.transform.position);
				    PerlinShaker.ShakePosition(mainCamera.transform, lD_magnetude, lD_duration, lD_motion, lD_isSexy, ease: lD_ease);
                }
                
			}

			AudioManager.PlaySFX(linePopSFX, AudioManager.AudioOutput.Sfx);
			// Pooling waits for the sink tween, so blocks are not reused mid-animation.
			StartCoroutine(CleanBlocks(needToClean.ToArray()));
		}

		clearList.Clear();

	}


	IEnumerator CleanBlocks(Block[] needToClean) {
		yield return new WaitForSeconds(tweenOutDuration);

		for (int i = 0; i < needToClean.Length; i++) {
			Block clearBlock = needToClean[i];
			CubeObjectPool.Push(clearBlock);
		}

	}

	/// <summary>
	/// True when the row or column through coordinate holds gameSize blocks, that is, when it is
	/// complete.
	/// </summary>
	bool IsCoordinateIsMatch(Coordinate coordinate) {
		int block_x_count = 0;
		int block_y_count = 0;
		for (int i = 0; i < gameSize; i++) {
			Coordinate c_x = new Coordinate(coordinate.x, i);
			Coordinate c_y = new Coordinate(i, coordinate.y);

			if (GetCubeOnGrid<Block>(c_x)) {
				block_x_count++;
			}
			if (GetCubeOnGrid<Block>(c_y)) {
				block_y_count++;
			}
		}
		return block_x_count == gameSize || block_y_count == gameSize;
	}
	#endregion
	#region [Grid function]
	/// <summary>
	/// True for a cell on the board that holds no Block or Player; bombs and cross bombs do not
	/// block walking here.
	/// </summary>
	bool GetIfGridWalkable(Coordinate coordinate) {
		return CheckIfInsideGameSize(coordinate) && !GetIfCubeOnGrid<Block>(coordinate) && !GetIfCubeOnGrid<Player>(coordinate);
	}

	/// <summary>
	/// A false result leaves cube holding the last entry inspected rather than null, so callers
	/// read it only after a true result.
	/// </summary>
	bool GetIfCubeOnGrid<T>(Coordinate coordinate, out Cube cube) {
		cube = null;
		for (int a = 0; a < allCube.Count; a++) {
			cube = allCube[a];
			if (cube is T) {
				if (cube.coordinate == coordinate) {
					return true;
				}
			}
		}

		return false;
	}

	bool GetIfCubeOnGrid<T>(Coordinate coordinate) {
		for (int a = 0; a < allCube.Count; a++) {
			Cube cube = allCube[a];
			if (cube is T) {
				if (cube.coordinate == coordinate) {
					return true;
				}
			}
		}

		return false;
	}

	Cube GetCubeOnGrid<T>(Coordinate coordinate) {
		for (int a = 0; a < allCube.Count; a++) {
			Cube cube = allCube[a];
			if (cube is T) {
				if (cube.coordinate == coordinate) {
					return cube;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Rejects any coordinate below 0 or at gameSize or beyond on either axis.
	/// </summary>
	bool CheckIfInsideGameSize(Coordinate coordinate) {
		return Mathf.Max(coordinate.x, coordinate.y) < gameSize && Mathf.Min(coordinate.x, coordinate.y) >= 0;
	}

	Cube[] GetAllCubesByType<T>() {
		List<Cube> results = new List<Cube>();

		for (int i = 0; i < allCube.Count; i++) {
			Cube cube = allCube[i];
			if (cube is T) {
				results.Add(cube);
			}
		}

		return results.ToArray();
	}

	/// <summary>
	/// Returns the first cross bomb in allCube order, or null.
	/// </summary>
	CrossBomb GetCrossBomb() {
		Cube[] crossBombs = GetAllCubesByType<CrossBomb>();

		if (crossBombs.Length > 0) {
			return (CrossBomb)GetAllCubesByType<CrossBomb>()[0];
		} else {
			return null;
		}

	}
	#endregion

	#region [Escape function]


	#region [BackGround & Particle Visual]
	/// <summary>
	/// Each frame: audio easing, Escape handling and bloom. In game, Escape toggles pause.
	/// Otherwise it opens the quit dialog, or returns to the menu when an option panel has paused.
	/// </summary>
	public void Update() {
		AdjustAudio();

		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (isGaming) {
				OnCloseTutorial();
				if (isPause) {
					OnResume();
				} else {
					OnPuase();
				}
			} else {
				if (!isPause) {
					ServiceManager.ShowSystemPopup("Leave Game?", "Are you sure you want to close the app?", "Yes", "No", OnLeaveApp);
				} else {
					OnBackToMenu();
				}
			}
		}
		// Eases by 1-0.95^(frames at 60 fps), which is 5% per frame at 60 fps. exp(g)-1 turns a
		// target of 0.5 into about 0.65 bloom, and 0.85 into about 1.34.
		lastGlowIntesity = Mathf.Lerp(lastGlowIntesity, targetGlowIntensity, 1 - Mathf.Pow(0.95f, Time.deltaTime * 60));
		float intensity = Mathf.Exp(lastGlowIntesity) - 1;
		FxProNS.BloomHelper.Mat.SetFloat("_BloomIntensity", intensity);
	}

	private void OnLeaveApp(DialogResult result) {
		if (result == DialogResult.Yes) {
			Application.Quit();
		}
	}


	/// <summary>
	/// Picks the glow target and the scene particle emission rate: emitRate.y while on a high
	/// score, emitRate.x otherwise.
	/// </summary>
	void UpdateSceneVFX() {
		targetGlowIntensity = isHighScore ? 0.85f : 0.5f;
		var emit = scenePar.emission;
		emit.rateOverTime = isHighScore ? emitRate.y : emitRate.x;
	}

	/// <summary>
	/// Reuses a pooled system or clones the template one; both are reactivated before use.
	/// </summary>
	private ParticleSystem CubeParticlePoolPop() {
		ParticleSystem poolPar = null;
		if (cubeParticlePool.Count > 0) {
			poolPar = cubeParticlePool.Dequeue();
		} else {
			poolPar = Instantiate(cubeParticle);
		}
		poolPar.gameObject.SetActive(true);
		return poolPar;
	}

	private void CubeParticlePoolPush(ParticleSystem par) {
		cubeParticlePool.Enqueue(par);
		par.gameObject.SetActive(false);
	}

	void PlayCubeDestroyParticles(Vector3 position) {
		StartCoroutine(ParticleManager(position));
	}

	/// <summary>
	/// Plays at the position and returns the system to the pool once it stops playing.
	/// </summary>
	IEnumerator ParticleManager(Vector3 position) {
		ParticleSystem par = CubeParticlePoolPop();

		par.transform.position = position;
		par.Play();

		while (par.isPlaying) {
			yield return null;
		}

		CubeParticlePoolPush(par);
	}


	#endregion
	#region [Audio]
	/// <summary>
	/// Cross-fades the title and game tracks, bends their pitch while fading, maps the time scale
	/// to a low-pass cutoff and slides Time.timeScale toward 0 or 1 for pause.
	/// </summary>
	private void AdjustAudio() {//渐进
		float changingRate = 1f - Mathf.Pow(0.95f, Time.deltaTime * Time.timeScale * 60);
		float titleVolume = 0, gameVolume = 0;
		titleVolume = gameMusicState ? 0 : 1;
		gameVolume = 1f - titleVolume;

		titleMusicSource.volume = Mathf.Lerp(titleMusicSource.volume, titleVolume, changingRate);
		gameMusicSource.volume = Mathf.Lerp(gameMusicSource.volume, gameVolume, changingRate);

		// A source whose target is 0 is disabled once its volume has nearly reached 0, so a silent
		// track stops playing.
		gameMusicSource.enabled = !((gameVolume == 0 && gameMusicSource.volume <= 0.01f));
		titleMusicSource.enabled = !((titleVolume == 0 && titleMusicSource.volume <= 0.011f));

		// With slowDuration 0, bgmPinchRatio is always 1, so while paused both pitches are 1.
		float slowDuration = 0;
		float standby = 1f - slowDuration;

		float bgmPinchRatio = Time.timeScale * slowDuration + standby;

		if (isPause) {
			titleMusicSource.pitch = Mathf.Lerp(0f, 1f, bgmPinchRatio);
			gameMusicSource.pitch = Mathf.Lerp(0f, 1f, bgmPinchRatio);
		} else {
			// A fading title track rises toward pitch 3 while a fading game track falls toward
			// 0.33; at volume 0.5 these give 2 and about 0.67.
			titleMusicSource.pitch = Mathf.Lerp(3f, bgmPinchRatio, titleMusicSource.volume);
			gameMusicSource.pitch = Mathf.Lerp(0.33f, bgmPinchRatio, gameMusicSource.volume);
		}
		float lowPassRatio = Time.timeScale;
		float a = 500f;
		float b = 22000f;

		// At a time scale of 1 the cutoff is 22000 and the filters are off; at 0.5 it is 11250 Hz.
		float cutOffFrequency = Mathf.Lerp(a, b, lowPassRatio);

		for (int i = 0; i < lowPassFilters.Length; i++) {
			if (cutOffFrequency == b) {
				lowPassFilters[i].enabled = false;
			} else {
				lowPassFilters[i].enabled = true;
				lowPassFilters[i].cutoffFrequency = cutOffFrequency;
			}

		}

		const float c = 0.05f;

		float pauseTargetT = isPause ? 0 : 1;//这里勿动

		// Moves 0.05 per Update call, so going from 1 to the 0.01 floor takes about 20 frames. The
		// clamp keeps time from stopping completely.
		float pauseTimeVelocity = c * Mathf.Sign(pauseTargetT - Time.timeScale);

		Time.timeScale = Mathf.Clamp(Time.timeScale + pauseTimeVelocity, 0.01f, 1f);

	}
	#endregion

	public void OnGameStart() {
		isGameStart = true;
	}

	public void OnLeaderboard() {
		ServiceManager.SumbmitLeaderBoard("YOUR_LEADERBOARD_ID", GameDataManager.TopScore);
		ServiceManager.ShowLearderBoard("YOUR_LEADERBOARD_ID");
	}

	public void OnRemoveAds() {
		IAPManager.OnPurchaseProduct("com.example.pushpop.removeads", OnPuchasedEnd);
	}

	public void OnRestore() {
		IAPManager.OnRestoreIAP(OnRestoreEnd);
	}

	void OnRestoreEnd(IAPManager.TransactionState result) { 
		if (result == IAPManager.TransactionState.Purchased) AdManager.SetVIP(true);
	}

	/// <summary>
	/// Closes the loading panel, logs the transaction result and, on a completed purchase, grants
	/// VIP, which makes AdsCounter skip ads.
	/// </summary>
	void OnPuchasedEnd(IAPManager.TransactionState result) {
		CloseLoadingPanel();
		AnalyticsManager.StartNewDataSet(Analytics_PurchaseResult_Key);
		AnalyticsManager.AddStringData(Analytics_PurchaseResult_Key, "result", result.ToString());
		AnalyticsManager.Send(Analytics_PurchaseResult_Key);

		if (result == IAPManager.TransactionState.Purchased) {
			AdManager.SetVIP(true);
		}
	}

	/// <summary>
	/// Hides the remove-ads button for VIP players; requires instance, which Awake sets.
	/// </summary>
	public static void RefreshRemoveAdsButtonView() {
		instance.removeAdsButton.SetActive(!AdManager.isVIP);
	}

	public void OnSwitchMute() {

	}

	public void OnOpenURL(string url) {
		Application.OpenURL(url);
	}

	#endregion

	#region [UI]

	public void OnChangeUI(int state) {
		uiAnimator.SetInteger(UIParameter, state);
	}

	public void OnPuase() {
		isPause = true;
		OnChangeUI(3);
	}

	public void OnResume() {
		isPause = false;
		OnChangeUI(2);
	}

	public void OnOpenMenuOption() {
		OnChangeUI(1);
		isPause = true;
	}

	public void OnBackToMenu() {
		isHighScore = false;
		OnChangeUI(0);
		isPause = false;
	}

	/// <summary>
	/// Resuming lifts the pause, so the time scale climbs back while every loop polling
	/// isGiveUpGame unwinds.
	/// </summary>
	public void OnGiveUpGame() {
		isGiveUpGame = true;
		OnResume();
	}

	#region[Tutorial]
	public void OnShowTutorial() {
		tutorialAnimator.gameObject.SetActive(true);
		tutorialAnimator.Play("Show");
		tutorialAnimator.SetBool(tutorialAnimatorKey, true);
	}

	public void OnCloseTutorial() {
		tutorialAnimator.SetBool(tutorialAnimatorKey, false);
	}

	#endregion
	#region [Loading Panel]

	/// <summary>
	/// The coroutine sets the flag before its first yield, so a second call in the same frame does
	/// not start another panel.
	/// </summary>
	public void ShowLoadingPanel() {
		if (!isShowingLoadingPanel)
		StartCoroutine(LoadingPanelState());
	}

	public void CloseLoadingPanel() {
		isShowingLoadingPanel = false;
	}

	/// <summary>
	/// Fades in over 0.3 s, waits for CloseLoadingPanel, then fades out. A close during the fade-in
	/// takes effect as soon as the fade-in ends.
	/// </summary>
	IEnumerator LoadingPanelState() {
		isShowingLoadingPanel = true;
		loadingPanel.gameObject.SetActive(true);
		yield return StartCoroutine(FadeLoadingPanel(0, 1, 0.3f));
		while (isShowingLoadingPanel) {
			yield return null;
		}
		yield return StartCoroutine(FadeLoadingPanel(1, 0, 0.3f));
		loadingPanel.gameObject.SetActive(false);
	}
	#endregion

	/// <summary>
	/// Grid coordinate in the local space of environment's parent, used to place the distortion and
	/// cross-bomb wave effects.
	/// </summary>
	Vector3 Coordinate2TableVector3(Coordinate coordinate) {
		return environment.localPosition + coordinate.ToVector3();
	}

	IEnumerator FadeLoadingPanel(float startAlpha, float targetAlpha, float duration) {
		{
			float speed = 1 / duration;
			float progress = 0;
			loadingPanel.alpha = startAlpha;
			while (progress < 1f) {
				// Time.deltaTime is scaled by Time.timeScale, so dividing by it advances in real
				// time. The fade keeps its length even while pause slows the game.
				progress += speed * Time.deltaTime / Time.timeScale;
				float t = DOVirtual.EasedValue(0, 1, progress, Ease.InOutCubic);
				loadingPanel.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
				yield return null;
			}

			loadingPanel.alpha = targetAlpha;
		}
	}
	#endregion
}
