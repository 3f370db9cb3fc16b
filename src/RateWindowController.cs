/*
 * Handles the rating prompt window: Space, Return or Escape continue, which logs an analytics
 * event, closes the window and restarts the game.
 */
using UnityEngine;

public class RateWindowController : WindowController
{
	private void Update () 
	{
		if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
		{
            Continue();
		}
	}
	
	public void Continue()
	{
        GA.API.Design.NewEvent("HelpUs:Continue", Time.realtimeSinceStartup);
		DeactivateWindow();
		Singleton<GameManager>.Instance.RestartNow();
	}
	
	private void RateGame()
	{
        GA.API.Design.NewEvent("HelpUs:Rate", Time.realtimeSinceStartup);
		Singleton<GameManager>.Instance.OpenRating();
		
        // Clears askRating and saves at once, so the cleared flag persists.
        Singleton<GameManager>.Instance.askRating = false;
		SaveLoad.Save();
	}
	
	private void LikeGame()
	{
        GA.API.Design.NewEvent("HelpUs:Like", Time.realtimeSinceStartup);
		Singleton<GameManager>.Instance.OpenFacebookPage();
	}
}
