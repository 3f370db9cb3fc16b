using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Score list kept in descending score order; entries with equal scores keep insertion order.
/// RankingList mode keeps only each player's best entry.
/// </summary>
public class HighScoreList
{
	public string listName;
	private List<HighScoreListEntry> entries = new List<HighScoreListEntry>();
	
	public enum HighScoreListType { HighScoresList, RankingList };
	private HighScoreListType listType = HighScoreListType.HighScoresList;
	private int maxEntries = 0;
	
	private DateTime? scoresKeepStart;
	private DateTime? scoresKeepEnd;
	

	/// <summary>
	/// Rebuilds the list through Add so the current type, date window and size limit are applied
	/// again. Entries that now fail are dropped.
	/// </summary>
	private void ReAddEntries() {
		
		if(entries.Count == 0) { return; }
		
		List<HighScoreListEntry> originalEntries = entries;
		entries = new List<HighScoreListEntry>();

		foreach(HighScoreListEntry entry in originalEntries) {
			this.Add(entry);
		}
	}
	
	/// <summary>
	/// Changing the type re-filters the entries; switching to ranking leaves one entry per player.
	/// </summary>
	public HighScoreListType ListType {
		set { 
			if(listType == value) { return; }
			listType = value; 
			ReAddEntries();
		}
		get { return listType; }
	}
	
	/// <summary>
	/// Zero means no limit. Lowering the limit cuts off the lowest scores; raising it brings
	/// nothing back.
	/// </summary>
	public int MaxEntries {
		set { 
			if(value > 0 && entries.Count > value) {
				entries.RemoveRange(value, entries.Count - value);
			}
			maxEntries = value; 
		}
		get { return maxEntries; }
	}
	
	/// <summary>
	/// Re-filters only when the window gets narrower, meaning a later start. A wider window cannot
	/// bring dropped entries back.
	/// </summary>
	public DateTime? ScoresKeepStart {
		set { 
			DateTime? oldStart = scoresKeepStart;
			
			scoresKeepStart = value; 
			
			if(value != null && 
				(oldStart == null || oldStart.Value < scoresKeepStart.Value)) 
			{
				ReAddEntries();
			}
		}
		get { return scoresKeepStart; }
	}
	
	/// <summary>
	/// Re-filters only when the end moves earlier.
	/// </summary>
	public DateTime? ScoresKeepEnd {
		set { 
			DateTime? oldEnd = scoresKeepEnd;

			scoresKeepEnd = value; 
			
			if(value != null && 
				(oldEnd == null || oldEnd.Value > scoresKeepEnd.Value)) 
			{
				ReAddEntries();
			}
		}
		get { return scoresKeepEnd; }
	}
	
	public void Clear() {
		entries.Clear();
	}
	
	public int Count {
		get { return entries.Count; }	
	}
	
