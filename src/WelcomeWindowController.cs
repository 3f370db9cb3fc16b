/*
 * Welcome window: Space, Return or Escape enable help, and disabling the window stops the help
 * button's mover.
 */
using UnityEngine;

public class WelcomeWindowController : WindowController {
	
	public SimpleObjectMover helpButtonMover;
	
	void OnDisable() {
		// The inspector value is replaced by the mover found on GameManager's help button.
		helpButtonMover = GameManager.Instance.helpButton.gameObject.GetComponent<SimpleObjectMover>();
		helpButtonMover.enabled = false;
	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) {
			this.Continue();
		}
	}
	
	private void Continue() {
		GameManager.Instance.EnableHelp();
	}
}
