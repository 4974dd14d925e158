using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Ads;
using Analytics;
using TMPro;
using Xunit;

/// <summary>
/// One test for each thing the game does, driven through the example's scene and typed lines.
/// </summary>
public class GameTests {
	[Fact]
	public void LaunchShowsTheTitleSetsLightsAsksAdPermissionOnceAndConnects() {
		// consentRequests is a running count kept across tests, so it is read before launching; a
		// rise of exactly one after a launch and a second Scene.Load means the permission question
		// comes on the first load only.
		int asked = AdNetwork.consentRequests;
		Driver.Launch();
		Assert.Equal(1f, Scene.titlePanel.alpha);
		Assert.Equal(0, Scene.uiAnimator.GetInteger("State"));
		// Only the green channels are compared, to one decimal place.
		Assert.Equal(Scene.lightChanger.GetLightColor(0).g, Driver.Get<Light[]>(Scene.lightChanger, "lights")[0].color.g, 1);
		Assert.True(Scene.removeAdsButton.activeSelf);
		Assert.Contains("play services: connect succeeded", Driver.Printed);
		// Launch clears the scores, so an entry of 0 here means the game submitted 0 to the
		// leaderboard during the launch.
		Assert.Equal(0, ServiceManagerScores()["YOUR_LEADERBOARD_ID"]);
		Scene.Load();
		Program.Wait(1f);
		Assert.Equal(asked + 1, AdNetwork.consentRequests);
	}

	[Fact]
	public void StartSeedsNineBlocksThatCompleteNoLineAroundThePlayer() {
		Driver.Launch();
		Program.Run("start");
		string board = Driver.Board;
		// Each board row is 5 cells plus one |, 6 characters in all, so 2 * 6 + 2 = 14 is the
		// centre cell, row 2 and column 2.
		Assert.Equal('P', board[2 * 6 + 2]);
		Assert.Equal(9, board.Count(c => c == '#'));
		// i % 5 and i / 5 walk all 25 cells, x first, and no cell may be part of a completed line.
		for (int i = 0; i < 25; i++) {
			Assert.False(Driver.Call<bool>("IsCoordinateIsMatch", new Coordinate(i % 5, i / 5)));
		}
		Assert.False(Driver.Call<bool>("CheckIsGameOver"));
		Assert.True(Driver.Get<Animator>(Driver.Game, "tutorialAnimator").GetBool("TutorialOn"));
		Assert.Equal(2, Scene.uiAnimator.GetInteger("State"));
		Assert.True(Driver.Get<AudioSource>(Driver.Game, "gameMusicSource").isPlaying);
	}

	[Fact]
	public void SlidePushesBlocksPopsBombsAndSetsOffChainedCrossBombs() {
		Driver.Launch();
		Program.Run("start");
		// The middle row reads P # . o .: after the right swipe the block is pushed to the right
		// edge, the bomb is gone and the score reads 1.
		Driver.Lay("..B..", ".....", "P#.o.", ".....", ".....");
		Program.Run("right");
		Assert.Equal("..B..|.....|...P#|.....|.....|", Driver.Board);
		Assert.Equal(Quaternion.Euler(0, 90, 0).y, Driver.Get<Player>(Driver.Game, "player").transform.rotation.y, 3);
		Assert.Equal("1", Scene.scoreText.text);
		FloatingTextMeshManager floating = UnityEngine.Object.FindObjectsOfType<FloatingTextMeshManager>()[0];
		// The queue's front entry carries the +1 text shown for that point.
		Assert.Equal("+1", Driver.Get<Queue<TextMeshProUGUI>>(floating, "pool").Peek().text);

		Driver.Lay("..B..", ".....", "P.+o.", ".....", "#.+..");
		// The expected board that follows has no newly spawned cube with round at -20; the spawn
		// test below sets round to 0 and expects one.
		Driver.Set(Driver.Game, "round", -20);
		Program.Run("right");
		// The first blast turns the bonus block into a cross bomb; the one at the bottom then
		// clears its row and sets that one off too.
		Assert.Equal(".....|.....|....P|.....|.....|", Driver.Board);
		Assert.Equal("6", Scene.scoreText.text);
		CrossBombWavePool waves = UnityEngine.Object.FindObjectsOfType<CrossBombWavePool>()[0];
		// At least one cross-bomb wave is back in its pool once the chain has ended.
		Assert.NotEmpty(Driver.Get<Queue<ParticleSystem>>(waves, "pool"));
	}

