/*
 * Builds the result screen each time this window is enabled, from the current score on the Score
 * singleton and the previous bests, ranks and leaderboard entries held by GameManager. It first
 * hides every text line and the flag, then fills in one plain or one golden line for each
 * category: wall of fame, today's best, alltime best, friend top and world daily top. The
 * wall-of-fame, daily and alltime improvements set a flag that picks the golden heading at the
 * end. While a screenshot is being shared, the buttons stay hidden and the watermark shown until
 * ShareResultsCompleted runs.
 */
using UnityEngine;

public class ResultWindowController : WindowController {
	
	public tk2dTextMesh headingText;
	
	public tk2dTextMesh worldAlltimeTopText;
	public tk2dTextMesh dailyBestText;
	public tk2dTextMesh bestEverText;
	public tk2dTextMesh worldTopText;
	public tk2dTextMesh friendTopText;

	/// <summary>
	/// Golden variants replace their plain counterparts when a line reports an improvement; each
	/// OnEnable activates at most one line of each pair.
	/// </summary>
	public tk2dTextMesh headingGoldenText;
	public tk2dTextMesh dailyBestGoldenText;
	public tk2dTextMesh bestEverGoldenText;
	public tk2dTextMesh worldTopGoldenText;
	public tk2dTextMesh friendTopGoldenText;

	public GameObject alltimeWorldTopFlag;

	public GameObject buttonsContainer; 

