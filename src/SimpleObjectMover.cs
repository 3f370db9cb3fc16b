/*
 * Animates a transform's local position around a hover center and layers looping curve offsets for
 * X, Y, rotation and scale on top. The hover center either drifts at a constant speed or eases
 * toward a target over a set time. Awake fixes the base scale and scale cycle, Start captures the
 * hover center and picks random cycle lengths, and OnEnable restarts every cycle from the enable
 * time. FixedUpdate writes the position from the hover center each step, so code that moves the
 * object directly must call UpdateHoverCenterPosition or be snapped back.
 */
using UnityEngine;

/*
Sends SendMessage OnHoverTargetReached to parent gameObject when target is reached.
Hovering and scaling must be done in local coordinates (for simplicity), but moving to a (global) target position is done in global coordinates.
*/

public class SimpleObjectMover : MonoBehaviour {

	public AnimationCurve hoverXPositionOverTime;
	public AnimationCurve hoverYPositionOverTime;
	public AnimationCurve hoverRotationOverTime;
	public AnimationCurve scaleOverTime;
	
	public float hoverAnimationXSecondsMax;
	public float hoverAnimationXSecondsMin;
	public float hoverAnimationYSecondsMax;
	public float hoverAnimationYSecondsMin;
	public float hoverAnimationRSecondsMax;
	public float hoverAnimationRSecondsMin;
	
	public float scaleAnimationSecondsMin;
	public float scaleAnimationSecondsMax;

	public bool syncHoverAnimPhases = false;
	
	public bool startHoverAnimFromRandomPhase;

	/// <summary>
	/// A zero value means no target, so the exact origin cannot be chosen as a target.
	/// </summary>
	public Vector2 hoverTargetPosition = Vector2.zero;
	public float targetHoverTime = 1f;
	/// <summary>
	/// Units per second added to the hover center when no target is set; while targeting it is
	/// rewritten each step from the eased move.
	/// </summary>
	public Vector2 speed = Vector2.zero;
	
	public void Reset() {
		speed = Vector2.zero;
		hoverTargetPosition = Vector2.zero;
	}

	private Vector2 hoverCenterPosition;
	private float hoverCenterRotation;

	private Vector3 originalScale;

	private float currentTargetingSpeed = 0f;

	// Animation is always based off of hoverCenterPosition
	private float hoverAnimationPhaseX = 0f;
	private float hoverAnimationPhaseY = 0f;
	private float hoverAnimationPhaseR = 0f;
	private float hoverAnimationLengthX = 0f;
	private float hoverAnimationLengthY = 0f;
	private float hoverAnimationLengthR = 0f;
	private float hoverAnimationRandomStartPhaseX = 0f;
	private float hoverAnimationRandomStartPhaseY = 0f;
	
	private float scaleAnimationLength = 0f;
	private float scaleAnimationPhase = 0f;
	
	private float enableTime;
	
	private float targetHoverStartTime = 0f;
	
	public Vector2 hoverVectorMoving = Vector2.zero; // hover vector when object is moving
	public Vector2 hoverVectorStationary =  Vector2.zero; // hover vector when object is not moving
	
	private Vector2 currentlyUsedHoverVector;
	
	public void UpdateHoverCenterPosition() {
		hoverCenterPosition = this.transform.localPosition;
		// Stores the raw z component of the local rotation quaternion, not an angle;
		// UpdateRotation adds the curve value to it.
		hoverCenterRotation = this.transform.localRotation.z;
	}

	void Awake() {
		originalScale = this.transform.localScale;
		
		enableTime = Time.time;
		
		// The scale cycle only exists when a maximum is set; applying it here already gives the
		// first frame the curve's scale.
		if(scaleAnimationSecondsMax > 0) {
			scaleAnimationLength = Random.Range(scaleAnimationSecondsMin, scaleAnimationSecondsMax);
		}
		if(scaleAnimationLength > 0) {
			UpdateScale();
		}
	}
	