	[Fact]
	public void FullRowOfBlocksTurnsIntoBombsAndItsBonusBlockIntoACrossBomb() {
		Driver.Launch();
		Program.Run("start");
		Driver.Lay(".....", ".....", "..P..", "..#..", "##.#B");
		WallHint wallHint = UnityEngine.Object.FindObjectsOfType<WallHint>()[0];
		// A 100 s fade means the hint has barely faded when it is read, so walls[1] is still near
		// full alpha while walls[0] is at 0.
		Driver.Set(wallHint, "fadeDuration", 100f);
		Program.Run("down");
		// The swipe pushes the block in column 2 from row 1 into the gap in the bottom row,
		// filling ## . # B; the four blocks become bombs and the bonus block a cross bomb.
		Assert.Equal(".....|.....|.....|..P..|oooo+|", Driver.Board);
		Material[] walls = Driver.Get<Material[]>(wallHint, "walls");
		Assert.True(walls[1].color.a > 0.9f && walls[0].color.a == 0f);
	}

	[Fact]
	public void EachMoveSpawnsACubeShowsTheNextHintAndShiftsTheLights() {
		Driver.Launch();
		Program.Run("start");
		Driver.Lay(".....", ".....", "..P..", ".....", ".....");
		Driver.Set(Driver.Game, "round", 0);
		Program.Run("right");
		// The board held only the player, so the single # afterwards is the cube spawned by the
		// move.
		Assert.Equal(1, Driver.Board.Count(c => c == '#'));
		Assert.Equal("Bomb", Driver.Get<UnityEngine.UI.Image>(Driver.Game, "hintImage").sprite.name);
		Assert.Equal(0.8f, Scene.lightChanger.hue, 3);
		Assert.Equal(-19.15f, Driver.Get<Transform>(Driver.Game, "fullBombHint").localPosition.y, 3);
	}

	[Fact]
	public void ScoreCountsCuesEachHundredAndCelebratesPassingTheBest() {
		Driver.Launch();
		GameDataManager.SetTopScore(5);
		Program.Run("start");
		Driver.Lay(".....", ".....", "P.o..", ".....", ".....");
		// The bomb's single point takes 99 to 100, crossing a hundred and the top score of 5 at
		// once, which the next four asserts check.
		Driver.Set(Driver.Game, "score", 99);
		Program.Run("right");
		Assert.Equal("100", Scene.scoreText.text);
		Assert.Equal("Score Level 1", Scene.voiceSource.clip.name);
		Assert.Equal(2, Driver.Get<int>(Scene.lightChanger, "lightChangerPropIndex"));
		Assert.True(Driver.Get<ParticleSystem>(Driver.Game, "highScorePar").isPlaying);
		Assert.Equal(0.85f, Driver.Get<float>(Driver.Game, "targetGlowIntensity"));
	}

	[Fact]
	public void GameOverSetsOffLeftCrossBombsAndADeclinedReviveRecordsTheGame() {
		Driver.Launch();
		GameDataManager.SetTopScore(20);
		// The final score of 9 stays below the top score of 20, so the top score text keeps 20
		// while the last score text and the leaderboard take 9.
		Driver.StartStuckGame('+', 0);
		Program.Run("skip");
		Program.Run("wait 2");
		Assert.Equal("9", Scene.lastScoreText.text);
		Assert.Equal("20", Scene.topScoreText.text);
		Assert.Equal(9, ServiceManagerScores()["YOUR_LEADERBOARD_ID"]);
		Assert.True(GameDataManager.Play_Duration > TimeSpan.Zero);
		Assert.Equal(9, AnalyticsService.sent.Last(e => e.Key == "OnGameOver").Value["Score"]);
		Assert.True(Scene.titlePanel.gameObject.activeSelf);
		Vector3 camera = Camera.main.transform.localPosition;
		// The summed absolute offsets are 0 to four decimals: the main camera is back at its local
		// origin.
		Assert.Equal(0f, Math.Abs(camera.x) + Math.Abs(camera.y) + Math.Abs(camera.z), 4);
	}

	[Fact]
	public void AcceptedReviveBlastsAroundThePlayerAndEndsWithARewardedAd() {
		Driver.Launch();
		Driver.StartStuckGame('o', 100);
		// Ads shown so far are counted here so that the last assert can take exactly the ads shown
		// after it.
		int ads = AdNetwork.shown.Count;
		// The game-over flash of the player's row and column has ended on the blocks' own colour.
		Assert.All(UnityEngine.Object.FindObjectsOfType<Block>(), b => Assert.Equal(0.9f, Driver.Get<Material>(b, "material").color.r));
		Program.Run("continue");
		Program.Run("wait 3");
		// The revive clears the player's row and column; from the starting score of 100 it adds 8
		// points.
		Assert.Equal("##.#o|##.o#|..P..|#o.##|o#.##|", Driver.Board);
		Assert.Equal("108", Scene.scoreText.text);
		Program.Run("giveup");
		Assert.Equal("YOUR_REWARDED_AD_UNIT_ID", AdNetwork.shown.Skip(ads).Single());
	}

