using UnityEngine;

public class SplashScreenSceneController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Time is frozen on the splash screen; tweens there must ignore time scale.
		Time.timeScale = 0;
	}
	
	// Update is called once per frame
	void Update () {
		
	
		if(Input.GetMouseButtonDown(0)) {
			// The factor 2 captures at twice the screen resolution.
			Application.CaptureScreenshot(Application.persistentDataPath + "/screenshot.png",2 );
		}
	}
}
