/*
 * Exercises the game's rules through the Driver helper, which launches the scene, lays a 5x5 board
 * from five row strings, calls private GameController methods by name and reads or writes private
 * fields. Each test starts or launches the game, lays a board, then asserts on return values,
 * fields or the board string. The board string has five rows, each followed by '|'. Several tests
 * also change shared static state, such as PlayerPrefs, network reachability, VIP status and the
 * ad log, before asserting.
 */
using System;
using System.Linq;
using UnityEngine;
using Ads;
using Xunit;

/// <summary>
/// The rules the game rests on, each group on boards laid through the game's own spawn methods.
/// </summary>
public class RuleTests {
	/// <summary>
	/// The first row string passed to Lay is y = 4, so Top is the middle cell of that row and
	/// BelowTop is the cell under it.
	/// </summary>
	static readonly Coordinate Top = new Coordinate(2, 4);
	static readonly Coordinate BelowTop = new Coordinate(2, 3);

	static void StartGame() {
		Driver.Launch();
		Program.Run("start");
	}

	static bool Stuck() {
		return Driver.Call<bool>("CheckIsGameOver");
	}

	/// <summary>
	/// Asks the game whether putting a cube of this collide mode at the coordinate would leave the
	/// player with no move.
	/// </summary>
	static bool WillBeStuck(Coordinate coordinate, Cube.CollideMode mode) {
		return Driver.Call<bool>("CheckIfWillGameOver", coordinate, mode);
	}

	/// <summary>
	/// The two flags let the spawn check also refuse cells that would complete a line or leave the
	/// player stuck.
	/// </summary>
	static bool Available(Coordinate coordinate, bool isPreventMatch, bool isPreventGameOver) {
		return Driver.Call<bool>("GetIfBlockSpawnAvailable", coordinate, isPreventMatch, isPreventGameOver);
	}

	[Fact]
	public void PlayerIsStuckOnlyWhenEveryScanToTheWallOrAStaticCubeFindsNoRoom() {
		StartGame();
		// Each scan from P runs into pushable cubes all the way to the wall, so every direction is
		// blocked.
		Driver.Lay("..#..", "..#..", "##P##", "..#..", "..#..");
		Assert.True(Stuck());
		Driver.Lay("..o..", "..#..", "##P##", "..#..", "..#..");
		Assert.False(Stuck());
		Driver.Lay(".....", "..#..", "##P##", "..#..", "..#..");
		Assert.False(Stuck());
		// Filling the empty Top cell blocks the last open scan; a cell off the player's row and
		// column, or a cube that does not collide, leaves it open.
		Assert.True(WillBeStuck(Top, Cube.CollideMode.Pushable));
		Assert.False(WillBeStuck(new Coordinate(0, 0), Cube.CollideMode.Pushable));
		Assert.False(WillBeStuck(Top, Cube.CollideMode.None));
		// A static cube ends the upward scan at BelowTop, so the free Top cell beyond it no longer
		// counts.
		UnityEngine.Object.FindObjectsOfType<Block>().Single(b => b.coordinate == BelowTop).collideMode = Cube.CollideMode.Static;
		Assert.True(Stuck());

		// With two free cells above, only a static cube at BelowTop cuts them off; a pushable one
		// still leaves room.
		Driver.Lay(".....", ".....", "##P##", "..#..", "..#..");
		Assert.True(WillBeStuck(BelowTop, Cube.CollideMode.Static));
		Assert.False(WillBeStuck(BelowTop, Cube.CollideMode.Pushable));
	}

	[Fact]
	public void SpawnCellsMustBeFreeInsideAndMayBeKeptFromLinesAndFromStuckMoves() {
		StartGame();
		// Bottom row "####." leaves only (4,0) free in that row.
		Driver.Lay(".....", "..#..", "##P##", "..#..", "####.");
		// (2,0) is occupied and (5,0) lies outside the board, so both fail even with no extra
		// checks.
		Assert.False(Available(new Coordinate(2, 0), false, false));
		Assert.False(Available(new Coordinate(5, 0), false, false));
		Assert.False(Available(new Coordinate(4, 0), true, false));
		Assert.True(Available(new Coordinate(4, 0), false, false));
		// Top is the player's last open scan, so the stuck check refuses it, while the match check
		// alone accepts it.
		Assert.False(Available(Top, false, true));
		Assert.True(Available(Top, true, false));
	}

	/// <summary>
	/// Sets the round field, then calls the private SpawnLevelCube by reflection; its single out or
	/// ref argument is written back into args, so args[0] holds the spawned cube or null.
	/// </summary>
	static Cube SpawnRound(int round) {
		Driver.Set(Driver.Game, "round", round);
		object[] args = { null };
		typeof(GameController).GetMethod("SpawnLevelCube", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Driver.Game, args);
		return (Cube)args[0];
	}