	[Fact]
	public void RatingPromptAfterAGoodGameOpensTheStorePageOnYes() {
		Driver.Launch();
		GameDataManager.SetTopScore(60);
		// The last rating prompt is put 20 minutes in the past, and the final score of 80 beats
		// the top score of 60; with both, the prompt is open after four seconds.
		Driver.Set(Driver.Game, "lastRateUsTimes", DateTime.Now.AddMinutes(-20));
		Driver.StartStuckGame('o', 80);
		Program.Run("wait 4");
		Program.Run("yes");
		Assert.True(GameDataManager.IsRated);
		Assert.Contains("Application.OpenURL: market://details?id=com.example.game", Driver.Printed);
		Assert.Equal("Yes", AnalyticsService.sent.Last().Value["Result"]);
	}

	[Fact]
	public void PauseSlowsTimeAndEscapeOnTheTitleQuitsOnYes() {
		Driver.Launch();
		Program.Run("start");
		Program.Run("pause");
		Assert.Equal(3, Scene.uiAnimator.GetInteger("State"));
		// A pause slows time to 0.01 instead of stopping it, and esc from the pause restores 1.
		Assert.Equal(0.01f, Time.timeScale, 3);
		Program.Run("esc");
		Assert.Equal(2, Scene.uiAnimator.GetInteger("State"));
		Assert.Equal(1f, Time.timeScale);
		Program.Run("giveup");
		// Giving up a game that scored nothing leaves the last score at 0 and prints no
		// OnGameOver.
		Assert.Equal(0, GameController.LastScore);
		Assert.DoesNotContain("OnGameOver", Driver.Printed);
		Program.Run("option");
		Program.Run("menu");
		Assert.Equal(0, Scene.uiAnimator.GetInteger("State"));
		// esc on the title, state 0, asks to quit, and yes quits.
		Program.Run("esc");
		Program.Run("yes");
		Assert.Contains("Application.Quit", Driver.Printed);
	}

	[Fact]
	public void ButtonsShowTheBoardBuyRemoveAdsOnlyWhenPaidRestoreAndOpenTheLink() {
		Driver.Launch();
		GameDataManager.SetTopScore(42);
		Program.Run("leaderboard");
		Assert.Contains("play services: leaderboard YOUR_LEADERBOARD_ID best 42", Driver.Printed);
		Program.Run("removeads");
		// Without a paying store the purchase fails: the button stays and isVIP stays false.
		Assert.True(Scene.removeAdsButton.activeSelf);
		Assert.False(AdManager.isVIP);
		Store.AppStore.paying = true;
		Program.Run("removeads");
		Assert.False(Scene.removeAdsButton.activeSelf);
		// Saved data is wiped first, so restore runs with no stored purchase.
		PlayerPrefs.DeleteAll();
		Program.Run("restore");
		Assert.True(AdManager.isVIP);
		Program.Run("url");
		Assert.Contains("Application.OpenURL: https://example.com/", Driver.Printed);
	}

	[Fact]
	public void LightsCycleByHueEaseIntoSetupsAndSaveThem() {
		Driver.Launch();
		LightChanger lights = Scene.lightChanger;
		lights.hue = 0.5f;
		Program.Wait(5f);
		// Hue 0.5 over three lights puts the first at 1/6 of the cycle: red and green at half.
		Color color = Driver.Get<Light[]>(lights, "lights")[0].color;
		Assert.Equal(color.r, color.g, 3);
		Assert.Equal(lights.lighten * lights.cap, color.b, 3);
		// Hue -0.1 is 2.9 on the cycle: the first light is nearly all red, not flat grey.
		lights.AddHue(-0.6f);
		Program.Wait(5f);
		color = Driver.Get<Light[]>(lights, "lights")[0].color;
		Assert.InRange(color.r - color.g, 0.9f * lights.cap, lights.cap);
		lights.SetLightChangerProp(2);
		// The ease into setup 2 is still under way after 0.5 s and has reached 0.3 after 1.5 s.
		Program.Wait(0.5f);
		Assert.InRange(lights.lighten, 0.31f, 0.99f);
		Program.Wait(1f);
		Assert.Equal(0.3f, lights.lighten);
		// Saving the scene's current setup into slot 0 overwrites that slot's cap and light
		// intensities.
		lights.SaveLightChangerProp(lights.GetSceneProp(), 0);
		Assert.Equal(0.9f, lights.lightChangerProps[0].cap);
		Assert.Equal(new[] { 1f, 0.6f, 0.8f }, lights.lightChangerProps[0].lightIntensity);
	}

