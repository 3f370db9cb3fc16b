/*
 * Settings window: Space, Return or Escape close it and resume the game, the logout button shows
 * unless the player id is "Me", and the private handlers forward to the GameManager singleton.
 */
using UnityEngine;

public class SettingsWindowController : WindowController {
	
	public GameObject logoutButton;
	public tk2dTextMesh soundButtonText;
	
	private void ToggleSounds() {
		GameManager gm = GameManager.Instance;
		gm.ToggleSounds();
	}
	
	
	private void AdjustControls() {
	
		GameManager gm = GameManager.Instance;
		gm.StartAdjustControls();
	}
	
	
	private void ExitGame() {
		GameManager gm = GameManager.Instance;
		gm.QuitApp();
	}
	
	private void Logout() {
		GameManager gm = GameManager.Instance;
		gm.LogoutPlayer();
	}
	
	private void Update() {
		
		GameManager gm = GameManager.Instance;
		
		if(gm.PlayerId == "Me") {
			logoutButton.SetActive(false);
		}
		else {
			logoutButton.SetActive(true);
		}
		
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)) {
			Continue();
		}
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
	
	public void Continue() {
		GameManager gm = GameManager.Instance;
		DeactivateWindow();
		// GameManager's ContinueAfterMenu is called by name 0.2 seconds after the slide-out
		// starts.
		gm.Invoke("ContinueAfterMenu", 0.2f);
	}
}
