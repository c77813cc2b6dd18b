/*
 * Drives a rigidbody car forward at a fixed speed while the shared state in GamePlayGlobal is
 * GAMEPLAY. It steers from the A/D keys or from touches on the left or right half of the screen,
 * drops skid sprites while the car is slow, and writes z distance as the score. Update turns
 * touches into the left/right flags that FixedUpdate reads; the score label is also updated during
 * TUTORIAL_MENU. A tagged collision, or leaving the x range -110..110, calls
 * CollidedWithSomething, which freezes the body, plays the crash sound and invokes ResetGame two
 * seconds later. ResetGame puts the car back and reruns Start to spawn a new render model.
 */
using UnityEngine;

public class Car : MonoBehaviour {

	public GameObject GameCommonGlobalObject;
	public GameObject ParticleCar;
	public GameObject gamePlay;

    /// <summary>
    /// Countdown read by skidMarks; it drops every physics step, and a new skid segment spawns when
    /// it is at or below zero.
    /// </summary>
    float timeLeftForNextSkid;

    /// <summary>
    /// Set when forward speed falls under 30, and cleared once more than 0.5 s has been spent above
    /// 30.
    /// </summary>
    bool creatingSkids = false;
    public GameObject skidSprite;

    public Rigidbody rb;
    /// <summary>
    /// Only the y component is written, as the yaw rate in degrees per second for the current turn.
    /// </summary>
    public Vector3 eulerAngleVelocity;
    Vector3 localVel;
    float skidTimer;

    /// <summary>
    /// Most recent skid sprite, kept hidden until the next one exists so it can be aimed at it.
    /// </summary>
    GameObject lastSkid;

    //Flag for game over
    bool GameOverMode = false;

    public GameObject carRenderPrefab;
    public GameObject carRenderObject;


    /// <summary>
    /// Turn rates in degrees per second; each starts at 150, ramps to 270 while its side is held,
    /// and drops back to 150 on release.
    /// </summary>
    private float leftRotationSpeed = 150;
    private float rightRotationSpeed = 150;
    bool left = false;
    bool right = false;

    public GameObject backLine;

	// Use this for initialization
	void Start () {
		// ResetGame calls Start again, so clearing this lets the distance-50 check count once per
		// run.
		BfiftyCounter = false;
		
		//Setup Car Rigid Body
		rb.isKinematic = false;

		// A fresh visual model is made a child of the car; ResetGame destroys the previous one
		// before calling Start.
		carRenderObject = (GameObject)Instantiate(carRenderPrefab, carRenderPrefab.transform.position, transform.rotation);
		carRenderObject.transform.parent = transform;
        carRenderObject.transform.position = Vector3.zero;
        carRenderObject.transform.Rotate(0, 180, 0);
	}

