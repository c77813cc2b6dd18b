/*
 * Keeps the static game state read by Car and moves the menus and music between states. Start
 * loads the saved mute flag, purchase flag and high score through ES2 keys, then starts the menu
 * music. TutorialEnabled shows the tutorial; a touch ending or Space calls TutorialClick, which
 * enters GAMEPLAY; ActivateGameOverMenu compares the run score with the best and switches to
 * GAMEOVER. PlaySound and StopSound only set fields on an AudioManager component of the object
 * they are given.
 */
using UnityEngine;

public class GamePlayGlobal : MonoBehaviour {
	public enum GAMESTATE{
		MAIN_MENU,
		TUTORIAL_MENU,
		GAMEPLAY,
		GAMEOVER,
	}	
	/// <summary>
	/// Static, so Car reads and compares it without holding a reference to this component.
	/// </summary>
	public static GAMESTATE GameState = GAMESTATE.MAIN_MENU;
	public GameObject GamePlayMenu;
	public GameObject TutorialMenu;
	public GameObject GameOverMenu;
	public GameObject currentScore;
	public GameObject currentScoreReplayMenu;
	public GameObject HighestScore;
	public int iHighestScore;
	
	public GameObject	gameMusic;
	public GameObject	menuMusic;
	public GameObject	crashSFX;
	
	public bool	mute;
	
	/// <summary>
	/// Toggles the global listener volume, so every sound is silenced, and saves the flag under
	/// "bmute" for Start to restore.
	/// </summary>
	public void MuteGame()
	{
		if(mute)
		{	
			AudioListener.volume = 1;
			GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName="DesignHD_btn_snd_on";
			
			mute = false;
			// The flag is cleared first because PlaySound does nothing while mute is set.
			PlaySound(menuMusic, true, 0.7f, 1);
		}
		else
		{
			AudioListener.volume = 0;
			GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName="DesignHD_btn_snd_off";
			
			mute = true;
			StopSound(menuMusic, true);
		}
		// Save
		ES2.Save (mute, "bmute");	
	}
	
	
	/// <summary>
	/// While muted the request is dropped rather than queued, so that music stays off after
	/// unmuting until PlaySound is called again.
	/// </summary>
	public void PlaySound(GameObject soundObject, bool fade, float MaxVolume, float delay)
    {
		if(!mute)
		{
	        soundObject.GetComponent<AudioManager>().audio = soundObject.GetComponent<AudioSource>();
	        soundObject.GetComponent<AudioManager>().playMusic = true;
	        soundObject.GetComponent<AudioManager>().fade = fade;
			soundObject.GetComponent<AudioManager>().maxVolume = MaxVolume;
			soundObject.GetComponent<AudioManager>().delay = delay;
		}
    }
 
    /// <summary>
    /// Runs even while muted, so stopping never depends on the mute flag.
    /// </summary>
    public void StopSound(GameObject soundObject, bool fade)
    {
		
        soundObject.GetComponent<AudioManager>().stopMusic = true;
        soundObject.GetComponent<AudioManager>().fade = fade;
    }
	
