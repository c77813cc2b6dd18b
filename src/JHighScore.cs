using UnityEngine;
using System.Collections.Generic;

//The games service behind the achievements and the leaderboard needs a sign-in and is not rebuilt: each call says what it did
public class JHighScore : MonoBehaviour {

	public List<int> unlockedAchievements = new List<int>();

	public void SubmitAchievements(int achievement)
	{
		if(!unlockedAchievements.Contains(achievement))
		{
			unlockedAchievements.Add(achievement);
			Debug.Log("Achievement "+achievement+" unlocked");
		}
	}

	public void PostScore(int score)
	{
		Debug.Log("Score "+score+" posted");
	}
}
