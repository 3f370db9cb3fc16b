using UnityEngine;
using System.Collections;
using System;

// Score in meters calculated by the tip of the javelin.
// Also tracks user steps over the line.
public class Score : Singleton<Score>
{
	public float score = 0.0f;
   public GameObject throwLine;

   private PlayerControl playerControl;
	private float previousScore = 0.0f;
	private bool overStepped = false;
	private tk2dTextMesh scoreGuiText;

	public void ClearText()
	{
		scoreGuiText.text = "";
	}

	void Awake()
	{
		scoreGuiText = gameObject.GetComponent<tk2dTextMesh>();
		// InitSelf polls every frame until a Player-tagged object exists. Update returns early
		// until then.
		StartCoroutine(InitSelf());
	}

	IEnumerator InitSelf()
	{
        // playerControl in not initialized immediately because the player object is
        // instantiated in an update function at the same frame this Score class' awake
        // function is run. In practice this could be fixed by including this Score
        // component soon after the player in the update ordering queue, or by simply
        // just use Awake in this class and initialize playerControl to the start of update.

        // It's still better to wait in the start to prevent users messing with other Awake() calls
        // in case FindGameObjectWithTag maybe not work if somewhere used in the Awake function.

        while( null == GameObject.FindGameObjectWithTag("Player") ) {
            yield return true;
        }

		playerControl = GameObject.FindGameObjectWithTag ("Player").GetComponent<PlayerControl>();
	}

	void Update ()
	{
		previousScore = score;

		if( Singleton<GameManager>.Instance.IsHelpOn() ) {
			scoreGuiText.text = "Throw Help";
		}
		else if( playerControl == null ) {
			// InitSelf has not found the player yet
			return;
		}
		else if( playerControl.transform.position.x <= throwLine.transform.position.x &&
		        playerControl.GetJavelin().IsFlying() ) {

			float distance = playerControl.GetJavelin().tip.transform.position.x - throwLine.transform.position.x;
			// A tip still behind the line counts as 0, never as a negative distance.
			if( distance < 0.0f ) {
				distance = 0.0f;
			}

			scoreGuiText.text = String.Format("{0:0.00}", distance) + " m";
			score = distance;
		}
		else if( playerControl.transform.position.x > throwLine.transform.position.x ) {
			scoreGuiText.text = "Stepped over!";
			score = 0.0f;

			// overStepped is never reset in this class, so the event fires once per instance.
			if( !overStepped ) {
				GA.API.Design.NewEvent("Throw:OverStepped", playerControl.GetCurrentRunSpeed());
			}
			overStepped = true;
		}
	}
}