	// Returns true if score list has other players than 'playerId' in it.
	public bool HasOtherPlayersThan(string playerId) {
		
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.playerId.CompareTo(playerId) != 0) {
				return true;
			}
		}
		
		return false;
	}
	
	// Get the best score of 'playerId'.
	public float? GetBestScore(string playerId) {
		
		// The first match is the best one because the list is sorted in descending order.
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.playerId.CompareTo(playerId) == 0) {
				return entry.score;
			}
		}
		
		return null;
	}
	
	// Get the best ranking of 'playerId'.
	public int? GetBestRank(string playerId) {
		
		// Rank is zero-based: the top entry is rank 0.
		int rank = 0;
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.playerId.CompareTo(playerId) == 0) {
				return rank;
			}
			rank++;
		}
		
		return null;
	}
	
	// Removes all entries that are not from playerId from this list.
	public void DropOutEveryoneBut(string playerId) {
		
		List<HighScoreListEntry> onlyPlayer = new List<HighScoreListEntry>();
		
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.playerId.CompareTo(playerId) == 0) {
				onlyPlayer.Add(entry);
			}
		}
		
		this.entries = onlyPlayer;
	}

	// Gets the index of a score entry.
	public int? GetIndex(HighScoreListEntry entry) {
		
		for(int i = 0; i < entries.Count; i++) {
			
			if(entries[i] == entry) {
				return i;
			}
		}
		
		return null;
	}
	
	// Gets the playerName of the score entry at position 'index'. 
	// Returns null if index doesn't exist.
	public string GetName(int index) {
	
		if(index >= 0 && index < entries.Count) {
			return entries[index].playerName;
		}
		return null;
	}
	
	// Gets the playerId of the score entry at position 'index'. 
	// Returns null if index doesn't exist.
	public string GetPlayerId(int index) {
	
		if(index >= 0 && index < entries.Count) {
			return entries[index].playerId;
		}
		return null;
	}
	
	// Gets the score of the entry at position 'index'.
	public float? GetScore(int index) {
		
		if(index >= 0 && index < entries.Count) {
			return entries[index].score;
		}
		return null;
	}
	
	// Gets the date of the entry at position 'index'.
	public DateTime? GetDate(int index) {
		
		if(index >= 0 && index < entries.Count) {
			return entries[index].performedAt;
		}
		return null;
	}
	
	// Gets the entry at position 'index'. Returns a copy so modifying
	// does not change the actual score entry.
	public HighScoreListEntry GetEntry(int index) {
		
		if(index < 0 || index >= entries.Count) { return null; }
		return new HighScoreListEntry(entries[index]);
	}
	
	// Gets the best entry of a playerId.
	public HighScoreListEntry GetBestEntry(string playerId) {
		
		foreach(HighScoreListEntry entry in entries) {
			if(entry.playerId.CompareTo(playerId) == 0) {
				return entry;
			}
		}
		
		return null;
	}
	
	// Gets the entries with the score between 'minScore' (exclusive) and 
	// 'maxScore' (exclusive). If 'excludePlayerId' is defined, entries with that 
	// playerId are ignored.
	public List<HighScoreListEntry> GetEntriesBetweenExclusive( float minScore, 
				float maxScore, string excludePlayerId = null ) 
	{

		List<HighScoreListEntry> list = new List<HighScoreListEntry>();
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.score > minScore && entry.score < maxScore) {
				
				if(excludePlayerId == null || 
					excludePlayerId.CompareTo(entry.playerId) != 0) 
				{

					list.Add(entry);
				}
			}
		}
		
		return list;
	}



	// Changes player identity in the highscore list. Changes all entries with playerId 'oldPlayerId' to
	// 'newPlayerId' with 'newName'. Returns the amount of entries changed.
	public int ChangePlayerIdentity(string oldPlayerId, string newPlayerId, string newName) {
		
		if(oldPlayerId == null) {
			Debug.LogError("HighScoreList::ChangePlayerIdentity - called with " +
							"null oldPlayerId");
			return 0;
		}
		if(newPlayerId == null) {
			Debug.LogError("HighScoreList::ChangePlayerIdentity - called with " +
							"null newPlayerId");
			return 0;
		}
		if(newName == null) {
			Debug.LogError("HighScoreList::ChangePlayerIdentity - called with " +
							"null newName");
			return 0;
		}

		int changed = 0;

		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.playerId.CompareTo(oldPlayerId) == 0) {
				entry.playerId = newPlayerId;
				entry.playerName = newName;
				changed++;
			}
		}
		
		// In ranking mode two old ids may now be one player, so rebuilding brings it back to one
		// entry per player.
		if(changed > 0 && listType == HighScoreListType.RankingList) {
			ReAddEntries();
		}
		
		return changed;
	}
	
	/////////////////////////////////////////////////////////////////////////////////////
	// Tries to add new entry to the list. Returns the score board index if it can make
	// it or null if it can't.
	public int? Add(string playerId, string playerName, float score) {

		return Add(playerId, playerName, DateTime.Now, score);
	}

	// Tries to add new entry to the list. Returns the score board index if it can make
	// it or null if it can't.
	public int? Add(HighScoreListEntry entry) {
		
		return Add(entry.playerId, entry.playerName, entry.performedAt, entry.score);
	}
	
	// gets a copy of the entry list
	public List<HighScoreListEntry> GetEntries() {
		return new List<HighScoreListEntry>(entries);	
	}

	// Tries to add new entry to the list. Returns the score board index if it can make
	// it or null if it can't.
	public int? Add(string playerId, string playerName, DateTime performDate, float score) {
		
		// Rejects null ids and names, and dates outside the window. Otherwise finds the first
		// entry with a lower score and inserts before it, so ties go after the existing entries.
		int? onBoardIndex = null;
		
		if(playerId == null) {
			Debug.LogError("HighScoreList::Add - tried to add null playerId with score " + score);
			return null;
		}
		if(playerName == null) {
			Debug.LogError("HighScoreList::Add - tried to add null playerName with score " + score);
			return null;
		}

		if(scoresKeepStart != null && performDate < scoresKeepStart) {
			return null;
		}
		if(scoresKeepEnd != null && performDate > scoresKeepEnd) {
			return null;
		}
		
		int i;
		for(i = 0; i < entries.Count; i++) {
			
			HighScoreListEntry entry = entries[i];
			
			if(entry.score < score) {
				onBoardIndex = i;
				break;
			}
			
			// In ranking mode, if the same *player* already has a greater or equal
			// score in the list, the new score isn't added.
			
			if(entry.score >= score && entry.playerId.CompareTo(playerId) == 0 &&
					listType == HighScoreListType.RankingList)
			{
				return null;
			}
		}
		
		// We couldn't put it on board after any of the previous scores.
		if(onBoardIndex == null) {

			// Do we have room to add the score anyway?
			if(maxEntries == 0 || entries.Count < maxEntries) {
				onBoardIndex = entries.Count;
			}
		}

		// Score didn't make it on the board.
		if(onBoardIndex == null) {
			return null;
		}
		
		entries.Insert(onBoardIndex.Value, 
						new HighScoreListEntry(playerId, playerName, score, performDate));
		
		// If ranking mode, -> only one entry per player!
		if(listType == HighScoreListType.RankingList) {
			
			// Removes this player's older, lower entries. After RemoveAt the index is not stepped
			// back, so two entries in a row from the player would leave the second.
			for(i = onBoardIndex.Value + 1; i < entries.Count; i++) {
				if(entries[i].playerId.CompareTo(playerId) == 0) {
					entries.RemoveAt(i);
				}
			}
		}
			
		// If too many entries, remove them
		if(maxEntries > 0 && entries.Count > maxEntries) {

			entries.RemoveRange(maxEntries, entries.Count - maxEntries);
		}
		
		return onBoardIndex;
	}
	
	
	// Figures out by the score and playerId would the score make it to the list
	// or does the player already have a better score present.
	public bool IsPlayersBestScore(string playerId, float score) {
		
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.playerId.CompareTo(playerId) == 0) {
				
				if(entry.score > score) { return false; }
				
				if(entry.score <= score) {
					return true;
				}
			}
			
			if(entry.score < score) {
				return true;
			}
		}
		
		// Is there still room on the board?
		
		if(maxEntries == 0 || entries.Count < maxEntries) { return true; }
		
		return false;
	}
	
	// Checks the index score would be placed. Returns the index right below the score.
	public int? GetWouldBeIndex(float score) {
		
		for(int i = 0; i < entries.Count; i++) {
		
			if(entries[i].score < score) {
				return i;
			}
		}
		
		if(maxEntries > 0 && entries.Count >= maxEntries) { return null; }
		
		return entries.Count;
	}
	
	// Gets the next better score entry than 'score'. The best entry would be
	// the first and entries are in descending order.
	public HighScoreListEntry GetNextBetter(float score)
	{
		HighScoreListEntry prevEntry = null;
		
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.score <= score) {
				return prevEntry;
			}
			prevEntry = entry;
		}
		
		return prevEntry;
	}
	
	// Checks if playerId has score in highscorelist.
	public bool HasMatchingScore(string playerId, float score) {
		
		foreach(HighScoreListEntry entry in entries) {
			
			if(entry.playerId.CompareTo(playerId) == 0 && entry.score == score) {
				return true;
			}
		}
		return false;
	}
}

public class HighScoreListEntry {
	
	public string playerId;
	public string playerName;
	public float score;
	
	public DateTime performedAt;
	
	public HighScoreListEntry(string playerId, string playerName, float score, 
		DateTime performedAt) 
	{
		this.playerId = playerId;
		this.playerName = playerName;
		this.score = score;
		this.performedAt = performedAt;
	}
	
	public HighScoreListEntry(HighScoreListEntry other) {
		playerId = other.playerId;
		playerName = other.playerName;
		score = other.score;
		performedAt = other.performedAt;
	}
}