	[Fact]
	public void RoundsSeedBlocksThenBringBombsFullBoardsBonusBlocksAndTheCentreSeed() {
		StartGame();
		Driver.Lay(".....", ".....", "..P..", ".....", ".....");
		Assert.IsType<Block>(SpawnRound(-4));
		// Round -1 spawns no cube and instead sets the hint image to the sprite named "FullBomb".
		Assert.Null(SpawnRound(-1));
		Assert.Equal("FullBomb", Driver.Get<UnityEngine.UI.Image>(Driver.Game, "hintImage").sprite.name);

		Driver.Lay(".....", ".....", "..P..", ".....", ".....");
		SpawnRound(20);
		// 24 is every cell but the player's, so round 20 fills the whole free board.
		Assert.Equal(24, Driver.Board.Count(c => c == 'o'));

		Driver.Lay(".....", ".....", "..P..", ".....", ".....");
		SpawnRound(41);
		Coordinate bonus = UnityEngine.Object.FindObjectsOfType<Block>().Single(b => b.isBonus).coordinate;
		Assert.Contains(bonus, Driver.Call<Coordinate[]>("GetBonusBlockSeedArea", 0));

		Driver.Lay(".....", ".....", ".....", ".....", "P....");
		// With the player in a corner, round 361 places a B at the centre, and a cube already
		// there is replaced, as the second lay shows.
		SpawnRound(361);
		Assert.Equal(".....|.....|..B..|.....|P....|", Driver.Board);
		Driver.Lay(".....", ".....", "..#..", ".....", "P....");
		SpawnRound(361);
		Assert.Equal(".....|.....|..B..|.....|P....|", Driver.Board);
	}

	[Fact]
	public void BonusSeedAreasAreTheOuterRingTheInnerRingOrBoth() {
		StartGame();
		Coordinate[] outer = Driver.Call<Coordinate[]>("GetBonusBlockSeedArea", 0);
		Coordinate[] inner = Driver.Call<Coordinate[]>("GetBonusBlockSeedArea", 2);
		Assert.Equal(12, outer.Distinct().Count());
		// For x and y in 0..4, exactly one coordinate being 0 or 4 means edge cells without the
		// corners, which gives the 12 cells.
		Assert.All(outer, c => Assert.True((c.x % 4 == 0) != (c.y % 4 == 0)));
		Assert.Equal(8, inner.Distinct().Count());
		// The 8 cells of the ring around the centre.
		Assert.All(inner, c => Assert.True(c.x >= 1 && c.x <= 3 && c.y >= 1 && c.y <= 3 && !(c.x == 2 && c.y == 2)));
		// Mode 1 returns the inner ring first, then the outer ring.
		Assert.Equal(inner.Concat(outer), Driver.Call<Coordinate[]>("GetBonusBlockSeedArea", 1));
		Assert.Throws<Exception>(() => Driver.Call<Coordinate[]>("GetBonusBlockSeedArea", 3));
	}

	[Fact]
	public void LineHoldingThePlayerIsNeverCleared() {
		StartGame();
		Driver.Lay(".....", ".....", "##P##", ".....", "#####");
		// The full row holding P stays as it is, while the full bottom row becomes "ooooo" after
		// the one-second wait.
		Driver.Run("CheckLine");
		Program.Wait(1f);
		Assert.Equal(".....|.....|##P##|.....|ooooo|", Driver.Board);
	}

	[Fact]
	public void LevelCuesComeOneACallAndFallBackToTheSpecialClips() {
		StartGame();
		// The second call adds no points, yet the level stays at 1, so each call raises the level
		// by at most one.
		Driver.Call<object>("AddScore", 250);
		Driver.Call<object>("AddScore", 0);
		Assert.Equal(1, Driver.Get<int>(Driver.Game, "lastScoreLevel"));
		Driver.Call<object>("AddScore", 1);
		Assert.Equal(2, Driver.Get<int>(Driver.Game, "lastScoreLevel"));
		Assert.Equal("Score Level 2", Scene.voiceSource.clip.name);
		Driver.Set(Driver.Game, "lastScoreLevel", 3);
		// Score 399 plus 1 reaches 400 at level 3; the expected clip name then starts with "Score
		// Level SP".
		Driver.Set(Driver.Game, "score", 399);
		Driver.Call<object>("AddScore", 1);
		Assert.StartsWith("Score Level SP", Scene.voiceSource.clip.name);
	}

