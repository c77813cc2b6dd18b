using UnityEngine;

public class GamePlay : MonoBehaviour {

	public GameObject GameCommonGlobalObject;

	//Called by Car.ResetGame two seconds after the crash
	public void Reset()
	{
		GameCommonGlobalObject.GetComponent<GamePlayGlobal>().ActivateGameOverMenu();
	}
}