	public bool		bPurchasedNoAdds = false;
	int numOfGamesPlayed = 0;
	void Start () 
	{
		bPurchasedNoAdds = false;
		if(ES2.Exists("bPurchasedNoAdds"))
		{
			bPurchasedNoAdds = ES2.Load<bool>("bPurchasedNoAdds");
		}
		// Passing true turns the ad reader's ads off, and false starts its banner and downloads.
		GetComponentInChildren<jAddsReader>().SetShowAdds(bPurchasedNoAdds);
		
		
		mute = false;
		if(ES2.Exists("bmute"))
		{
			mute = ES2.Load<bool>("bmute");
		}
		if(mute)
		{
			AudioListener.volume = 0;
			GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName="DesignHD_btn_snd_off";
		}
		else
		{
			AudioListener.volume = 1;
			GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName="DesignHD_btn_snd_on";
		}
		
		// Runs after the saved mute flag is loaded, so a saved mute keeps the menu music from
		// starting.
		PlaySound(menuMusic, true, 0.7f, 1);	
		
		if(ES2.Exists("jIntHighScore"))
		{
			iHighestScore = ES2.Load<int>("jIntHighScore");
		}
	}

	
	private int screenShotCounter = 0;
	void Update()
	{
		// GetKey is true on every held frame, so holding V saves one numbered screenshot per frame
		// at four times screen size.
		if(Input.GetKey(KeyCode.V))
		{
			Application.CaptureScreenshot("Screenshot"+screenShotCounter+".png", 4);
			screenShotCounter++;
		}

		if(GameState == GAMESTATE.TUTORIAL_MENU)
		{
			int i = 0;
			while (i < Input.touchCount)
			{
				Touch t = Input.GetTouch(i);
				{
					// Any touch that ends during the tutorial, or the Space key, starts play.
					if(t.phase == TouchPhase.Ended)
					{
						TutorialClick();
					}
				}
				i++;
			}
			if(Input.GetKey(KeyCode.Space))
			{
				TutorialClick();
			}
		}
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{		
			// Escape doubles as the Android back button; the dialog's answer goes to
			// OnBackPressed.
			AndroidDialog d =  AndroidDialog.Create("Quit App","Are you sure you want to quit Mad Drift ?","Yes", "No");
			d.OnComplete += OnBackPressed;
		}
	}

	public GameObject	jHighScoreScript;
	private void OnBackPressed (AndroidDialogResult result) 
	{
		switch(result) 
		{
			case AndroidDialogResult.YES:
				Application.Quit();
			break;
			case AndroidDialogResult.NO:
			break;
		}	
	}
	
	
	public void TutorialEnabled()
	{
		StopSound(menuMusic, true);
		PlaySound(gameMusic, true, 1, 1);
		GameState = GAMESTATE.TUTORIAL_MENU;
		GamePlayMenu.SetActive(true);
		TutorialMenu.SetActive(true);
		GameOverMenu.SetActive(false);
	}
	public void TutorialClick()
	{
		TutorialMenu.SetActive(false);
		GameState = GAMESTATE.GAMEPLAY;
	}

	public void ActivateGameOverMenu()
	{
		// The count is not saved, so the video ad is requested only on the second game over of
		// each launch.
		numOfGamesPlayed = numOfGamesPlayed + 1;
		if(numOfGamesPlayed == 2)
		{
			gameObject.GetComponentInChildren<jAddsReader>().PlayVideoAddRenteMex();
		}
		
		PlaySound(menuMusic, true, 0.7f, 0.5f);
		// The score comes back from the label text that Car.UpdateScores writes, so that label
		// must hold a plain number.
		double fCurrentScore = double.Parse(currentScore.GetComponent<UILabel>().text);
		int    iCurrentScore = (int)fCurrentScore;
		
		HighestScore.GetComponent<UILabel>().text = "BEST "+iHighestScore.ToString();
		currentScoreReplayMenu.GetComponent<UILabel>().text = "SCORE "+iCurrentScore.ToString();
		// Only a strictly higher score is saved, shown and posted; a tie keeps the old best.
		if(iCurrentScore>iHighestScore)
		{
			Debug.Log(iCurrentScore);
			ES2.Save (iCurrentScore, "jIntHighScore");	
			HighestScore.GetComponent<UILabel>().text = "BEST "+iCurrentScore.ToString();
			jHighScoreScript.GetComponent<JHighScore>().PostScore(iCurrentScore);
			iHighestScore = iCurrentScore;
		}
		
		GameState = GAMESTATE.GAMEOVER;
		GameOverMenu.SetActive(true);
		GamePlayMenu.SetActive(false);
		// Sets the sound button sprite again to match the current mute flag.
		if(mute)
		{
			GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName="DesignHD_btn_snd_off";
		}
		else
		{
			GameObject.FindGameObjectWithTag("SoundButton").GetComponent<UISprite>().spriteName="DesignHD_btn_snd_on";
		}
	}

	
	/// <summary>
	/// The saved flag makes the next Start pass true to SetShowAdds, which keeps the ads off.
	/// </summary>
	public void	PurchasedNoAdds()
	{
		bPurchasedNoAdds = true;
		ES2.Save (bPurchasedNoAdds, "bPurchasedNoAdds");	
		
		Debug.Log("purchased");
		GetComponentInChildren<jAddsReader>().StopAllAdds();
	}
}
