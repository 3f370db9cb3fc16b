/*
 * Drives a thrown javelin in flight. InitPhysics turns gravity on and sets it flying. From then
 * on, each physics step points it along its velocity, bent by an aim error that SetThrowAimError
 * clamps to [-2, 2] and that shrinks by 5% per step. The error also adds sideways force and drag.
 * When the tip or tail drops below y = 0, the javelin is set on the ground, frozen, and plays a
 * random thud. It then records the landing time and a hash of the score and hands off to
 * GameManager: a reload in help mode, or the result window otherwise.
 */
using UnityEngine;
using System.Security.Cryptography;

public class JavelinController : MonoBehaviour {
	
	public Transform tip;
	public Transform tail;
	
	public GameObject directionPointer;

	public AudioClip[] thudSounds;

	private float throwAimError = 0.0f;
	
	private bool flying = false;

	public float landedTime = 0;

	public string rs;
	
	private float lastPrintSpeedTime;
	private Vector2 lastPosition;

	void Awake() {
		directionPointer.SetActive(false);
	}
		
	public bool IsFlying() {
		return flying;
	}
	
	public void SetThrowAimError(float error) {
		this.throwAimError = error;
		
		if(throwAimError < -2.0f) { throwAimError = -2.0f; }
		if(throwAimError > 2.0f) { throwAimError = 2.0f; }
	}
	
	void FixedUpdate() {
		
		if(!flying) { return; }

		// Errors smaller than 0.1 are set to zero, so the decay ends instead of shrinking forever.
		if(Mathf.Abs(throwAimError) < 0.1f) {
			this.throwAimError = 0.0f;	
		}

		Vector2 throwDir = rigidbody2D.velocity;
		throwDir = throwDir.normalized;
		
		// A negative error tilts the direction up by its full size, a positive one tilts it down
		// by 1/2.5 of its size; -1 adds 1 to y, while 1 subtracts 0.4.
		if(throwAimError < 0.0f) {
			throwDir.y -= (throwAimError);
		}
		else {
			throwDir.y -= (throwAimError / 2.5f);
		}
		
		Quaternion throwAngle = Quaternion.LookRotation(throwDir, Vector3.up);
		throwAngle.y = 0;
		transform.rotation = throwAngle;
		
		Vector2 right = transform.TransformDirection(Vector3.right);
		float dif = Vector2.Angle(right, rigidbody2D.velocity);
		
		// The force grows with the angle between the javelin's facing and its velocity and with
		// its speed. It points down when the error is positive and up otherwise, including at
		// zero.
		float difDirection = throwAimError > 0.0f ? 1.0f : -1.0f;
		
		Vector2 addForce = new Vector2(0, -0.01f) * dif * rigidbody2D.velocity.magnitude * difDirection;
		rigidbody2D.AddForce(addForce);
		rigidbody2D.drag = Mathf.Abs(throwAimError) * 0.15f;
		
		// Decreases aimError each update. Aim error fix speed.
		throwAimError = 0.95f * throwAimError;
		
		if(tip.position.y < 0 || tail.position.y < 0) {
			
			// The lower of tip and tail is raised to y = 0 by shifting the whole javelin, so it
			// rests on the ground.
			Transform point = tip.position.y <= tail.position.y ? tip : tail;
			
			transform.position = new Vector3(transform.position.x, 
					transform.position.y - point.position.y, transform.position.z);
			
			rigidbody2D.isKinematic = true;
			flying = false;
			
			int soundNum = UnityEngine.Random.Range(0, thudSounds.Length);
			AudioSource.PlayClipAtPoint(thudSounds[soundNum], transform.position);
			
			float finalScore = Singleton<Score>.Instance.score;
			GA.API.Design.NewEvent("Throw:Landed", finalScore);

			landedTime = Time.time;
			rs = Calc(finalScore, landedTime);
			
			if(Singleton<GameManager>.Instance.IsHelpOn()) {
				StartCoroutine(Singleton<GameManager>.Instance.ReloadGame( false ));
			}
			else {
				Singleton<GameManager>.Instance.DelayedEnableResultWindow();
				Singleton<GameManager>.Instance.DisableRestartButton();
			}
		}
		
		if(Time.time - lastPrintSpeedTime > 1.0f && Time.deltaTime > 0.0f) {
			
			Vector2 change = (Vector2)transform.position - lastPosition;
			float speed = change.magnitude / Time.deltaTime;
			
			lastPrintSpeedTime = Time.time;
		}
		
		lastPosition = transform.position;
	}

	/// <summary>
	/// Joins three rounds of text mixing the whole-number time, the round index and values derived
	/// from sum, then returns STools.sha1 of the result.
	/// </summary>
	public string Calc(float sum, float var) {
		string handshake = string.Empty;
		for (int i = 0; i < 3; i++)
		{
			handshake = handshake + "04" + (int)var + "jkdf" + i + "byuu" + (3 * i * sum) + "EDI" + (sum - 73547f + 10 * i) + var;
		}

		return STools.sha1(handshake);
	}
	
	void OnEnable() {
		
		lastPosition = transform.position;
	}
	
	/// <summary>
	/// Must be called to start flight; FixedUpdate does nothing until flying is set.
	/// </summary>
	public void InitPhysics() {
		rigidbody2D.gravityScale = 1.0f;
		flying = true;
	}
}
