/*
 * Plays a scripted help demonstration each time the object is enabled. After a short delay it
 * finds the step and throw buttons and the GameManager player, then shows numbered hint text. It
 * waits on each hint, and SetSkipPressed can cut those waits short. It then taps the player's step
 * buttons in turn until the player nears the throw start line, holds the throw button, and finally
 * hides the line visualizations. The javelin's direction pointer is shown during the angle hint
 * and hidden once the run begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TouchPhase = UnityEngine.TouchPhase;


public class HelpController : MonoBehaviour {
	private tk2dUIItem throwButton;
	private tk2dUIItem leftStepButton;
	private tk2dUIItem rightStepButton;
	public tk2dTextMesh helpText;
	
	/// <summary>
	/// Set by SetSkipPressed and cleared around each skippable wait, so a press ends only the wait
	/// in progress.
	/// </summary>
	private bool skipPressed = false;
	
	public void SetSkipPressed() {
		this.skipPressed = true;
	}

	void OnEnable() {
		StartCoroutine(HelpRoutine());
	}
	
	private IEnumerator HelpRoutine() {

		yield return new WaitForSeconds(0.1f);
		
		GameManager gm = Singleton<GameManager>.Instance;
		PlayerControl pc = gm.player;
		
		rightStepButton = GameObject.Find("RunRightFootButton").GetComponent<tk2dUIItem>();
		leftStepButton = GameObject.Find("RunLeftFootButton").GetComponent<tk2dUIItem>();
		throwButton = GameObject.Find("ThrowButton").GetComponent<tk2dUIItem>();


		helpText.text = "1. Wait for a good javelin angle";


		gm.player.GetJavelin().directionPointer.SetActive(true);
		
		// The first hint lasts three to four seconds unless skipped; a random draw of 0.4 gives
		// 3.4 seconds.
		float waitTime = 3.0f + UnityEngine.Random.Range(0, 1.0f);
		float waitStartTime = Time.time;
		skipPressed = false;
		while(Time.time - waitStartTime < waitTime && !skipPressed) {
			yield return true;
		}
		
		skipPressed = false;


		helpText.text = "2. Swipe between step buttons fast";


		bool textChanged = false;
		
		waitTime = 3.5f;
		waitStartTime = Time.time;
		skipPressed = false;
		while(Time.time - waitStartTime < waitTime && !skipPressed) {
			yield return true;
		}
		
		skipPressed = false;
		// After the second hint's wait, allows up to 1.5 more seconds for the javelin's z angle to
		// come within 10 degrees of 45; at 50 degrees it passes at once.
		while(Mathf.Abs(pc.javelin.transform.eulerAngles.z - 45) > 10.0f &&  
			  Time.time - waitStartTime < waitTime + 1.5f) {

			yield return true;
		}
		
		gm.player.GetJavelin().directionPointer.SetActive(false);

		float timeDisableDirectionPointer = Time.time;

		bool lineVisualizationsEnabled = false;
		
		int buttonNum = 0;
		// Alternates right and left step presses, each held 0.075 to 0.105 seconds with a gap in
		// the same range, until the player is within 1 unit of the throw start line. The line
		// visualizations turn on at 13 units and the third hint at 9.
		while(pc.transform.position.x < gm.throwStartLine.transform.position.x - 1.0f) {

			yield return new WaitForSeconds(0.075f + UnityEngine.Random.Range(0.0f, 0.03f));
			tk2dUIItem button = pc.rightStepButton;
			if(buttonNum == 0) {
				buttonNum = 1;
			}
			else {
				button = pc.leftStepButton;
				buttonNum = 0;
			}
			
			yield return StartCoroutine(SimulateButtonPress(button, 
						0.075f + UnityEngine.Random.Range(0.0f, 0.03f), true));
						
			if(pc.transform.position.x > gm.throwStartLine.transform.position.x - 13.0f && 
					!lineVisualizationsEnabled) {
			
				gm.throwLine.transform.FindChild("HelpVisualization").gameObject.SetActive(true);
				gm.throwStartLine.transform.FindChild("HelpVisualization").gameObject.SetActive(true);
				lineVisualizationsEnabled = true;
			}
			
			if(pc.transform.position.x > gm.throwStartLine.transform.position.x - 9.0f 
					&& !textChanged) {
				
				helpText.text = "3. Press throw button at the first line";
			}
		}

		yield return new WaitForSeconds(0.03f);
		
		yield return StartCoroutine(SimulateButtonPress(throwButton, 1.0f, true));
		
		helpText.text = "4. Release throw button before the red line";
		
		yield return new WaitForSeconds(2.0f);
		
		gm.throwLine.transform.FindChild("HelpVisualization").gameObject.SetActive(false);
		gm.throwStartLine.transform.FindChild("HelpVisualization").gameObject.SetActive(false);
		
	}
	
	/// <summary>
	/// Presses with a began-phase touch at the button's screen position, holds for pressTime
	/// seconds, and releases only when simulateRelease is true.
	/// </summary>
	private IEnumerator SimulateButtonPress(tk2dUIItem button, float pressTime, 
		bool simulateRelease = true) 
	{

		button.Press( new tk2dUITouch(TouchPhase.Began, -1, 
					Camera.main.WorldToScreenPoint(button.transform.position), Vector2.zero, 0.0f));
					
		yield return new WaitForSeconds(pressTime);
		if(simulateRelease) {
			button.Release();
		}
	}
}
