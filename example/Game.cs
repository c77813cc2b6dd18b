// The host's part: builds the game's scene as the editor wired it, and turns typed commands into frames, input and
// button presses on the engine stand-in.
using System;
using System.Linq;
using UnityEngine;

public class Game
{
	public GamePlayGlobal global;
	public jAddsReader adds;
	public Car car;
	public JHighScore highScore;

	public Game()
	{
		// Engine.Reset destroys whatever an earlier Game left in the shared scene and clears
		// pending Invokes, input and the quit flag, so a second Game in one process starts clean;
		// the ES2 save files on disk are not touched, which is what lets a relaunch restore them.
		Engine.Reset();
		// GameState is static and Engine.Reset does not touch it, so it is set back here.
		GamePlayGlobal.GameState = GamePlayGlobal.GAMESTATE.MAIN_MENU;

		// The menus, labels and sounds the scripts reach through their fields hang under this
		// object, and the menus start inactive, so their children run no Update and are not found
		// by Find until the game turns the menus on.
		var g = new GameObject("GamePlayGlobal");
		global = g.AddComponent<GamePlayGlobal>();
		global.GamePlayMenu = Make("GamePlayMenu", g, false);
		global.TutorialMenu = Make("TutorialMenu", g, false);
		global.GameOverMenu = Make("GameOverMenu", g, false);
		global.currentScore = Label("Score", global.GamePlayMenu);
		global.currentScoreReplayMenu = Label("ReplayScore", global.GameOverMenu);
		global.HighestScore = Label("BestScore", global.GameOverMenu);
		global.gameMusic = Sound("GameMusic", g);
		global.menuMusic = Sound("MenuMusic", g);
		global.crashSFX = Sound("CrashSFX", g);
		// The Adds object is active but its menu is not, so the movie texture child, though active
		// itself, stays out of the frame loop while AddsMenu is off, because activeInHierarchy
		// checks every parent.
		adds = Make("Adds", g, true).AddComponent<jAddsReader>();
		adds.jAddsMenu = Make("AddsMenu", adds.gameObject, false);
		adds.MovieTextureObject = Make("MovieTexture", adds.jAddsMenu, true);
		adds.MovieTextureObject.AddComponent<UITexture>();

		// Left without a parent; the status line and the tests find it by tag, and
		// FindGameObjectWithTag only sees active objects.
		var soundButton = new GameObject("SoundButton") { tag = "SoundButton" };
		soundButton.AddComponent<UISprite>();
		highScore = new GameObject("HighScoreManager").AddComponent<JHighScore>();
		global.jHighScoreScript = highScore.gameObject;

		var c = new GameObject("Car");
		c.transform.position = new Vector3(0, 1.77f, 0);
		car = c.AddComponent<Car>();
		car.rb = c.AddComponent<Rigidbody>();
		car.GameCommonGlobalObject = g;
		car.ParticleCar = new GameObject("ParticleCar");
		car.backLine = new GameObject("BackLine");
		car.gamePlay = new GameObject("GamePlay");
		// GamePlay reaches GamePlayGlobal through this reference rather than through a scene
		// lookup.
		car.gamePlay.AddComponent<GamePlay>().GameCommonGlobalObject = g;

		// Prefabs, kept out of the scene
		car.skidSprite = new GameObject("SkidMark");
		car.skidSprite.AddComponent<Renderer>();
		car.skidSprite.SetActive(false);
		car.carRenderPrefab = new GameObject("CarBody");
		var brakePrefab = Make("BrakeLights", car.carRenderPrefab, true);
		brakePrefab.AddComponent<Renderer>().enabled = false;
		brakePrefab.AddComponent<BrakeObject>();
		// Taken out of Engine.scene, so the frame loop never runs their behaviours and Find never
		// returns them; they stay reachable through the car's fields, and the copies Instantiate
		// makes from them join the scene as new GameObjects.
		Engine.scene.RemoveAll(o => o == car.skidSprite || o == car.carRenderPrefab || o == brakePrefab);

		// One frame, so that every behaviour's Start has run before the first status line or
		// command.
		Engine.Frame();
	}

	/// <summary>
	/// A child made with active true still stays out of the frame loop while any of its parents is
	/// inactive.
	/// </summary>
	static GameObject Make(string name, GameObject parent, bool active)
	{
		var o = new GameObject(name);
		o.transform.parent = parent.transform;
		o.SetActive(active);
		return o;
	}

	static GameObject Label(string name, GameObject parent)
	{
		var o = Make(name, parent, true);
		o.AddComponent<UILabel>().text = "0";
		return o;
	}

