using System.Collections.Generic;
using UnityEngine;

public class TouchScreenGestureReader : MonoBehaviour {
	
	public delegate void MoveHandler(int fingerId, GestureInfo gestureInfo);
	public delegate void PressHandler(int fingerId, GestureInfo gestureInfo);
	public delegate void ReleaseHandler(int fingerId, GestureInfo gestureInfo);
	public delegate void TapHandler(int fingerId, int tapCount, GestureInfo gestureInfo);
	
	public bool emulateTouchFromMouse = true;
	
	public float tapMoveLimitInMM = 3; // move gesture if position change more than x mm approx.
	private float tapMoveLimit; // in pixels, calculated/loaded from tapMoveLimitInMM
	
	public float singleTapTimeLimit = 0.2f; // 0.2
	public float doubleTapTimeLimit = 0.25f; // 0.25 
	
	private Dictionary<int, GestureInfo> activeGestures = new Dictionary<int, GestureInfo>();
	
	private List<PressHandler> pressHandlers = new List<PressHandler>();
	private List<MoveHandler> moveHandlers = new List<MoveHandler>();
	private List<TapHandler> tapHandlers = new List<TapHandler>();
	private List<ReleaseHandler> releaseHandlers = new List<ReleaseHandler>();
	
	public void RegisterPressHandler(PressHandler handler) {
		pressHandlers.Add(handler);
	}
	
	public void RegisterReleaseHandler(ReleaseHandler handler) {
		releaseHandlers.Add(handler);
	}
	
	public void RegisterMoveHandler(MoveHandler handler) {
		moveHandlers.Add(handler);
	}
	
	public void RegisterTapHandler(TapHandler handler) {
		tapHandlers.Add(handler);
	}
	
	void Start()
	{
		
		float dpi = Screen.dpi;
		// Screen.dpi is 0 when the platform cannot report it, such as many desktops; a fallback
		// keeps the tap limit nonzero.
		if (dpi == 0) {
			// Stats for target device (ONEPLUS 1): w=1080 h=1920 dpi=300 (designed using 432dpi calculation)
			// Also Lumia 1020: 430dpi without 'emulated' resolution
			dpi = 219; // Use same as iPad mini Retina as GalaxyS3 instead of 160 dpi (Fixes mouse emulation on PC)
		}
		
		float mmPerInch = 25.4f;
		
		// At 300 dpi the default 3 mm gives about 35 pixels.
		float dotsPerMillimeter = dpi / mmPerInch;
		
		tapMoveLimit = dotsPerMillimeter * tapMoveLimitInMM;//  in pixels, calculated/loaded from tapMoveLimitInMM

		
	}

	void Update() {
		foreach(Touch t in Input.touches) {
			MyTouch touch = new MyTouch(t);
			
			switch(touch.phase) {
				case TouchPhase.Began:
					if(activeGestures.ContainsKey(touch.fingerId))
					{
						// A duplicate Began for a known finger is skipped; the other touches of
						// this frame are still handled.
						break;
					}
					GestureInfo newGesture = new GestureInfo();
					newGesture.AddTouch(touch);
					activeGestures.Add(touch.fingerId, newGesture);
					HandleTouchPressed(touch, newGesture);
					break;
				case TouchPhase.Moved:
					HandleMove(touch);
					break;
				case TouchPhase.Stationary:
					HandleStationary(touch);
					break;
				case TouchPhase.Ended:
					HandleTouchEnded(touch);
					break;
				// A cancelled touch drops its gesture, so the finger id can begin a new one.
				case TouchPhase.Canceled:
					HandleTouchCanceled(touch);
					break;
				default:
					
					break;
			}	
		}
	}
	
	void HandleTouchPressed(MyTouch touch, GestureInfo gesture) {
		foreach(PressHandler toInvoke in pressHandlers)
		{
			toInvoke(touch.fingerId, gesture);
		}
	}
	

	void HandleMove(MyTouch touch) {
		
		if(!activeGestures.ContainsKey(touch.fingerId))
		{
			return;
		}
		
		GestureInfo gestureInfo = activeGestures[touch.fingerId];
		
		// Player is already in a move gesture, just add the new information to the gesture info
		if(gestureInfo.isMoveGesture || touch.deltaPosition.magnitude > tapMoveLimit || (gestureInfo.LastTouch.position - touch.position).magnitude > tapMoveLimit) {
			gestureInfo.isMoveGesture = true;
			gestureInfo.AddTouch(touch);
			gestureInfo.moveCount++;
			foreach(MoveHandler toInvoke in moveHandlers)
			{
				toInvoke(touch.fingerId, gestureInfo);
			}
		}
	}
	