	void OnEnable() 
	{
		GameManager gameManager = Singleton<GameManager>.Instance;

		float score = Singleton<Score>.Instance.score;

		// A negative difference means the score beat the previous best; for example, a previous
		// 10.5 and a score of 12.0 give -1.5, shown as "Improved Today's Best by 1.50 m!!!".
		float originalScoreDif = gameManager.previousTodaysBestResult - score;
		float alltimeScoreDif = gameManager.previousAlltimeBestResult - score;

		// Every line is hidden first so nothing from an earlier showing lingers; each section
		// below activates only its own line.
		worldAlltimeTopText.gameObject.SetActive(false);
		dailyBestText.gameObject.SetActive(false);
		bestEverText.gameObject.SetActive(false);
		worldTopText.gameObject.SetActive(false);
		friendTopText.gameObject.SetActive(false);

		headingGoldenText.gameObject.SetActive(false);
		dailyBestGoldenText.gameObject.SetActive(false);
		bestEverGoldenText.gameObject.SetActive(false);
		worldTopGoldenText.gameObject.SetActive(false);
		friendTopGoldenText.gameObject.SetActive(false);

		alltimeWorldTopFlag.gameObject.SetActive(false);

		// Set only by the wall-of-fame, daily and alltime improvement branches; it decides which
		// heading is shown at the end.
		bool isNewHighScore = false;

		// more precise would be to take the rank from last time, 
		// but this is enough for now
		float? previousPlayerHighScore = gameManager.previousWorldAlltimeTopScore;
		// Ranks are shown with 1 added; a null rank means the player has no entry in that list.
		int? previousRank = gameManager.previousWorldAlltimeTopRank;
		int? currentRank = gameManager.WorldAlltimeTop.GetBestRank( gameManager.PlayerId);

		// Without a fetched world top or a current rank, worldAlltimeTopText stays hidden and the
		// daily line below is shown instead.
		if (gameManager.worldTopFetched && currentRank.HasValue) 
		{

			if (!previousRank.HasValue) 
			{
				worldAlltimeTopText.text = string.Format("Entered Wall of Fame at " + (currentRank.Value + 1) + ". rank!!!");
				worldAlltimeTopText.gameObject.SetActive(true);
				alltimeWorldTopFlag.gameObject.SetActive(true);

				isNewHighScore = true;
			} 
			else if (previousRank.HasValue && currentRank.HasValue && previousRank.Value > currentRank.Value) 
			{
				worldAlltimeTopText.text = string.Format("Achieved Wall of Fame " + (currentRank.Value + 1) + ". rank!!!");
				worldAlltimeTopText.gameObject.SetActive(true);
				alltimeWorldTopFlag.gameObject.SetActive(true);

				isNewHighScore = true;

			}
			else if ( previousPlayerHighScore.HasValue && score > previousPlayerHighScore.Value ) 
			{
				worldAlltimeTopText.text = string.Format("Best Wall of Fame throw +" + string.Format("{0:0.00}", score - previousPlayerHighScore) + " m!!!");
				worldAlltimeTopText.gameObject.SetActive(true);
				alltimeWorldTopFlag.gameObject.SetActive(true);
				
				isNewHighScore = true;
			}
		}

		// The daily line is shown only when no wall-of-fame line was activated above.
		if (!worldAlltimeTopText.gameObject.activeInHierarchy) 
		{
			if (originalScoreDif < 0) 
			{
				string text = "Improved Today's Best by " + string.Format("{0:0.00}", -originalScoreDif) + " m!!!";
                // A previous daily best of 0 counts as no result yet today. This branch needs a
                // positive score, since the difference is negative.
                if (gameManager.previousTodaysBestResult == 0.0f) 
                {
                    text = "Today's First Result " + string.Format("{0:0.00}", score) + " m!";
                }
                
                dailyBestGoldenText.text = text;
				dailyBestGoldenText.gameObject.SetActive(true);
				isNewHighScore = true;
			} 
			else 
			{
				// The gap is measured to the previous daily best, but the target shown is
				// todaysBestResult.
				string text = string.Format("{0:0.00}", originalScoreDif) + " m to today's best " + string.Format("{0:0.00}", gameManager.todaysBestResult) + " m";
                // Both zero means neither the previous best nor this throw scored anything.
                if (gameManager.previousTodaysBestResult == 0.0f && score == 0)
                {
                    text = "Today's best is still 0 m.";
                }
                dailyBestText.text = text;
                dailyBestText.gameObject.SetActive(true);
			}
		}

		// The alltime line is shown regardless of the wall-of-fame result.
		if (alltimeScoreDif < 0) 
		{
			string text = "Improved Alltime Best by " + string.Format("{0:0.00}", -alltimeScoreDif) + " m!!!";
            if (gameManager.previousAlltimeBestResult == 0.0f)
            {
                text = "First Result Ever " + string.Format("{0:0.00}", score) + " m!";
            }
			bestEverGoldenText.text = text;
			bestEverGoldenText.gameObject.SetActive(true);
			isNewHighScore = true;
		} 
		else 
		{
			string text = string.Format("{0:0.00}", alltimeScoreDif) + " m to alltime best " + string.Format("{0:0.00}", Singleton<GameManager>.Instance.AlltimeBestResult) + " m";
            if (gameManager.previousAlltimeBestResult == 0.0f && score == 0)
            {
                text = "Alltime best is still 0 m.";
            }
            bestEverText.text = text;
            bestEverText.gameObject.SetActive(true);
		}

		// Friend section: not fetched gives a login prompt, a target friend gives the gap or the
		// win over them, otherwise the line compares with the player's own previous friend-top
		// result.
		if (!gameManager.friendTopFetched ) 
		{
			friendTopText.text = "Login for Friend Scores";
			friendTopText.gameObject.SetActive(true);
		} 
		else if (gameManager.targetFriendTopEntry != null) 
		{
			float scoreDif = gameManager.targetFriendTopEntry.score - score;

			// A tie counts as not beaten and shows "0.00 m to" the friend.
			if (scoreDif >= 0) 
			{
				friendTopText.text = string.Format("{0:0.00}", scoreDif) + " m to " + gameManager.targetFriendTopEntry.playerName;
				friendTopText.gameObject.SetActive(true);
			} else 
			{
				friendTopGoldenText.text = string.Format("Beat {0} by {1:0.00}", gameManager.targetFriendTopEntry.playerName, -scoreDif) + " m!!";
				friendTopGoldenText.gameObject.SetActive(true);
			}

		} 
		else 
		{

			float? previousFriendHighScore = gameManager.previousFriendTopScore;

			// previousRank and currentRank are reused here for the friend list.
			previousRank = gameManager.previousFriendTopRank;
			currentRank = gameManager.FriendTop.GetBestRank( gameManager.PlayerId);

			// With no previous friend-top score, only whether the player now has a rank decides
			// the message.
			if (!previousFriendHighScore.HasValue) 
			{

				if (currentRank.HasValue) 
				{
					friendTopGoldenText.text = string.Format("Entered friend top at " + (currentRank.Value + 1) + ". rank!");
					friendTopGoldenText.gameObject.SetActive(true);
				} 
				else 
				{
					friendTopText.text = string.Format("Throw more to enter friend top!");
					friendTopText.gameObject.SetActive(true);
				}

			} 
			else if ( previousFriendHighScore.HasValue && score > previousFriendHighScore.Value ) 
			{
				friendTopGoldenText.text = string.Format("Best friend top throw +" + string.Format("{0:0.00}", score - previousFriendHighScore) + " m!!");
				friendTopGoldenText.gameObject.SetActive(true);
			}
			else 
			{
				// Reached when a previous score exists and this throw did not exceed it.
				float scoreDif = previousFriendHighScore.Value - score;

				friendTopText.text = string.Format("{0:0.00}", scoreDif) + " m to best friend top throw";
				friendTopText.gameObject.SetActive(true);
			}

		}

		// Targets whose player no longer appears in their list are cleared here, before the world
		// section reads GetBestRank(...).Value on the daily target.
		if (gameManager.targetWorldDailyTopEntry != null) 
		{
			if (!gameManager.WorldDailyTop.GetBestRank(gameManager.targetWorldDailyTopEntry.playerId).HasValue) 
			{
				gameManager.targetWorldDailyTopEntry = null;
			}
		}

		if (gameManager.targetFriendTopEntry != null) 
		{
			if (!gameManager.FriendTop.GetBestRank(gameManager.targetFriendTopEntry.playerId).HasValue) 
			{
				gameManager.targetFriendTopEntry = null;
			}
		}
		
		if (gameManager.worldTopFetched == false) 
		{
			worldTopText.text = "Fetching World Top ...";
			worldTopText.gameObject.SetActive(true);
		} 
		else if (gameManager.targetWorldDailyTopEntry != null) 
		{
			// For example, a target at 30.0, a score of 28.5 and a target rank of 3 show "1.50 m
			// to world top 4.".
			float scoreDif = gameManager.targetWorldDailyTopEntry.score - score;
			int rank = gameManager.WorldDailyTop.GetBestRank(gameManager.targetWorldDailyTopEntry.playerId).Value;

			if (scoreDif >= 0) 
			{
				worldTopText.text = string.Format("{0:0.00}", scoreDif) + " m to world top " + (rank + 1) + ".";
				worldTopText.gameObject.SetActive(true);
			} 
			else 
			{
				// Once the target is beaten, the line shows the player's own rank and the margin
				// over the entry one place below. With the player at rank 2, a next score of 25.0
				// and a score of 27.3, it shows "Beat world 3. by 2.30 m!!".
				int? worldDailyTopRank = gameManager.WorldDailyTop.GetBestRank(gameManager.PlayerId);
				float worldDailyTopLastScore = gameManager.WorldDailyTop.GetScore(worldDailyTopRank.Value + 1).Value;
				
				worldTopGoldenText.text = string.Format("Beat world " + (worldDailyTopRank + 1) + ". by {0:0.00}", score - worldDailyTopLastScore) + " m!!";
				worldTopGoldenText.gameObject.SetActive(true);
			}
			
		} 
		else 
		{
			// With no target, the player's own previous daily rank and score give the comparison,
			// as in the wall-of-fame section.
			float? previousWorldDailyTopScore = gameManager.previousWorldDailyTopScore;
			
			int? previousWorldRank = gameManager.previousWorldDailyTopRank;
			int? currentWorldRank = gameManager.WorldDailyTop.GetBestRank(gameManager.PlayerId);
			
			if (currentWorldRank.HasValue) 
			{
				
				if (!previousWorldRank.HasValue) 
				{
					
					worldTopGoldenText.text = string.Format("Entered world top at " + (currentWorldRank.Value + 1) + ". rank!");
					worldTopGoldenText.gameObject.SetActive(true);
				} 
				else if (previousWorldRank.HasValue && currentWorldRank.HasValue && previousWorldRank.Value > currentWorldRank.Value) 
				{
					
					worldTopGoldenText.text = string.Format("Advanced in world top to " + (currentWorldRank.Value + 1) + ". rank!");
					worldTopGoldenText.gameObject.SetActive(true);
				}
				else if ( previousWorldDailyTopScore.HasValue && score > previousWorldDailyTopScore.Value ) 
				{
					
					worldTopGoldenText.text = string.Format("Best world top throw +" + string.Format("{0:0.00}", score - previousWorldDailyTopScore) + " m!!");
					worldTopGoldenText.gameObject.SetActive(true);
				}
				else 
				{
					float scoreDif = previousWorldDailyTopScore.Value - score;
					
					worldTopText.text = string.Format("{0:0.00}", scoreDif) + " m to best world top throw";
					worldTopText.gameObject.SetActive(true);
				}
				
			}
			else if (previousWorldRank.HasValue == false) 
			{
				
				if (gameManager.WorldDailyTop.Count > 0) 
				{
					int lastRank = gameManager.WorldDailyTop.Count - 1;
					float lastRankScore = gameManager.WorldDailyTop.GetScore(lastRank).Value;
					float scoreDif = lastRankScore - score;
					
					
					worldTopText.text = string.Format("{0:0.00}", scoreDif) + " m to world top " + (lastRank + 1) + ".";
					worldTopText.gameObject.SetActive(true);
				} 
				else 
				{
					
					worldTopText.text = string.Format("Throw more to enter world top");
					worldTopText.gameObject.SetActive(true);
				}
				
			} 
			else 
			{
				
				float scoreDif = previousWorldDailyTopScore.Value - score;
				
				worldTopText.text = string.Format("{0:0.00}", scoreDif) + " m to best world top throw";
				worldTopText.gameObject.SetActive(true);
			}
			
		}
		
		
		// Friend and world results do not affect the heading; only the flag set above does.
		if (isNewHighScore) 
		{
			headingGoldenText.text = "Result " + string.Format("{0:0.00}", score) + " m";
			headingText.gameObject.SetActive(false);
			headingGoldenText.gameObject.SetActive(true);
		} 
		else 
		{
			headingText.text = "Result " + string.Format("{0:0.00}", score) + " m";
			headingText.gameObject.SetActive(true);
			headingGoldenText.gameObject.SetActive(false);
		}
	}

	private void Update()
	{

		// Space, Return and Escape all restart through GameManager.RestartNow.
		if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape) )
		{
			Continue();
		}
	}

	private void Continue()
	{
		Singleton<GameManager>.Instance.RestartNow();
	}

	private void ShowLeaderBoards()
	{
		Singleton<GameManager>.Instance.EnableLeaderboardsWindow();
	}

	/// <summary>
	/// The watermark is shown and the buttons hidden before the screenshot share is requested.
	/// ShareResultsCompleted restores both, so it has to be called for the buttons to come back.
	/// </summary>
	private void ShareResults()
	{
		if(Singleton<GameManager>.Instance.watermarkText != null) 
		{
			Singleton<GameManager>.Instance.watermarkText.SetActive(true);
		}

		buttonsContainer.SetActive(false);

		Singleton<GameManager>.Instance.ShareResultsScreenshot();
	}

	public void ShareResultsCompleted()
	{
		buttonsContainer.SetActive(true);

		if(Singleton<GameManager>.Instance.watermarkText != null) 
		{
			Singleton<GameManager>.Instance.watermarkText.SetActive(false);
		}
	}
}
