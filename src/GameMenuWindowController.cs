/*
 * Serves the in-game menu window. Each private method passes one menu choice to the GameManager
 * singleton. Space, Return or Escape, or a call to Continue, closes the window and resumes play
 * after a short delay.
 */
using UnityEngine;

public class GameMenuWindowController : WindowController {

	private void Settings(){
		Singleton<GameManager>.Instance.EnableSettingsWindow ();
	}

    private void SelsarenGames(){
        Singleton<GameManager>.Instance.OpenSelsarenGames ();
    }

	private void AdjustControls(){
		Singleton<GameManager>.Instance.StartAdjustControls();
	}

	private void GameInfo() {
		Singleton<GameManager>.Instance.EnableGameInfoWindow ();
	}

	private void ExitGame() {
		Singleton<GameManager> .Instance.QuitApp();
	}

	private void Logout() {
		Singleton<GameManager> .Instance.LogoutPlayer();
	}

	private void Update() {
		if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)) {
			Continue();
		}
		
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
	
	/// <summary>
	/// Closes the window first, then uses Unity's Invoke to run GameManager's ContinueAfterMenu 0.2
	/// seconds later.
	/// </summary>
	public void Continue() {
		DeactivateWindow();
		Singleton<GameManager> .Instance.Invoke("ContinueAfterMenu", 0.2f);
	}
}