	void HandleStationary(MyTouch touch) {
	}
	
	void HandleTouchEnded(MyTouch touch) {
		if(!activeGestures.ContainsKey(touch.fingerId))
		{
			return;
		}
		
		GestureInfo gestureInfo = activeGestures[touch.fingerId];
		
		gestureInfo.AddTouch(touch);
		// Measured from the first to the final recorded touch, so intermediate sub-limit moves are
		// not counted.
		Vector2 totalDeltaPosition = gestureInfo.GetTotalDeltaPosition();
		float totalDeltaPositionMagnitude = totalDeltaPosition.magnitude;
		
		
		
		// Tap check: a touch that moved past the tap move limit or was held too long is no tap
		if(touch.tapCount > 0 && totalDeltaPositionMagnitude <= tapMoveLimit && gestureInfo.GetTotalDeltaTime() <= singleTapTimeLimit) {
			foreach(TapHandler toInvoke in tapHandlers)
			{
				toInvoke(touch.fingerId, touch.tapCount, gestureInfo);
			}
		}
		
		if(totalDeltaPositionMagnitude > tapMoveLimit) {
			foreach(MoveHandler toInvoke in moveHandlers)
			{
				toInvoke(touch.fingerId, gestureInfo);
			}			
		}
		
		foreach(ReleaseHandler toInvoke in releaseHandlers)
		{
			toInvoke(touch.fingerId, gestureInfo);
		}

		// The entry is removed after all handlers, so they can still read the finished gesture.
		activeGestures.Remove(touch.fingerId);
	}
	
	void HandleTouchCanceled(MyTouch touch) {
		if(!activeGestures.ContainsKey(touch.fingerId))
		{
			return;
		}
		
		activeGestures.Remove(touch.fingerId);
	}
	
	public float GetTapMoveLimit() {
		return tapMoveLimit;
	}
}


public class GestureInfo {
	
	public GestureInfo() {
		
	}
	
	private float startTime;
	private float? endTime;
	
	private bool firstTouchSet = false;
	private MyTouch firstTouch;
	private MyTouch previousTouch;
	private MyTouch lastTouch;
	
	public bool isMoveGesture;
	public int moveCount = 0;
	
	public void AddTouch(Touch touch) {
		this.AddTouch(new MyTouch(touch));
	}
	
	public void AddTouch(MyTouch touch) {
		// Sets the first touch
		if(!firstTouchSet) {
			firstTouch = touch;
			previousTouch = touch;
			startTime = Time.realtimeSinceStartup;
			firstTouchSet = true;
		} else {
			previousTouch = lastTouch;
		}
		if(touch.phase == TouchPhase.Ended) {
			endTime = Time.realtimeSinceStartup;
		}
		
		lastTouch = touch;
	}
	
	public MyTouch FirstTouch {
		get { return firstTouch; }
	}
	
	public MyTouch PreviousTouch {
		get { return previousTouch; }
	}
	
	public MyTouch LastTouch {
		get { return lastTouch; }
	}
	
	public Vector2 GetLatestDeltaPosition() {
		return lastTouch.position - previousTouch.position;
	}
	
	public Vector2 GetTotalDeltaPosition() {
		return lastTouch.position - firstTouch.position;
	}
	
	public float GetTotalDeltaTime() {
		
		// After release the duration is fixed; while held it keeps growing in real time.
		if(endTime.HasValue) {
			return endTime.Value - startTime;
		}
		else {
			return Time.realtimeSinceStartup - startTime;
		}
	}
	
}


/// <summary>
/// A mutable copy of Touch so gestures can keep snapshots and mouse input could build touches.
/// </summary>
public class MyTouch {
		
	public Vector2 deltaPosition;
    public float deltaTime;
    public int fingerId;
    public TouchPhase phase;
    public Vector2 position;
    public Vector2 rawPosition;
    public int tapCount;
	
	public MyTouch() {
		
	}
	
	public MyTouch(Touch touch) {
		deltaPosition = touch.deltaPosition;
        deltaTime = touch.deltaTime;
        fingerId = touch.fingerId;
        phase = touch.phase;
        position = touch.position;
        rawPosition = touch.rawPosition;
        tapCount = touch.tapCount;
	}
}
