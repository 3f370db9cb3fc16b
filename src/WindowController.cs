/*
 * Slides windows between an inactive and an active local position with iTween, using
 * currentOperation to track the slide in progress and deactivating the object when an outward
 * slide finishes.
 */
using UnityEngine;
using System.Collections;

public class WindowController : MonoBehaviour {
	
	public enum WindowOperation { none, activating, deactivating };
	
	public Vector3 inactivatedTargetPosition;
	public Vector3 activatedTargetPosition;
	
	public float moveAnimationTime = 0.5f;
	
	public WindowOperation currentOperation = WindowOperation.none;
	
	public IEnumerator MoveWindow(Vector3 fromPoint, Vector3 toPoint, bool windowRemainsActive, float animationTime, bool localCoordinates = true) {
		// Stopping earlier tweens first lets a new slide replace one still running.
		iTween.Stop(gameObject);
		
		currentOperation = (windowRemainsActive ? WindowOperation.activating : WindowOperation.deactivating);
		
		yield return true;
		yield return true;
		
		if(localCoordinates) {
			gameObject.transform.localPosition = fromPoint;
		}
		else {
			gameObject.transform.position = fromPoint;
		}
		
		Hashtable moveParams = new Hashtable();
		moveParams.Add("name", "MoveWindow_" + name);
		moveParams.Add("position", toPoint);
		moveParams.Add("time", animationTime);
		moveParams.Add("islocal", localCoordinates);
		moveParams.Add("oncomplete", "OnMoveWindowComplete");
		// Runs even when Time.timeScale is 0, as in a paused game.
		moveParams.Add("ignoretimescale", true);
		
		iTween.MoveTo(gameObject, moveParams);
	}
	
	private void OnMoveWindowComplete() {
		if(currentOperation == WindowOperation.deactivating) {
			gameObject.SetActive(false);
		}
			
		currentOperation = WindowOperation.none;
	}

	public void ActivateWindow(){
		// Skipped only when the window is already active and sliding in.
		if(gameObject.activeInHierarchy == false || currentOperation != WindowOperation.activating) {
			
			transform.localPosition = inactivatedTargetPosition;
			// The object is activated before StartCoroutine, since a coroutine cannot be started
			// on an inactive GameObject.
			gameObject.SetActive(true);
			currentOperation = WindowOperation.activating;
			StartCoroutine(MoveWindow(inactivatedTargetPosition, activatedTargetPosition, true, moveAnimationTime));
		}
	}
	
	public void DeactivateWindow() {
		if(gameObject.activeInHierarchy == true && currentOperation != WindowOperation.deactivating) {
			currentOperation = WindowOperation.deactivating;
			// Starts from the current position, so a window caught mid-slide reverses from where
			// it is.
			StartCoroutine(MoveWindow(transform.localPosition, inactivatedTargetPosition, false, moveAnimationTime));
		}
	}
}