	/// <summary>
	/// Answers No to any open dialog first so a new prompt can be seen. It then backdates the last
	/// prompt time, sets the score state, runs the check and reports whether a dialog opened.
	/// </summary>
	static bool RatePrompted(double minutesAgo, bool isHighScore, int topScore, int lastScore) {
		AndroidDialog.Open?.Answer(DialogResult.No);
		Driver.Set(Driver.Game, "lastRateUsTimes", DateTime.Now.AddMinutes(-minutesAgo));
		Driver.Set(Driver.Game, "isHighScore", isHighScore);
		PlayerPrefs.SetInt("TopScore", topScore);
		GameController.LastScore = lastScore;
		Driver.Call<object>("OnRateUsCheck");
		return AndroidDialog.Open != null;
	}

	[Fact]
	public void RatingPromptWaitsFiveMinutesForAHighScoreAndFifteenForAGoodGame() {
		StartGame();
		Assert.False(RatePrompted(4, true, 0, 0));
		Assert.True(RatePrompted(6, true, 0, 0));
		// Top 60 and last 80 prompts after 16 minutes; top 50 or last 75 do not.
		Assert.False(RatePrompted(10, false, 60, 80));
		Assert.True(RatePrompted(16, false, 60, 80));
		Assert.False(RatePrompted(16, false, 50, 80));
		Assert.False(RatePrompted(16, false, 60, 75));
		// Once rated, the prompt is not shown even when the other conditions are met.
		GameDataManager.RegistRated();
		Assert.False(RatePrompted(16, true, 60, 80));
	}

	[Fact]
	public void InterstitialComesEveryThirdGameButNotOnAHighScoreNorForVipOrOffline() {
		Driver.Launch();
		int shown = AdNetwork.shown.Count;
		// Three counter runs show exactly one interstitial.
		for (int i = 0; i < 3; i++) {
			Driver.Run("AdsCounter");
		}
		Assert.Equal(new[] { "YOUR_INTERSTITIAL_AD_UNIT_ID" }, AdNetwork.shown.Skip(shown));
		// With the countdown at 1, a high score, being offline and VIP status each keep the ad
		// away, and the countdown still ends at 0.
		Driver.Set(Driver.Game, "adsCD", 1);
		Driver.Set(Driver.Game, "isHighScore", true);
		Driver.Run("AdsCounter");
		Application.internetReachability = NetworkReachability.NotReachable;
		Driver.Set(Driver.Game, "isHighScore", false);
		Driver.Run("AdsCounter");
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		AdManager.SetVIP(true);
		Driver.Run("AdsCounter");
		Assert.Equal(1, AdNetwork.shown.Count - shown);
		Assert.Equal(0, Driver.Get<int>(Driver.Game, "adsCD"));
	}

	[Fact]
	public void HueWrapsTheShortWayAndSetupsCycleWithoutTheFirst() {
		Driver.Launch();
		LightChanger lights = Scene.lightChanger;
		// Internal hue starts at 2.9 and the target is 3.1; after one frame the public hue reads
		// 0.1 while the internal value has risen above 2.9.
		Driver.Set(lights, "_hue", 2.9f);
		lights.hue = 3.1f;
		Engine.Step(1f / 60f);
		Assert.Equal(0.1f, lights.hue, 4);
		Assert.True(Driver.Get<float>(lights, "_hue") > 2.9f);
		// After three advances the setup index is 1.
		lights.NextLightChangerProp();
		lights.NextLightChangerProp();
		lights.NextLightChangerProp();
		Assert.Equal(1, Driver.Get<int>(lights, "lightChangerPropIndex"));
	}

	[Fact]
	public void PlayServicesOfflineReportFailureAndDropScores() {
		Driver.Launch();
		Application.internetReachability = NetworkReachability.NotReachable;
		bool? connected = null;
		ServiceManager.OnConnected record = isSuccess => connected = isSuccess;
		// The handler is removed right after Init, so it records only that call's result.
		ServiceManager.onConnected += record;
		ServiceManager.Init();
		ServiceManager.onConnected -= record;
		Assert.False(connected);
		Assert.False(ServiceManager.isServiceAvailable);
		// Offline, no leaderboard message is printed, and the Google Play singleton records
		// neither the score nor the achievement.
		ServiceManager.SumbmitLeaderBoard("offline", 5);
		ServiceManager.ShowLearderBoard("offline");
		Assert.DoesNotContain("play services: leaderboard offline", Driver.Printed);
		ServiceManager.UnlockAchievement("offline");
		Assert.False(SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.scores.ContainsKey("offline"));
		Assert.False(SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.achievements.ContainsKey("offline"));
	}
}