	[Fact]
	public void BackgroundTextureScrollsWrapsAndSwingsItsTiling() {
		Driver.Launch();
		Material material = Driver.Get<Material>(Scene.scrollTexture, "material");
		// Launch already waited 2 s, so 28 s more gives the 30 s that the next comment works from.
		Program.Wait(28f);
		// 30 s in: 1.5 wraps to 0.5, and the tiling is at the low end of its 8 s swing.
		Assert.Equal(0.5f, material.mainTextureOffset.x, 2);
		Assert.Equal(0.6f, material.mainTextureOffset.y, 2);
		Assert.Equal(0.9f, material.mainTextureScale.x, 2);
	}

	[Fact]
	public void PlayServicesKeepScoresAndAchievementsAndAnswerDialogs() {
		Driver.Launch();
		ServiceManager.SumbmitLeaderBoard("board", 30);
		// A lower score does not replace a higher one, so the leaderboard keeps 30.
		ServiceManager.SumbmitLeaderBoard("board", 20);
		Assert.Equal(30, ServiceManagerScores()["board"]);
		ServiceManager.UnlockAchievement("first");
		ServiceManager.IncrementAchievement("steps", 2, 10);
		ServiceManager.IncrementAchievement("steps", 3, 10);
		Dictionary<string, int> achievements = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.achievements;
		// Increments add up, 2 then 3 giving 5, and the unlocked achievement prints as -1.
		Assert.Equal(5, achievements["steps"]);
		ServiceManager.ShowAchievementBoard();
		Assert.Contains("play services: achievements first=-1, steps=5", Driver.Printed);
		ServiceManager.Reset();
		// Reset empties the singleton's dictionary itself, so the reference taken above sees it.
		Assert.Empty(achievements);
		DialogResult? answer = null;
		ServiceManager.ShowSystemPopup("Title", "Text", "Yes", "No", result => answer = result);
		// The typed no answers the open popup through its callback.
		Program.Run("no");
		Assert.Equal(DialogResult.No, answer);
		ServiceManager.ShowRateUsPopup("Rate", "Please");
		Assert.Contains("rate us: Rate / Please market://details?id=com.example.game", Driver.Printed);
	}

	[Fact]
	public void SoundReachesItsSourcesMusicCrossFadesAndAdsMuteItOnlyWhenSoundIsOn() {
		Driver.Launch();
		int shown = AdNetwork.shown.Count;
		AudioSource titleMusic = Driver.Get<AudioSource>(Driver.Game, "titleMusicSource");
		AudioSource gameMusic = Driver.Get<AudioSource>(Driver.Game, "gameMusicSource");
		Assert.Equal("Title", Scene.voiceSource.clip.name);
		Program.Run("start");
		Assert.StartsWith("Game Start", Scene.voiceSource.clip.name);
		Assert.True(gameMusic.volume > 0.99f && titleMusic.volume < 0.01f && !titleMusic.enabled);
		Driver.Lay(".....", ".....", "..P..", ".....", ".....");
		Program.Run("left");
		Assert.Equal("Slide", Scene.sfxSource.clip.name);
		// adsCD is set to 1 before each give-up, and the two give-ups show two ads in all.
		Driver.Set(Driver.Game, "adsCD", 1);
		Program.Run("giveup");
		Assert.True(titleMusic.volume > 0.99f && !gameMusic.enabled);
		Assert.True(Scene.musicMixer.GetFloat("Volume", out float volume));
		// With sound on, the ad's end leaves the music mixer's Volume at -5.
		Assert.Equal(-5f, volume);
		// With sound off, an ad leaves the muted mixer as it is.
		PlayerPrefs.SetInt("AudioSetting", SettingManager.Setting_Off);
		Scene.musicMixer.SetFloat("Volume", -80f);
		Program.Run("start");
		Driver.Set(Driver.Game, "adsCD", 1);
		Program.Run("giveup");
		Assert.Equal(shown + 2, AdNetwork.shown.Count);
		Scene.musicMixer.GetFloat("Volume", out volume);
		Assert.Equal(-80f, volume);
	}

	static Dictionary<string, long> ServiceManagerScores() {
		return SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.scores;
	}
}
