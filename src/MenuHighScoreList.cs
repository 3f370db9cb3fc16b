/*
 * Rebuilds the menu high score view from a HighScoreList. Old rows are destroyed, then a prefab
 * row is spawned for each entry with its 1-based rank, name and two-decimal score. Friend styling
 * comes from GameManager, and the scroll length is set from the row count.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuHighScoreList : MonoBehaviour {
	
	public MenuHighScoreListEntry entryPrefab;
	
	public tk2dUIScrollableArea scrollableArea;
	
	public float entryYSpacing = 0.5f;
	
	public List<MenuHighScoreListEntry> entries = new List<MenuHighScoreListEntry>();
	
	void Start() {
		if(scrollableArea == null) {
			Debug.LogError("Scrollable area not set.");	
		}
	}
	
	public void SetEntries(HighScoreList list) {
		
		foreach(MenuHighScoreListEntry entry in entries) {
			Destroy(entry.gameObject);
		}
		entries.Clear();

		// Content height starts at two spacings and grows by one per row; with spacing 0.5 and 10
		// rows it reaches 6.0.
		float scrollContentHeight = 2.0f * entryYSpacing;
		// GetEntry returns null past the end, which ends the loop; each call returns a copy.
		for(int i = 0; list.GetEntry(i) != null; i++) {

			HighScoreListEntry entry = list.GetEntry(i);
			
			MenuHighScoreListEntry newEntry = 
					Instantiate(entryPrefab) as MenuHighScoreListEntry;
			
			bool isFriend = Singleton<GameManager>.Instance.IsFriend(entry.playerId);
			
			newEntry.SetRanking(i+1, isFriend);
			
			string playerName = entry.playerName;
			// Entries whose player id is "Me" get " (Invisible)" added to the shown name.
			if(entry.playerId == "Me") {
				playerName += " (Invisible)";
			}
			
			newEntry.SetName(playerName, isFriend);
			newEntry.SetScore(string.Format("{0:0.00}", entry.score), isFriend);
			
			newEntry.transform.parent = transform;
			newEntry.transform.localPosition = new Vector3(0, -i*entryYSpacing, 0);
			
			entries.Add(newEntry);
			scrollContentHeight += entryYSpacing;
		}
		
		if(scrollableArea != null) {
			scrollableArea.ContentLength = scrollContentHeight + transform.localPosition.y;
			scrollableArea.Value = 0;
		}
	}
}
