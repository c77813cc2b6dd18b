using UnityEngine;

//On the brake lights of the car's body
public class BrakeObject : MonoBehaviour {

	public void Brake()
	{
		GetComponent<Renderer>().enabled = true;
	}
}