    private void Update()
    {
        // Touches are read per frame here and kept in the left/right flags for FixedUpdate to
        // apply.
        if (GamePlayGlobal.GameState == GamePlayGlobal.GAMESTATE.GAMEPLAY|| GamePlayGlobal.GameState == GamePlayGlobal.GAMESTATE.TUTORIAL_MENU){
			int i = 0;
			while (i < Input.touchCount)
			{
				 Touch t = Input.GetTouch(i);
				 {
					 if(t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
					 {
						 // Screen.width/2 uses integer division (width 1081 gives 540), and a
						 // touch exactly on that x sets neither flag.
						 if(t.position.x < Screen.width/2){
							left = true;
						 }
						 if(t.position.x > Screen.width/2){
							right = true;
						 }
					 }
					 // Any ending touch clears both flags; a finger still held sets its flag again
					 // on the next frame.
					 if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					 {
						left = false;
						right = false;
					 }
				 }
				 i++;
			 }
			 
			 // Leaving the x band counts as a crash, the same as hitting an obstacle.
			 if( transform.position.x < -110 || transform.position.x > 110)
			 {
			 	CollidedWithSomething();
			 }
		}
    }
	
	/// <summary>
	/// Counts runs that reached distance 50; BfiftyCounter keeps one run from counting on every
	/// step it stays at 50.
	/// </summary>
	int fiftyCounter = 0;
	bool BfiftyCounter = false;
	void UpdateScores()
	{
		// Distance is z/100 truncated toward zero, so z = 4567 gives 45.67 and then 45.
		float fDistance = transform.position.z/100;
		int   iDistance = (int)fDistance;
		GameCommonGlobalObject.GetComponent<GamePlayGlobal>().currentScore.GetComponent<UILabel>().text = iDistance.ToString();
		
		// Each check runs on every step the distance equals its value, and a value the truncated
		// distance skips over is never matched.
		if(iDistance == 20)
		{
			GameObject.Find("HighScoreManager").GetComponent<JHighScore>().SubmitAchievements(1);
		}
		if(iDistance == 40)
		{
			GameObject.Find("HighScoreManager").GetComponent<JHighScore>().SubmitAchievements(3);
		}
		if(iDistance == 50 && BfiftyCounter == false)
		{
			fiftyCounter++;
			BfiftyCounter = true;
			// On the fifth run that reaches 50, achievement 5 is submitted and the count starts
			// again from 0.
			if(fiftyCounter >= 5)
			{
				GameObject.Find("HighScoreManager").GetComponent<JHighScore>().SubmitAchievements(5);
				fiftyCounter = 0;
			}
		}
		if(iDistance == 60)
		{
			GameObject.Find("HighScoreManager").GetComponent<JHighScore>().SubmitAchievements(4);
		}
		if(iDistance == 100)
		{
			GameObject.Find("HighScoreManager").GetComponent<JHighScore>().SubmitAchievements(2);
		}
		
	}
	
    void FixedUpdate()
    {
		// In the tutorial only the label is refreshed; the car does not move until TutorialClick
		// sets GAMEPLAY.
		if(GamePlayGlobal.GameState == GamePlayGlobal.GAMESTATE.TUTORIAL_MENU){UpdateScores();}
        if (GamePlayGlobal.GameState == GamePlayGlobal.GAMESTATE.GAMEPLAY)
        {
            // ResetGame enables the particle object again for the next run.
            if (ParticleCar) { ParticleCar.SetActive(false); }

			UpdateScores();

            if (!GameOverMode)//Don't move the car if the game is over
            {         
                // Moves 75 units per second along the car's facing, so 1.5 units per step with a
                // 0.02 s fixed step.
                rb.MovePosition(transform.position + transform.forward * 75f * Time.fixedDeltaTime);

                localVel = transform.InverseTransformDirection(rb.velocity);

                if (localVel.z < 60 || localVel.z < -60)
                {
                    rb.AddForce(transform.forward * 1400f * Time.fixedDeltaTime);
                }

                if (Input.GetKey(KeyCode.A) || left == true)
                {
                    // Ramps by 200 degrees per second each second, so 150 reaches the 270 cap
                    // after 0.6 s held.
                    leftRotationSpeed += 200 * Time.fixedDeltaTime;
                    if (leftRotationSpeed >= 270)
                    {
                        leftRotationSpeed = 270;
                    }
                    // A negative yaw rate turns left; it is scaled by the step, so 150 gives 3
                    // degrees per 0.02 s step.
                    eulerAngleVelocity.y = -leftRotationSpeed;
                    Quaternion deltaRotation = Quaternion.Euler(eulerAngleVelocity*Time.fixedDeltaTime);
                    rb.MoveRotation(rb.rotation * deltaRotation);
                }
                else
                {
                    leftRotationSpeed = 150;
                }
                if (Input.GetKey(KeyCode.D) || right == true)
                {
                    rightRotationSpeed += 200 * Time.fixedDeltaTime;
                    if (rightRotationSpeed >= 270)
                    {
                        rightRotationSpeed = 270;
                    }
                    eulerAngleVelocity.y = rightRotationSpeed;
                    Quaternion deltaRotation = Quaternion.Euler(eulerAngleVelocity*Time.fixedDeltaTime);
                    rb.MoveRotation(rb.rotation * deltaRotation);
                }
                else
                {
                    rightRotationSpeed = 150;
                }

                // A speed of exactly 30 neither starts skidding nor adds to skidTimer, which is
                // only reset after passing 0.5 s.
                if (localVel.z < 30f) { creatingSkids = true; }
                if (localVel.z > 30f && creatingSkids == true) 
                {
                    skidTimer += Time.fixedDeltaTime;

                    if (skidTimer > 0.50f)
                    {
                        creatingSkids = false;
                        skidTimer = 0f;
                    }
                }
                

                if (creatingSkids == true) { skidMarks(); }
                timeLeftForNextSkid -= Time.fixedDeltaTime;

                // The back line follows 70 units behind the car only while world z velocity is not
                // negative.
                if (rb.velocity.z < 0) { } else
                {
                   backLine.transform.position = new Vector3(0, -1, transform.position.z-70);
                }
            }
        }
    }

    void skidMarks()
    {
        if (timeLeftForNextSkid <= 0)//here we create the first part of the skidmarks
        {
            // The new segment stays hidden until the next one is placed, because it must be
            // pointed at that next segment to join the trail.
            GameObject clone = (GameObject)Instantiate(skidSprite, new Vector3(gameObject.transform.position.x, 0.02f, gameObject.transform.position.z), gameObject.transform.rotation);
            clone.GetComponent<Renderer>().enabled = false;
            if (lastSkid != null)//here we create the past part of the skidmarks, needed because of the mesh connections
            {
                lastSkid.GetComponent<Renderer>().enabled = true;
                lastSkid.transform.LookAt(clone.transform.position);
                lastSkid.transform.Rotate(90, 0, 0);
                lastSkid.SetActive(true);
            }
            lastSkid = clone;

            timeLeftForNextSkid = 0.000f; //change this to adjust skid timing.
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Only these three tag strings end the run; other contacts are left to physics.
        if (collision.gameObject.tag == "Obsticle" || collision.gameObject.tag == "Wall" || collision.gameObject.tag == "Finish")
        {
            CollidedWithSomething();
        }
    }

    void  CollidedWithSomething() {
		// Repeated contacts or the per-frame x check call this many times; the flag makes only the
		// first one act until ResetGame.
		if(!GameOverMode)
		{
			GameCommonGlobalObject.GetComponent<GamePlayGlobal>().StopSound(GameCommonGlobalObject.GetComponent<GamePlayGlobal>().gameMusic, true);
			GameCommonGlobalObject.GetComponent<GamePlayGlobal>().PlaySound(GameCommonGlobalObject.GetComponent<GamePlayGlobal>().crashSFX, false, 1, 0);
			
	        carRenderObject.GetComponentInChildren<BrakeObject>().Brake();
			
			// Kinematic stops physics from moving the car further, and the zeroed velocities drop
			// any motion it still had.
			rb.isKinematic = true;
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
			if(!GameOverMode)
			{
				// Invoke finds the method by this name string, so renaming ResetGame breaks the
				// delayed reset.
				Invoke("ResetGame", 2);
			}
			GameOverMode = true;
		}
	}
	
	/// <summary>
	/// The body stays kinematic until Start, called at the end, turns physics back on.
	/// </summary>
	public void ResetGame()
	{
		ParticleCar.SetActive(true);

		gamePlay.GetComponent<GamePlay>().Reset();
		transform.rotation = Quaternion.identity;
		transform.position = new Vector3(0, 1.77f, 0);

		rb.velocity = Vector3.zero;

		GameOverMode = false;
		lastSkid = null;
		backLine.transform.position = new Vector3(0, 4, transform.position.z-70);
      	// Destroy takes effect at the end of the frame, while the Start call below spawns the
      	// replacement at once.
      	Destroy(carRenderObject);
		Start();
	}

}