	// Use this for initialization
	void Start () {
		
		UpdateHoverCenterPosition();
		
		// Hover cycle lengths are chosen only when some hover vector is non-zero; otherwise the
		// X/Y offset block in FixedUpdate stays off.
		if((hoverVectorMoving.magnitude != 0 || hoverVectorStationary.magnitude != 0))  {
			hoverAnimationLengthX = Random.Range(hoverAnimationXSecondsMin, hoverAnimationXSecondsMax);
			hoverAnimationLengthY = Random.Range(hoverAnimationYSecondsMin, hoverAnimationYSecondsMax);
			if(startHoverAnimFromRandomPhase) {
				hoverAnimationRandomStartPhaseX = Random.Range(0, hoverAnimationLengthX);
				hoverAnimationRandomStartPhaseY = Random.Range(0, hoverAnimationLengthY);
			}
			
			currentlyUsedHoverVector = hoverVectorStationary;
		}
		if(hoverAnimationRSecondsMax > 0)
			hoverAnimationLengthR = Random.Range(hoverAnimationRSecondsMin, hoverAnimationRSecondsMax);
	}
	
	void OnEnable() {
		enableTime = Time.time;
		targetHoverStartTime = 0f;
		{
			hoverAnimationPhaseX = 0f;
			hoverAnimationPhaseY = 0f;
			hoverAnimationPhaseR = 0f;
		}
		scaleAnimationPhase = 0f;
		
		
		// On the first enable this runs before Start, which then sets the stationary vector again.
		if(speed != Vector2.zero) {
			currentlyUsedHoverVector = hoverVectorMoving;
		} else {
			currentlyUsedHoverVector = hoverVectorStationary;
		}
		
		if(scaleAnimationLength > 0)
			UpdateScale();
	}
	
