using UnityEngine;

public class AudioManager : MonoBehaviour {

	//Set by GamePlayGlobal.PlaySound and StopSound
	public AudioSource audio;
	public bool playMusic = false;
	public bool stopMusic = false;
	public bool fade = false;
	public float maxVolume = 1;
	public float delay = 0;

	bool playing = false;
	bool stopping = false;
	float timeLeftToPlay;

	void Update () {
		//StopSound can come before any PlaySound
		if(audio == null)
		{
			audio = GetComponent<AudioSource>();
		}
		//A newer request cancels the one still running
		if(playMusic)
		{
			playMusic = false;
			stopping = false;
			playing = true;
			timeLeftToPlay = delay;
		}
		if(stopMusic)
		{
			stopMusic = false;
			playing = false;
			stopping = true;
		}

		if(playing)
		{
			timeLeftToPlay -= Time.deltaTime;
			if(timeLeftToPlay <= 0)
			{
				if(!audio.isPlaying)
				{
					audio.volume = fade ? 0 : maxVolume;
					audio.Play();
				}
				//Rise to the top volume in a second
				audio.volume = fade ? System.Math.Min(maxVolume, audio.volume + Time.deltaTime) : maxVolume;
				if(audio.volume >= maxVolume)
				{
					playing = false;
				}
			}
		}
		if(stopping)
		{
			audio.volume = fade ? audio.volume - Time.deltaTime : 0;
			if(audio.volume <= 0)
			{
				audio.volume = 0;
				audio.Stop();
				stopping = false;
			}
		}
	}
}
