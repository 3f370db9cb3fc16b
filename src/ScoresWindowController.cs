/*
 * Drives the results window's high score panel, which shows one of three lists chosen by
 * shownHighscoreList. OnEnable calls UpdateWindow, and that rebuilds the panel through
 * SetHighscoreList from GameManager's login state and fetched lists. AnimatedToggleHighscoreList
 * slides the window away, moves to the next list type, rebuilds the panel and slides the window
 * back. Keyboard input and the private handlers pass restart, invite and login on to GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Controls the scores window (that hows after player steps over the line.
public class ScoresWindowController : WindowController
{
    // used in setHighscoreList function to configure the type of the high score
    // list shown to the user
    private enum HighScoreListType { WorldDailyTop, FriendTop, WorldAlltimeTop } 
    
    public MenuHighScoreList highScoreList;

    public GameObject inviteFriendsButton;
    public GameObject loginFacebookButton;
    public GameObject nextHighScoreListButton;
    public GameObject continueButton;

    public tk2dTextMesh headerText;
    public tk2dTextMesh loginFacebookInfoText;
    public GameObject loadingTopText;

    private Vector3 continueStartPosition;
    private Vector3 nextHighScoreButtonStartPosition;

	/// <summary>
	/// This field is never assigned before the first toggle, so it starts at the enum's first
	/// member, WorldDailyTop. The toggle cycle runs WorldDailyTop, then FriendTop, then
	/// WorldAlltimeTop, then back to WorldDailyTop.
	/// </summary>
	private HighScoreListType shownHighscoreList;

	public void UpdateWindow()
	{
		SetHighscoreList();
	}

	void OnEnable()
	{
		UpdateWindow();
	}

	void Awake()
	{
		continueStartPosition = continueButton.transform.localPosition;
		nextHighScoreButtonStartPosition = nextHighScoreListButton.transform.localPosition;
	}

    // Sets the high score list to scores window based on the state of shownHighScoreList attribute
	public void SetHighscoreList() {
		GameManager gm = Singleton<GameManager>.Instance;

		// Every optional widget is hidden and the list is shown first, so each branch below only
		// switches on what its case needs. Without this reset, buttons from the previously shown
		// list would stay visible.
		inviteFriendsButton.SetActive(false);
		loginFacebookButton.SetActive(false);
		loginFacebookInfoText.gameObject.SetActive(false);
		highScoreList.gameObject.SetActive(true);
		loadingTopText.gameObject.SetActive(false);
		
		if( shownHighscoreList == HighScoreListType.FriendTop )
		{
			headerText.text = "Friends Top";
			// Set to friends top
			if( gm.IsPlayerLoggedIn() ) {
				highScoreList.SetEntries(gm.FriendTop);
				inviteFriendsButton.SetActive(true);
			}
			else {
				highScoreList.gameObject.SetActive(false);
				loginFacebookInfoText.gameObject.SetActive(true);
				loginFacebookButton.gameObject.SetActive(true);
			}
		}
		else if( shownHighscoreList == HighScoreListType.WorldDailyTop )
		{
			headerText.text = "Daily World Top";
			// Until the world lists are fetched, only the loading text is switched on. The list
			// stays active with its earlier entries, and neither the invite button nor the login
			// button is shown.
			if( gm.worldTopFetched ) {
				highScoreList.SetEntries(gm.WorldDailyTop);
				if( gm.IsPlayerLoggedIn() ) {
					inviteFriendsButton.gameObject.SetActive(true);
				}
				else {
					loginFacebookButton.gameObject.SetActive(true);
				}
			}
			else {
				loadingTopText.gameObject.SetActive(true);
			}
		}
		else if( shownHighscoreList == HighScoreListType.WorldAlltimeTop )
		{
			headerText.text = "Wall of Fame";
			if( gm.worldTopFetched ) {
				highScoreList.SetEntries(gm.WorldAlltimeTop);
				if( gm.IsPlayerLoggedIn() ) {
					inviteFriendsButton.gameObject.SetActive(true);
				}
				else {
					loginFacebookButton.gameObject.SetActive(true);
				}
			}
			else {
				loadingTopText.gameObject.SetActive(true);
			}
		}
	}

	public IEnumerator AnimatedToggleHighscoreList()
	{
		// Move the menu away
		Vector3 moveTargetPosition = transform.localPosition;
		// The window slides up 21 local units over two thirds of moveAnimationTime, and the
		// coroutine waits that same time, so the list type is swapped while the window is out of
		// view.
		moveTargetPosition.y += 21;
		StartCoroutine(MoveWindow(transform.localPosition, moveTargetPosition, true, moveAnimationTime*0.66f, true));
		yield return new WaitForSeconds(moveAnimationTime*0.66f);
		
		// Set next highscore list type
		if( shownHighscoreList == HighScoreListType.FriendTop ) {
			shownHighscoreList = HighScoreListType.WorldAlltimeTop;
		}
		else if( shownHighscoreList == HighScoreListType.WorldAlltimeTop ) {
			shownHighscoreList = HighScoreListType.WorldDailyTop;
		}
		else {
			shownHighscoreList = HighScoreListType.FriendTop;
		}
		
		// Refresh high score list
		SetHighscoreList();
		
		StartCoroutine(MoveWindow(transform.localPosition, activatedTargetPosition, true, moveAnimationTime*0.66f, true));
	}

   void Update () {
      // Space, Return and Escape all act as the continue button and restart the game through
      // GameManager.
      if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape) ) {
         Continue(); 
      }
   }

   private void ToggleHighscoreList()
   {
      // The iterator body only runs when started through StartCoroutine; calling
      // AnimatedToggleHighscoreList directly would do nothing.
      StartCoroutine(AnimatedToggleHighscoreList());
   }

	private void Continue()
	{
		Singleton<GameManager>.Instance.RestartNow();
	}

	private void InviteFriends()
	{
		Singleton<GameManager>.Instance.InviteFriends();
	}

	private void Login()
	{
		Singleton<GameManager>.Instance.Loginfb();
	}
}