	void FixedUpdate () {
		
		bool reachedTarget = false;
		
		/* Move */
		if(hoverTargetPosition != Vector2.zero) {
			
			if(targetHoverStartTime == 0)
				targetHoverStartTime = Time.time;
				
			Vector2 target = hoverTargetPosition;
			Vector2 displacement = target - hoverCenterPosition;
			
			float moveDistance;
			
			float distance = displacement.magnitude;
			// Time left until the target should be reached; it shrinks each step and goes negative
			// once targetHoverTime has passed.
			float reachTime = (targetHoverTime - (Time.time - targetHoverStartTime));
			
			// The damped value is the distance to move this step, taken along the displacement.
			moveDistance = Mathf.SmoothDamp(0, distance, ref currentTargetingSpeed, reachTime );
			
			Vector2 addVelocity = moveDistance * displacement.normalized;
			
			if(Time.deltaTime > 0)
				speed = addVelocity / Time.deltaTime;

			hoverCenterPosition +=addVelocity;
			
			// Reached within about 0.22 units (squared 0.05); clearing the target and speed sends
			// the next step into the constant-speed branch with zero speed.
			if((hoverTargetPosition - hoverCenterPosition).sqrMagnitude < 0.05f) {
				
				hoverTargetPosition = Vector2.zero;
				speed = Vector2.zero;
				reachedTarget = true;
				targetHoverStartTime = 0;
			}
		}
		else {
			hoverCenterPosition +=speed * Time.deltaTime;
		}

		float hoverMoveX = hoverCenterPosition.x;
		float hoverMoveY = hoverCenterPosition.y;
		
		if(hoverAnimationLengthX != 0 || hoverAnimationLengthY != 0) {
			// Elapsed time plus the random start, wrapped into one cycle and scaled to 0..1: with
			// a 2 second cycle, 5 seconds gives nfmod 1 and phase 0.5.
			hoverAnimationPhaseX =  nfmod((Time.time+hoverAnimationRandomStartPhaseX-enableTime), hoverAnimationLengthX) / hoverAnimationLengthX;
			if(syncHoverAnimPhases) {
				hoverAnimationPhaseY = hoverAnimationPhaseX;
			} else {
				hoverAnimationPhaseY =  nfmod((Time.time+hoverAnimationRandomStartPhaseY-enableTime), hoverAnimationLengthY) / hoverAnimationLengthY;
			}
			
			hoverMoveX += currentlyUsedHoverVector.x * hoverXPositionOverTime.Evaluate(hoverAnimationPhaseX);
			hoverMoveY += currentlyUsedHoverVector.y * hoverYPositionOverTime.Evaluate(hoverAnimationPhaseY);
			
			// is speed greater than zero (after smoothing) but object has stationary vector still?
			// then the object is still in the air and we should move it as if it had moving vector,
			// just to prevent a discontinuity
			if(hoverVectorMoving != hoverVectorStationary) {
				// object is moving in the air but has still stationary vector, replace it
				if(speed.sqrMagnitude > 0 && currentlyUsedHoverVector != hoverVectorMoving) {
					float movingHoverMoveX = (hoverCenterPosition.x + hoverVectorMoving.x * hoverXPositionOverTime.Evaluate(hoverAnimationPhaseX));
					float movingHoverMoveY = (hoverCenterPosition.y + hoverVectorMoving.y * hoverYPositionOverTime.Evaluate(hoverAnimationPhaseY));
					
					// The swap happens only when both vectors place the object within 0.05 of each
					// other on both axes, so the switch lands where the curve offsets nearly
					// coincide.
					if(Mathf.Abs(hoverMoveX - movingHoverMoveX) < 0.05f && Mathf.Abs(hoverMoveY - movingHoverMoveY) < 0.05f) {
						currentlyUsedHoverVector = hoverVectorMoving;
					}
				}
				else if(speed.x == 0 && speed.y == 0 && currentlyUsedHoverVector == hoverVectorMoving) {
					float stationaryHoverMoveX = (hoverCenterPosition.x + hoverVectorStationary.x * hoverXPositionOverTime.Evaluate(hoverAnimationPhaseX));
					float stationaryHoverMoveY = (hoverCenterPosition.y + hoverVectorStationary.y * hoverYPositionOverTime.Evaluate(hoverAnimationPhaseY));
					
					if(Mathf.Abs(hoverMoveX - stationaryHoverMoveX) < 0.05f && Mathf.Abs(hoverMoveY - stationaryHoverMoveY) < 0.05f) {
						currentlyUsedHoverVector = hoverVectorStationary;
					}
				}
				
			}
		}
		
		this.transform.localPosition = new Vector3(hoverMoveX, hoverMoveY, this.transform.localPosition.z);

		if(hoverAnimationLengthR > 0) {
			UpdateRotation();
		}
		
		if(scaleAnimationLength > 0)
			UpdateScale();
			
			
		if(reachedTarget) {
			targetHoverStartTime = 0;
			// Sent after the transform is written, so receivers see the final position; no
			// receiver is required.
			gameObject.SendMessage("OnHoverTargetReached", SendMessageOptions.DontRequireReceiver);
		}
		
	}
	
	private void UpdateRotation() {
		
		hoverAnimationPhaseR = nfmod(Time.time-enableTime, hoverAnimationLengthR) / hoverAnimationLengthR;
		
		Quaternion q = this.transform.localRotation;
		q.z = hoverCenterRotation + hoverRotationOverTime.Evaluate(hoverAnimationPhaseR);
		
		this.transform.localRotation = q;
	}
	
	private void UpdateScale() {
		
		// repeat
		scaleAnimationPhase = nfmod(Time.time-enableTime, scaleAnimationLength) / scaleAnimationLength;
		
		float scaleTimes = scaleOverTime.Evaluate(scaleAnimationPhase);
		// Each axis of the scale captured in Awake is multiplied by the same curve value.
		this.transform.localScale = new Vector3(scaleTimes*originalScale.x, scaleTimes*originalScale.y, scaleTimes*originalScale.z) ;
		
	}
	
	private float nfmod(float a,float  b) {
	    // Floor-based modulo whose result takes the sign of b, unlike the % operator: nfmod(-1, 3)
	    // gives 2 where -1 % 3 gives -1.
	    return a - b * Mathf.Floor (a / b);
	}
}