	static GameObject Sound(string name, GameObject parent)
	{
		var o = Make(name, parent, true);
		o.AddComponent<AudioSource>();
		o.AddComponent<AudioManager>();
		return o;
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Engine.Frame();
	}

	/// <summary>
	/// Each touch lasts exactly one frame at the fixed height 360: it is added, the frame runs, and
	/// the list is emptied, so the next frame sees no touch.
	/// </summary>
	static void Touch(float x, TouchPhase phase)
	{
		Input.touches.Add(new Touch { phase = phase, position = new Vector2(x, 360) });
		Engine.Frame();
		Input.touches.Clear();
	}

	public void Command(string line)
	{
		var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try
		{
			// The optional third word is a count, 1 when absent: "key D 30" holds D for 30 frames,
			// and "key D" holds it for one.
			int N() => w.Length > 2 ? int.Parse(w[2]) : 1;
			// Only click and answer take their second word into the case label, as in "click
			// play"; for every other command the second word is an argument. An empty line, or
			// click or answer alone, reads past the array and lands in the catch.
			switch (w[0] + (w[0] == "click" || w[0] == "answer" ? " " + w[1] : ""))
			{
				case "wait": Frames(int.Parse(w[1])); break;
				case "key":
					Input.keys.Add(Enum.Parse<KeyCode>(w[1]));
					// Frame copies keys into previous at its end, so GetKeyDown is true only in
					// the first of the N frames.
					Frames(N());
					Input.Release();
					break;
				case "touch":
					float x = float.Parse(w[1]);
					Touch(x, TouchPhase.Began);
					// "touch x N" runs N+1 frames: Began, N-1 Stationary, then Ended, so "touch
					// 100 5" is six frames and "touch 900" is two.
					for (int i = N(); i > 1; i--) Touch(x, TouchPhase.Stationary);
					Touch(x, TouchPhase.Ended);
					break;
				case "hit":
					// A throwaway object carries the tag the car reacts to. The collision is
					// delivered at once, outside a frame, and the object is destroyed before the
					// next frame runs.
					var other = new GameObject("Hit") { tag = w[1] };
					Engine.Collide(car.gameObject, other);
					UnityEngine.Object.Destroy(other);
					Engine.Frame();
					break;
				case "click play": global.TutorialEnabled(); break;
				case "click sound": global.MuteGame(); break;
				case "click ad-yes": adds.YesPressed(); break;
				case "click ad-no": adds.NoPressed(); break;
				// Answers the dialog opened last; with none open, nothing happens.
				case "answer yes": AndroidDialog.Answer(AndroidDialogResult.YES); break;
				case "answer no": AndroidDialog.Answer(AndroidDialogResult.NO); break;
				// The optional third word becomes the event's data, and null is passed when it is
				// absent.
				case "event": SA_Singleton<AndroidAdMobController>.instance.dispatch(w[1], w.Length > 2 ? w[2] : null); break;
				default: throw new FormatException();
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
		{
			// The filter matches these exception types wherever they arise, including inside the
			// game methods a command calls; any other exception propagates to the caller.
			Console.WriteLine("unknown command: " + line);
		}
	}

	static string Text(GameObject o) => o.GetComponent<UILabel>().text;

	public string Status()
	{
		var p = car.transform.position;
		// Every object in the scene is checked, so a playing AudioSource under an inactive menu
		// still appears, while objects removed from the scene do not.
		var sounds = Engine.scene.Select(o => o.GetComponent<AudioSource>()).Where(s => s != null && s.isPlaying);
		var video = adds.MovieTextureObject.GetComponent<UITexture>().mainTexture;
		// Reading the singleton here creates an AndroidAdMobController if none exists yet, and the
		// banner counts as shown when any of its banners is.
		return $"{GamePlayGlobal.GameState} score={Text(global.currentScore)} replay='{Text(global.currentScoreReplayMenu)}' best='{Text(global.HighestScore)}'"
			+ $" car=({p.x:0.0}, {p.z:0.0}) sound={GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName} volume={AudioListener.volume}"
			+ $" playing=[{string.Join(" ", sounds.Select(s => s.gameObject.name + ":" + s.volume.ToString("0.00")))}]"
			+ $" banner={(SA_Singleton<AndroidAdMobController>.instance.banners.Any(b => b.shown) ? "shown" : "hidden")}"
			+ $" admenu={(adds.jAddsMenu.activeSelf ? "on" : "off")} video={video?.name ?? "none"}";
	}
}
