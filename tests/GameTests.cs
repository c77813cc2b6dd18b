/*
 * Runs the game through the same text commands the host reads, then checks its labels, audio,
 * saved files and console output after set numbers of 0.02-second frames. The constructor gives
 * each test a fresh temporary working directory, so ES2's save folder and the screenshots start
 * empty, and it captures the console, where Debug.Log writes. Launch builds a new Game, which
 * resets the engine but not the saved files, so calling it twice in one test plays a relaunch. The
 * helpers read state straight off the game's objects, such as the score label and the car's
 * heading.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// GamePlayGlobal.GameState and the engine are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	Game game;
	StringWriter output = new StringWriter();

	public GameTests()
	{
		// xUnit makes a new instance for each test, so each test gets its own directory, and the
		// relative paths used by ES2 and CaptureScreenshot land there.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		Console.SetOut(output);
	}

	void Launch(params string[] commands)
	{
		game = new Game();
		Run(commands);
	}

	void Run(params string[] commands)
	{
		foreach (var c in commands) game.Command(c);
	}

	string Label(GameObject o) => o.GetComponent<UILabel>().text;
	int Score => int.Parse(Label(game.global.currentScore));
	AudioSource Music(GameObject o) => o.GetComponent<AudioSource>();
	string SoundSprite => GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName;
	bool BannerShown => SA_Singleton<AndroidAdMobController>.instance.banners.Any(b => b.shown);

	float Yaw()
	{
		var f = game.car.transform.forward;
		// The heading on the ground plane in degrees: 0 along +z, and positive when forward leans
		// toward +x.
		return MathF.Atan2(f.x, f.z) * 180 / MathF.PI;
	}

	/// <summary>
	/// Steps frames until the label reaches the given score; the loop never ends if the score stops
	/// rising.
	/// </summary>
	void DriveTo(int score)
	{
		while (Score < score) Engine.Frame();
	}

	// Play, start, crash at once, and wait for the game-over menu
	void ShortGame() => Run("click play", "key Space", "hit Wall", "wait 100");

	[Fact]
	public void LaunchRestoresWhatWasSaved()
	{
		ES2.Save(true, "bmute");
		ES2.Save(true, "bPurchasedNoAdds");
		ES2.Save(30, "jIntHighScore");
		// Saves written before Launch stand for an earlier session, and 100 frames is two seconds.
		Launch("wait 100");
		Assert.Equal(0, AudioListener.volume);
		Assert.Equal("DesignHD_btn_snd_off", SoundSprite);
		Assert.False(Music(game.global.menuMusic).isPlaying);
		Assert.False(game.adds.showAdds);
		Assert.Equal(30, game.global.iHighestScore);
	}

	[Fact]
	public void SoundToggleIsKeptOverTheNextLaunch()
	{
		Launch("wait 40");
		Assert.False(Music(game.global.menuMusic).isPlaying);
		Run("wait 60");
		// After 100 frames in all, the menu music has reached 0.7, checked to two decimals.
		Assert.Equal(0.7f, Music(game.global.menuMusic).volume, 2);
		Run("click sound", "wait 60");
		Assert.Equal(0, AudioListener.volume);
		Assert.Equal("DesignHD_btn_snd_off", SoundSprite);
		Assert.False(Music(game.global.menuMusic).isPlaying);

		Launch("wait 100");
		Assert.True(game.global.mute);
		Assert.Equal("DesignHD_btn_snd_off", SoundSprite);
		Run("click sound", "wait 100");
		Assert.Equal(1, AudioListener.volume);
		Assert.Equal("DesignHD_btn_snd_on", SoundSprite);
		Assert.True(Music(game.global.menuMusic).isPlaying);
		Assert.False(ES2.Load<bool>("bmute"));
	}

	[Fact]
	public void PlayShowsTheTutorialUntilAFingerIsLifted()
	{
		Launch("wait 100", "click play", "wait 100");
		Assert.Equal(GamePlayGlobal.GAMESTATE.TUTORIAL_MENU, GamePlayGlobal.GameState);
		Assert.True(game.global.TutorialMenu.activeSelf && game.global.GamePlayMenu.activeSelf);
		Assert.False(game.global.GameOverMenu.activeSelf);
		Assert.True(Music(game.global.gameMusic).isPlaying);
		Assert.False(Music(game.global.menuMusic).isPlaying);
		// "touch 900" is one Began frame and one Ended frame, and the lift ends the tutorial.
		Run("touch 900");
		Assert.Equal(GamePlayGlobal.GAMESTATE.GAMEPLAY, GamePlayGlobal.GameState);
		Assert.False(game.global.TutorialMenu.activeSelf);
	}

	[Fact]
	public void DriveSteersAndLaysSkidMarksWhileSlow()
	{
		Launch("click play", "key Space", "wait 20");
		int skids = Engine.scene.Count(o => o.name == "SkidMark" && o.activeSelf);
		Assert.True(skids > 0);
		Run("wait 200");
		Assert.Equal(0, game.car.transform.position.x, 3);
		Assert.InRange(game.car.transform.position.z - game.car.backLine.transform.position.z, 70, 72);
		skids = Engine.scene.Count(o => o.name == "SkidMark");
		Run("wait 50");
		Assert.Equal(skids, Engine.scene.Count(o => o.name == "SkidMark"));

		Run("key D");
		Assert.Equal(3.08f, Yaw(), 2);
		Run("key D 30");
		float yaw = Yaw();
		Run("key D");
		Assert.Equal(5.4f, Yaw() - yaw, 2);
		// Only the sign of each turn is checked: A and a touch at x 100 turn negative, and a touch
		// at x 1000 turns positive.
		foreach (var (command, turn) in new[] { ("key A 5", -1), ("touch 100 5", -1), ("touch 1000 5", 1) })
		{
			yaw = Yaw();
			Run(command);
			Assert.Equal(turn, Math.Sign(Yaw() - yaw));
		}
	}

	[Fact]
	public void AchievementsUnlockAtTheirDistances()
	{
		Launch("click play", "key Space");
		var unlockedAt = new System.Collections.Generic.Dictionary<int, int>();
		while (Score < 101)
		{
			Engine.Frame();
			// TryAdd keeps the score of the frame in which each achievement first appeared.
			foreach (var a in game.highScore.unlockedAchievements) unlockedAt.TryAdd(a, Score);
		}
		// Relies on Dictionary listing keys in insertion order when nothing is removed: ids 1, 3,
		// 4 and 2, at scores 20, 40, 60 and 100.
		Assert.Equal(new[] { 1, 3, 4, 2 }, unlockedAt.Keys);
		Assert.Equal(new[] { 20, 40, 60, 100 }, unlockedAt.Values);
		// Split gives one more piece than there are matches, so this checks that the line was
		// logged exactly once despite the many later frames.
		Assert.Equal(1, output.ToString().Split("Achievement 1 unlocked").Length - 1);
	}

	[Fact]
	public void FifthGameReachingFiftyUnlocksAchievementFive()
	{
		Launch();
		for (int i = 1; i <= 5; i++)
		{
			Assert.DoesNotContain(5, game.highScore.unlockedAchievements);
			Run("click play", "key Space");
			DriveTo(50);
			// Thirty more frames after reaching 50, then a crash and two seconds for the game-over
			// menu; achievement 5 is expected only after the fifth such game.
			Run("wait 30", "hit Wall", "wait 100");
		}
		Assert.Contains(5, game.highScore.unlockedAchievements);
	}

	[Fact]
	public void CrashOnAnObstacleBrakesAndResetsTheCar()
	{
		Launch("click play", "key Space", "wait 100", "hit Coin");
		Assert.False(game.car.rb.isKinematic);
		var body = game.car.carRenderObject;
		// After the Obsticle hit and 10 frames, the car's z no longer changes and the brake light
		// renderer is on.
		Run("hit Obsticle", "wait 10");
		float z = game.car.transform.position.z;
		Run("wait 10");
		Assert.Equal(z, game.car.transform.position.z);
		Assert.True(body.GetComponentInChildren<Renderer>().enabled);
		Assert.True(Music(game.global.crashSFX).isPlaying);
		Run("wait 80");
		Assert.False(Music(game.global.gameMusic).isPlaying);
		Assert.Equal(GamePlayGlobal.GAMESTATE.GAMEOVER, GamePlayGlobal.GameState);
		Assert.Equal(0, game.car.transform.position.z);
		Assert.NotSame(body, game.car.carRenderObject);
		Assert.False(game.car.carRenderObject.GetComponentInChildren<Renderer>().enabled);
	}

	[Fact]
	public void GameOverKeepsTheBestOnlyWhenBeaten()
	{
		Launch("click play", "key Space", "wait 500", "key D 20", "wait 200");
		Assert.Equal(GamePlayGlobal.GAMESTATE.GAMEOVER, GamePlayGlobal.GameState);
		Assert.True(game.global.GameOverMenu.activeSelf);
		// Score 14 is a first best, so it is shown, saved and posted; the short game's 0
		// afterwards changes none of these.
		Assert.Equal("SCORE 14", Label(game.global.currentScoreReplayMenu));
		Assert.Equal("BEST 14", Label(game.global.HighestScore));
		Assert.Equal(14, ES2.Load<int>("jIntHighScore"));
		Assert.Contains("Score 14 posted", output.ToString());
		Assert.True(Music(game.global.menuMusic).isPlaying);

		ShortGame();
		Assert.Equal("SCORE 0", Label(game.global.currentScoreReplayMenu));
		Assert.Equal("BEST 14", Label(game.global.HighestScore));
		Assert.Equal(14, ES2.Load<int>("jIntHighScore"));
		Assert.DoesNotContain("Score 0 posted", output.ToString());
	}

	[Fact]
	public void BackKeyAsksBeforeQuitting()
	{
		Launch("click play", "key Escape", "answer no");
		Assert.False(Application.quit);
		Assert.Equal(GamePlayGlobal.GAMESTATE.TUTORIAL_MENU, GamePlayGlobal.GameState);
		Run("key Escape", "answer yes");
		Assert.True(Application.quit);
	}

	[Fact]
	public void KeyVSavesNumberedScreenshots()
	{
		Launch("key V", "key V");
		Assert.True(File.Exists("Screenshot0.png") && File.Exists("Screenshot1.png"));
	}

	[Fact]
	public void OwnVideoAdPlaysAfterTheSecondGameOver()
	{
		// each launch picks a line of the ad list at random
		var picked = Enumerable.Range(0, 20).Select(i => { Launch(); return game.adds.urls[0]; }).ToList();
		Assert.True(picked.Distinct().Count() > 1);
		// Splitting on / gives the scheme, an empty piece and the host as pieces 0 to 2, so piece
		// 4 is the second path segment, the ad's name as it appears in the frame URLs below.
		string ad = picked.Last().Split('/')[4];
		ShortGame();
		Assert.False(game.adds.jAddsMenu.activeSelf);
		ShortGame();
		Assert.True(game.adds.jAddsMenu.activeSelf);
		// Lazy: the 40 frames run only when the assertion below enumerates frames, and each yields
		// that frame's texture name.
		var frames = Enumerable.Range(0, 40).Select(i => { Engine.Frame(); return game.adds.MovieTextureObject.GetComponent<UITexture>().mainTexture.name; });
		// Expects 3 distinct frame images for citydash and 2 for any other ad, ordered by name.
		Assert.Equal(Enumerable.Range(0, ad == "citydash" ? 3 : 2).Select(i => "http://adserver.example/rentemex/" + ad + "/" + i + ".png"), frames.Distinct().OrderBy(n => n));
		Run("click ad-yes");
		Assert.Contains("Application.OpenURL http://adserver.example/games/" + ad, output.ToString());
		Assert.False(game.adds.jAddsMenu.activeSelf);
		game.adds.PlayVideoAddRenteMex();
		Run("click ad-no");
		Assert.False(game.adds.jAddsMenu.activeSelf);
	}

	[Fact]
	public void AdMobShowsTheBannerAndAnswersItsEvents()
	{
		Launch("event on_ad_purchase_request some.product", "event on_interstitial_ad_loaded");
		Assert.True(BannerShown);
		Assert.Contains("Popup: In App Request: In App Request for product Id: some.product received", output.ToString());
		Assert.Contains("in-app resolution RESOLUTION_SUCCESS", output.ToString());
		// The ready flag is private, so it is read by reflection.
		var ready = typeof(jAddsReader).GetField("IsInterstisialsAdReady", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Assert.True((bool)ready.GetValue(game.adds));
		Run("event on_interstitial_ad_opened");
		Assert.False((bool)ready.GetValue(game.adds));
	}

	[Fact]
	public void PurchaseStopsAdsNowAndOnTheNextLaunch()
	{
		Launch();
		game.global.PurchasedNoAdds();
		Assert.False(BannerShown);
		// Reset destroyed the controller's object, so the singleton here is a new one, and an
		// empty banner list means no banner was created during this launch.
		Launch();
		Assert.Empty(SA_Singleton<AndroidAdMobController>.instance.banners);
		// The output spans both launches, so a single init line means the second launch skipped
		// AdMob setup.
		Assert.Equal(1, output.ToString().Split("AdMob: init").Length - 1);
		ShortGame();
		ShortGame();
		Assert.False(game.adds.jAddsMenu.activeSelf);
	}
}
