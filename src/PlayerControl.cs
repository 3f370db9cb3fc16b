/*
 * Runs the player through one javelin throw in the phases Starting, Running, Aiming and Throwing,
 * held in currentThrowPhase. Touch buttons and keys only set flags; Update and FixedUpdate read
 * and clear them on their next pass. FixedUpdate turns alternating foot taps into physics impulses
 * and sets run speed, which drives the run animator. Update leaves Starting once that animator
 * speed is nonzero. A throw press enters Aiming, and the release gives the javelin a velocity from
 * run speed and superSkill. UpdateSuperSkill must run first for superSkill to count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerControl : Singleton<PlayerControl>
{
	[HideInInspector]
	public bool jump = false;
	/// <summary>
	/// Base step impulse, scaled by 0.017 and divided by (1 + speed/2) in FixedUpdate. At speed 0
	/// with perfect timing it gives about 6.2.
	/// </summary>
	public float moveForce = 365f;
	public float maxSpeed = 5f;
	/// <summary>
	/// Animator speed is horizontal velocity divided by this, so 5 m/s with 1 gives speed 5.
	/// </summary>
	public float runAnimationCycleMeters = 1f;
	[HideInInspector]
	public bool facingRight = true;
	private Transform groundCheck;
	/// <summary>
	/// Refreshed by a linecast every Update, and cleared after each step impulse so one landing
	/// allows only one push.
	/// </summary>
	private bool grounded;
	private Vector3 groundedPosition;
	/// <summary>
	/// Time of the last false-to-true ground change; steps are timed from it.
	/// </summary>
	private float groundedTime;
	/// <summary>
	/// Stays zero until the first accepted step, which starts the run timer. It also picks loud or
	/// silent step sounds.
	/// </summary>
	private float lastRunningSuccessTime;
	/// <summary>
	/// Also the zero point of the javelin swing while Starting.
	/// </summary>
	private float lastStepSoundPlayTime;
	
	public Animator runAnimator;
	public GameObject aimVisualization;
	public GameObject throwVisualization;
	public AudioClip[] loudStepSounds;
	public AudioClip[] silentStepSounds;
	public AudioClip[] slidingSounds;
	public AudioClip[] hyperThrowGrunts;
	public AudioClip[] superThrowGrunts;
	public AudioClip[] fairThrowGrunts;
	public AudioClip[] poorThrowGrunts;
	
	public JavelinController javelinPrefab;
	public JavelinController javelin;
	public GameObject javelinAttachPointRunning;
	public GameObject javelingAttachPointAiming;
	public GameObject throwStartLine;
	public GameObject throwLine;
	
	public tk2dUIItem rightStepButton;
	public tk2dUIItem leftStepButton;
	public tk2dUIItem throwButton;
	public tk2dSprite rightStepButtonSprite;
	public tk2dSprite leftStepButtonSprite;
	public tk2dSprite throwButtonSprite;
	/// <summary>
	/// These flags latch taps from the button callbacks so a tap between frames is not lost; the
	/// phase updates clear them once used.
	/// </summary>
	private bool throwButtonPressed = false;
	private bool throwButtonReleased = false;
	private bool rightStepButtonPressed = false;
	private bool leftStepButtonPressed = false;
	
	public enum Foot {Right, Left, Any};
	/// <summary>
	/// Any until the first step, then alternates; a tap with the other foot is ignored.
	/// </summary>
	private Foot nextEffortFoot = Foot.Any;
	
	private float runStartTime;
	private float currentRunSpeed;
	/// <summary>
	/// Signed x distance of the player from throwStartLine at the throw press; positive means past
	/// the line.
	/// </summary>
	private float throwAimError;
    /// <summary>
    /// Exponential average: 85% old value, 15% of the newest distance per second.
    /// </summary>
    private float weighedAvgRunSpeed;
    private float lastDP;
    private float lastDT;
	/// <summary>
	/// Strict lower bounds on throw speed, checked from the highest down to pick the grunt set.
	/// </summary>
	public float hyperThrowVelocityLimit = 33;
    public float superThrowVelocityLimit = 25;
    public float fairThrowVelocityLimit = 17.5f;
    private Vector3 posLastFrame;
    
	/// <summary>
	/// Javelin offset and time at the throw press; UpdateAiming slides it to zero over 0.15 s.
	/// </summary>
	private Vector3 javelinThrowPos;
	private float javelinThrowTime;

    /// <summary>
    /// Counted by UpdateSuperSkill only when Calc(alltimeBestResult, abrut) equals abrs.
    /// </summary>
    public float alltimeBestResult;
    public float abrut;
    public string abrs;
    
    /// <summary>
    /// Allocated with seven entries in Awake and matched by index with ssduts and ssds.
    /// </summary>
    public float[] superSkillDistances;
    public float[] ssduts;
    public string[] ssds;
    /// <summary>
    /// Written together with ssut and sss in UpdateSuperSkill; UpdateAiming scales throw speed by
    /// superSkill.
    /// </summary>
    public float superSkill;
    public float ssut;
    public string sss;
    
    private float lastRunSpeedLogTime;
    private GameObject gameMenuButton;
    
    /// <summary>
    /// Stays true until the runner first comes within 20 units of throwLine.
    /// </summary>
    private bool throwButtonGray = true;

    /// <summary>
    /// Screen position of the latest step tap, stored into runSuccessTaps when a step is accepted.
    /// </summary>
    private Vector2 lastStepButtonPressPosition = Vector2.zero;

    public enum ThrowPhase {Starting, Running, Aiming, Throwing};
    private ThrowPhase currentThrowPhase;

    public float GetCurrentRunSpeed()
    {
        return currentRunSpeed;
    }
    
    public ThrowPhase GetCurrentThrowPhase()
    {
        return currentThrowPhase;
    }
    
    public JavelinController GetJavelin()
    {
        return javelin;
    }
    
	/// <summary>
	/// Sets the animator speed to 0 so UpdateStarting keeps swinging the javelin until FixedUpdate
	/// first sees velocity.
	/// </summary>
	void Awake()
	{
        superSkillDistances = new float[7];
        ssduts = new float[7];
        ssds = new string[7];
		groundCheck = transform.Find("groundCheck");
		previousPosition = transform.position;
		lastStepSoundPlayTime = 0f;
		
		javelin = Instantiate(javelinPrefab) as JavelinController;
		javelin.transform.parent = javelinAttachPointRunning.transform;
		javelin.transform.localPosition = Vector3.zero;
		javelin.transform.localRotation = Quaternion.identity;
		
		runAnimator.speed = 0;
		
		throwButtonPressed = false;
		throwButtonReleased = false;
		rightStepButtonPressed = false;
		leftStepButtonPressed = false;
		
        posLastFrame = transform.position;
	}
	
	// Use this for initialization
	void Start()
	{
		StartCoroutine(InitializeSelf());
	}
	
	/// <summary>
	/// Polls one frame at a time, in this order, until each named button exists, then hooks the
	/// callbacks. Taps do nothing before this.
	/// </summary>
	private IEnumerator InitializeSelf()
	{
		while(GameObject.Find("RunRightFootButton") == null)
		{
			yield return true;
		}
        rightStepButton = GameObject.Find("RunRightFootButton").GetComponent<tk2dUIItem>();
		
		while(GameObject.Find("RunLeftFootButton") == null)
		{
			yield return true;
		}
        leftStepButton = GameObject.Find("RunLeftFootButton").GetComponent<tk2dUIItem>();
		
		while(GameObject.Find("ThrowButton") == null)
		{
			yield return true;
		}
        throwButton = GameObject.Find("ThrowButton").GetComponent<tk2dUIItem>();
		
		rightStepButtonSprite = rightStepButton.GetComponentInChildren<tk2dSprite>();
		leftStepButtonSprite = leftStepButton.GetComponentInChildren<tk2dSprite>();
		throwButtonSprite = throwButton.GetComponentInChildren<tk2dSprite>();
		
		throwButton.OnDown += OnThrowButtonDown;
		throwButton.OnRelease += OnThrowButtonReleased;
		
		rightStepButton.OnDown += OnRightStepButtonDown;
		leftStepButton.OnDown += OnLeftStepButtonDown;
		
		// The throw button starts gray; FixedUpdate enables it near throwLine.
		throwButtonSprite.color = Singleton<GameManager>.Instance.disabledButtonColor;
		throwButtonGray = true;
        
		while(GameObject.Find("GameMenuButton") == null)
		{
			yield return true;
		}
        // UpdateStarting needs this object when the run begins.
        gameMenuButton = GameObject.Find("GameMenuButton");
        
		// On the first throw only, both visualizations are shown and then hidden at the end of
		// that frame.
		if(Singleton<GameManager>.Instance.GetThrowNumber() == 0)
		{
			aimVisualization.SetActive(true);
			throwVisualization.SetActive(true);
			StartCoroutine(DisableCookingVisualizations());
		}
	}
	
	private IEnumerator DisableCookingVisualizations()
	{
		yield return new WaitForEndOfFrame();
		aimVisualization.SetActive(false);
		throwVisualization.SetActive(false);
	}
	
	private void OnThrowButtonDown()
	{
		// This is to make raycast toucher not stop working
		if(Singleton<GameManager>.Instance.adjustingControls)
		{
			return;
		}
		
		// Presses before the run starts are ignored, so no throw can be queued.
		if(currentThrowPhase == ThrowPhase.Starting)
		{
			return;
		}
		
		throwButtonPressed = true;
	}
	
	private void OnThrowButtonReleased()
	{
		// This is to make raycast toucher not stop working
		if(Singleton<GameManager>.Instance.adjustingControls)
		{
			return;
		}
		
		if(currentThrowPhase == ThrowPhase.Starting)
		{
			return;
		}
		
		throwButtonReleased = true;
	}
	
	private void OnRightStepButtonDown()
	{
		// This is to make raycast toucher not stop working
		if(Singleton<GameManager>.Instance.adjustingControls)
		{
			return;
		}
		
		rightStepButtonPressed = true;
        // Touch is read at the moment of the press.
        lastStepButtonPressPosition = rightStepButton.Touch.position;
	}
	
	private void OnLeftStepButtonDown()
	{
		// This is to make raycast toucher not stop working
		if(Singleton<GameManager>.Instance.adjustingControls)
		{
			return;
		}
		
		leftStepButtonPressed = true;
        lastStepButtonPressPosition = leftStepButton.Touch.position;
	}
    
    /// <summary>
    /// Adds alltimeBestResult and the seven distances, each only if positive and its stored string
    /// matches Calc. A mismatch sets GameManager.xiitor, sends an analytics event and leaves that
    /// value out. The total is then stamped with Time.time and its own Calc result.
    /// </summary>
    public void UpdateSuperSkill()
    {
        float n = 0;
        
        if(alltimeBestResult > 0)
        {
            if(Calc(alltimeBestResult, abrut) == abrs)
            {
                n += alltimeBestResult;
            }
            else
            {
                Singleton<GameManager>.Instance.xiitor = true;
                GA.API.Design.NewEvent("Cheat:Player:AlltimeBestResult", alltimeBestResult);
            }
        }
        
        for(int i=0;i<superSkillDistances.Length;i++)
        {
            if(superSkillDistances[i] > 0)
            {
                if(Calc(superSkillDistances[i], ssduts[i]) == ssds[i])
                {
                    n += superSkillDistances[i];
                }
                else
                {
                    Singleton<GameManager>.Instance.xiitor = true;
                    GA.API.Design.NewEvent("Cheat:Player:SuperSkillDistance", superSkillDistances[i]);
                }
            }
        }
        
        superSkill = n;
        ssut = Time.time;
        sss = Calc(n, ssut);
    }
    
    /// <summary>
    /// Builds a string from sum in two rounds (n = 0 and 1) and returns its SHA-1 through
    /// STools.sha1.
    /// </summary>
    public static string Calc(float sum, float var)
    {
        string res = string.Empty;
        
        for(int n=0;n<2;n++)
        {
            res += n + "BabsdSSuu" + (9 * n * sum) + "bache" + (sum - 91f + 10*n);
        }
        
        res = STools.sha1(res);
        
        return res;
    }

	void Update() 
	{
        // Frames are skipped while time is stopped.
        if(Time.deltaTime == 0)
        {
            return;
        }
        
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            // Before the run and with help closed, Escape opens the menu; otherwise it restarts.
            if(currentThrowPhase == ThrowPhase.Starting && !Singleton<GameManager>.Instance.IsHelpOn())
            {
                Singleton<GameManager>.Instance.EnableGameMenuWindow();
            }
            else
            {
                Singleton<GameManager>.Instance.RestartNow();
            }
        }

		bool groundedBefore = grounded;
		grounded = Physics2D.Linecast(transform.position, groundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
		// Only the landing edge records position and time; staying grounded leaves groundedTime
		// unchanged.
		if(grounded != groundedBefore && grounded)
		{
			groundedPosition = transform.position;
			groundedTime = Time.time;
		}

		if(currentThrowPhase == ThrowPhase.Starting)
		{
			UpdateStarting();
		}
		else if(currentThrowPhase == ThrowPhase.Running)
		{
			UpdateRunning();
		}
		else if(currentThrowPhase == ThrowPhase.Aiming)
		{
			UpdateAiming();
		}
	}
	
	void UpdateStarting()
	{
		if(runAnimator.speed == 0)
		{
			// Gives a triangle wave with a 2 s period: elapsed 0 gives t = 50 − 50 = 0 and angle
			// 10; elapsed 1 gives t = 0 − 50 = −50, phase 1 and angle 80.
			float t = (int)(((Time.time / 2) - (lastStepSoundPlayTime / 2) + 0.5f) * 100) % 100 - 50;
			float phase = Mathf.Abs(t) / 50;
			float javelinAngle = 10 + 70 * phase;
			javelin.transform.localEulerAngles = new Vector3(0, 0, javelinAngle);
            javelin.transform.localPosition = Vector3.zero;
		}
		else
		{
			// The angle held when the first step lands is stored in the throw record.
			currentThrowPhase = ThrowPhase.Running;
			throwButtonPressed = false;
			Singleton<GameManager>.Instance.GetCurrentThrowRecord().javelinAngle = javelin.transform.localEulerAngles.z;
            
            gameMenuButton.SetActive(false);
            Singleton<GameManager>.Instance.DisableHelpButtons();
        
			Singleton<GameManager>.Instance.EnableRestartButton();
			Singleton<GameManager>.Instance.restarted = false;
		}
	}
	
	void UpdateRunning()
	{
		// Steps sound 1.5 times per animation cycle; animator speed 4 gives one every 1/6 s.
		float speed = runAnimator.speed * 1.5f;
		if(speed > 0)
		{
			float secondsPerStepSoundPlay = 1 / speed;
			if((Time.time - lastStepSoundPlayTime > secondsPerStepSoundPlay) && 
				 grounded)
			{
				// Loud when a step was accepted within the last sound interval, silent otherwise.
				if(Time.time - lastRunningSuccessTime < secondsPerStepSoundPlay)
				{
					int soundToPlay = UnityEngine.Random.Range(0, loudStepSounds.Length);
					AudioSource.PlayClipAtPoint(loudStepSounds[soundToPlay], transform.position);
				}
				else
				{
					int soundToPlay = UnityEngine.Random.Range(0, silentStepSounds.Length);
					AudioSource.PlayClipAtPoint(silentStepSounds[soundToPlay], transform.position);
				}
				lastStepSoundPlayTime = Time.time;
			}
		}
		
		if (!Singleton<GameManager>.Instance.adjustingControls && (Input.GetKeyDown(KeyCode.Space) || throwButtonPressed))
		{
			throwButtonPressed = false;
			throwButtonSprite.color = Singleton<GameManager>.Instance.selectedButtonColor;
			throwAimError = transform.position.x - throwStartLine.transform.position.x;
			ThrowRecord record = Singleton<GameManager>.Instance.GetCurrentThrowRecord();
			record.aimError = throwAimError;
			
			// Reparenting keeps the world position, so localPosition becomes the offset from the
			// aiming point that UpdateAiming then slides to zero.
			javelin.transform.parent = javelingAttachPointAiming.transform;
			currentThrowPhase = ThrowPhase.Aiming;
			runAnimator.gameObject.SetActive(false);
			aimVisualization.gameObject.SetActive(true);
			
			int soundToPlay = Random.Range(0, slidingSounds.Length);
			// The slide sound loops until the release; UpdateAiming sets its volume from speed.
			GetComponent<AudioSource>().loop = true;
			GetComponent<AudioSource>().clip = slidingSounds[soundToPlay];
			GetComponent<AudioSource>().Play();
			
			javelinThrowPos = javelin.transform.localPosition;
			javelinThrowTime = Time.time;
		}
		else
		{
			javelin.transform.localPosition = Vector3.zero;
			// A release with no press, such as of a press held from before the run, must not end
			// the aiming to come at once.
			throwButtonReleased = false;
		}
		
        if(Time.time - lastRunSpeedLogTime > 0.1f)
        {
            lastRunSpeedLogTime = Time.time;
        }
	}
	
	void UpdateAiming()
	{
		// Volume follows speed up to 9: at 4.5 the volume is 0.5.
		GetComponent<AudioSource>().volume = Mathf.Min(1, rigidbody2D.velocity.magnitude / 9);
		
		if ((Input.GetKeyUp(KeyCode.Space) || throwButtonReleased) && !Singleton<GameManager>.Instance.adjustingControls)
		{
			throwButtonReleased = false;
			throwButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
			// The world x axis in javelin space with y negated gives the javelin's pointing
			// direction. At 45° it is (0.707, 0.707).
			Vector3 localVector3 = javelin.transform.InverseTransformDirection(Vector3.right);
			Vector2 throwDirection = new Vector2(localVector3.x, -localVector3.y).normalized;

            // Run speed 8 gives 1.5·8 + 12 = 24.
            Vector2 throwVelocity = (1.5f * currentRunSpeed + 12) * throwDirection;
            
            // Multiplier is 0.9 + 0.01·sqrt(superSkill/6.4). superSkill 640 gives 1.0, so 24 stays
            // 24 and falls in the fair band (above 17.5, not above 25).
            float s = superSkill/6.4f;
            s = Mathf.Sqrt(s) * 0.01f;
            
            throwVelocity *= 0.9f + s;
            
            ThrowRecord record = Singleton<GameManager>.Instance.GetCurrentThrowRecord();
			record.throwPosition = transform.position;
			record.throwJavelinPosition = javelin.transform.localPosition;
            record.throwJavelinVelocity = throwVelocity;
            record.throwRunSpeed = currentRunSpeed;
            record.weighedAvgRunSpeed = weighedAvgRunSpeed;
			// Detached before InitPhysics so the velocity applies to a free body.
			javelin.transform.parent = null;
			javelin.InitPhysics();
			javelin.gameObject.rigidbody2D.velocity = throwVelocity;
            javelin.SetThrowAimError(throwAimError);
			
            float throwVelocityMagnitude = throwVelocity.magnitude;
            
			// The player stops at the release.
			rigidbody2D.velocity = Vector2.zero;
			
			currentThrowPhase = ThrowPhase.Throwing;
			aimVisualization.gameObject.SetActive(false);
			throwVisualization.gameObject.SetActive(true);
			
			GetComponent<AudioSource>().Stop();
			
            GA.API.Design.NewEvent("Throw:Start", throwAimError);
			
			HideTouchControlButtons();
            
            if(throwVelocityMagnitude > hyperThrowVelocityLimit)
            {
				AudioSource.PlayClipAtPoint(STools.RandomSelect(hyperThrowGrunts), transform.position);
            }
            else if(throwVelocityMagnitude > superThrowVelocityLimit)
            {
				AudioSource.PlayClipAtPoint(STools.RandomSelect(superThrowGrunts), transform.position);
            }
            else if(throwVelocityMagnitude > fairThrowVelocityLimit)
            {
				AudioSource.PlayClipAtPoint(STools.RandomSelect(fairThrowGrunts), transform.position);
            }
            else
            {
				AudioSource.PlayClipAtPoint(STools.RandomSelect(poorThrowGrunts), transform.position);
            }
		}
		else
		{
			// Clamped so the slide ends at the aiming point after 0.15 s.
			float animationTime = 0.15f;
			float lerp = ((Time.time - javelinThrowTime) / animationTime);
			if(lerp > 1)
			{
				lerp = 1;
			}
			javelin.transform.localPosition = Vector3.Lerp(javelinThrowPos, Vector3.zero, lerp);
		}
	}
	
	/// <summary>
	/// Also disables the help buttons through GameManager.
	/// </summary>
	public void HideTouchControlButtons()
	{
		rightStepButton.gameObject.SetActive(false);
		leftStepButton.gameObject.SetActive(false);
		throwButton.gameObject.SetActive(false);
        
        Singleton<GameManager>.Instance.DisableHelpButtons();
	}
	
	/// <summary>
	/// Reactivates the three buttons and resets all their colors to enabled.
	/// </summary>
	public void ShowTouchControlButtons()
	{
		rightStepButton.gameObject.SetActive(true);
		leftStepButton.gameObject.SetActive(true);
		throwButton.gameObject.SetActive(true);
		
		throwButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
		rightStepButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
		leftStepButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
	}

    /// <summary>
    /// Set in Awake and then after each physics step while running.
    /// </summary>
    private Vector3 previousPosition;
	/// <summary>
	/// Keyboard axis input is replaced by latched taps; if both taps came in one step, right wins,
	/// as it is checked last.
	/// </summary>
	void FixedUpdate()
	{
		float moveHorizontal = Input.GetAxis("Horizontal");
		float timeDelta = Time.deltaTime;
		float dp = transform.position.x - previousPosition.x;
        float value = 0;
		
		if(leftStepButtonPressed)
		{
			moveHorizontal = -1;
			leftStepButtonPressed = false;
		}
		if(rightStepButtonPressed)
		{
			moveHorizontal = 1;
			rightStepButtonPressed = false;
		}
        
        if(Singleton<GameManager>.Instance.adjustingControls)
        {
            moveHorizontal = 0;
        }
        
		if((currentThrowPhase == ThrowPhase.Running) || (currentThrowPhase == ThrowPhase.Starting))
		{
			if(timeDelta > 0)
			{
                // Run speed is the rigidbody's x velocity; in Starting and Running it drives the
                // animator and feeds the step divisor.
                value = rigidbody2D.velocity.x;
				currentRunSpeed = value;
                lastDP = dp;
                lastDT = timeDelta;
				runAnimator.speed = value / runAnimationCycleMeters;
				previousPosition = transform.position;
                // Example: average 0, moved 0.1 in 0.02 s, so the sample is 5 and the average
                // becomes 0.75.
                weighedAvgRunSpeed = 0.85f * weighedAvgRunSpeed + 0.15f * ((transform.position - posLastFrame).magnitude / Time.deltaTime);
                posLastFrame = transform.position;
			}
			
            // The throw button turns to the enabled color once, within 20 units of throwLine.
            float greenDistance = 20;
			if(Mathf.Abs(throwLine.transform.position.x - transform.position.x) < greenDistance && throwButtonGray)
			{
				throwButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
				throwButtonGray = false;
			}
			
			// A fresh local each step: a tap starts a step only if its foot matches nextEffortFoot
			// or any foot is allowed.
			float stepStart = 0;
			if(stepStart == 0 && (moveHorizontal != 0))
			{
				if(nextEffortFoot == Foot.Any)
				{
					stepStart = Time.time;
				}
				else if(nextEffortFoot == Foot.Left && moveHorizontal < 0)
				{
					stepStart = Time.time;
				}
				else if(nextEffortFoot == Foot.Right && moveHorizontal > 0)
				{
					stepStart = Time.time;
				}
			}
			if(stepStart != 0)
			{
				// Taps in the air are dropped, since their flags were already cleared.
				if(grounded)
				{
					if(timeDelta > 0)
					{
						// Waiting after landing tilts the push forward and weakens it. At 0.2 s
						// and speed 4: direction (0.923, 0.385), multiplier 0.8, 365·0.8/3·0.017 ≈
						// 1.65, so the impulse is about (1.53, 0.64).
						float timeSinceLanding = stepStart - groundedTime;
						Vector2 forceVector = new Vector2(1 + timeSinceLanding, 0.5f);
						if(forceVector.x < 0)
						{
							forceVector.x = 0;
						}
						float forceMultiplier = 1 - Mathf.Abs(timeSinceLanding);
						// Late steps still get 30% of full force.
						if(forceMultiplier < 0.3f)
						{
							forceMultiplier = 0.3f;
						}
						Vector2 force = forceVector.normalized * forceMultiplier * moveForce / (1f + value / 2f);
						
						force = 0.017f * force;
						rigidbody2D.AddForce(force, ForceMode2D.Impulse);
						
						// The first step sets the opposite foot as next; button colors show which
						// foot is expected.
						if(nextEffortFoot == Foot.Any)
						{
							if(moveHorizontal < 0)
							{
								nextEffortFoot = Foot.Right;
								rightStepButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
								leftStepButtonSprite.color = Singleton<GameManager>.Instance.disabledButtonColor;
							}
							else
							{
								nextEffortFoot = Foot.Left;
								rightStepButtonSprite.color = Singleton<GameManager>.Instance.disabledButtonColor;
								leftStepButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
							}
						}
						else if(nextEffortFoot == Foot.Left)
						{
							nextEffortFoot = Foot.Right;
							rightStepButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
							leftStepButtonSprite.color = Singleton<GameManager>.Instance.disabledButtonColor;
						}
						else
						{
							nextEffortFoot = Foot.Left;
							rightStepButtonSprite.color = Singleton<GameManager>.Instance.disabledButtonColor;
							leftStepButtonSprite.color = Singleton<GameManager>.Instance.enabledButtonColor;
						}

						// No further impulse until Update's linecast finds ground again.
						grounded = false;
						
						// The first step starts the run clock; later steps log the tap position
						// under seconds since that start.
						if(lastRunningSuccessTime == 0)
						{
							runStartTime = Time.time;
						}
						else
						{
							Singleton<GameManager>.Instance.GetCurrentThrowRecord().runSuccessTaps[Time.time - runStartTime] = lastStepButtonPressPosition;
						}
						
    					lastRunningSuccessTime = stepStart;
						stepStart = 0;
					}
				}
			}
		}
    }

	/// <summary>
	/// Mirrors the sprite by negating the x scale and toggles facingRight.
	/// </summary>
	void Flip()
	{
		facingRight = !facingRight;
		Vector3 theScale = transform.localScale;
		theScale.x *= -1;
		transform.localScale = theScale;
	}
}
