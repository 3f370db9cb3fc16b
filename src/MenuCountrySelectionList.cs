/*
 * Builds a grid of country selection entries under this object. It makes one entry for each
 * CountryArrays abbreviation that has a flag sprite, in alphabetical order, then sizes the scroll
 * area to fit.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuCountrySelectionList : MonoBehaviour {

	public CountrySelectionEntry entryPrefab;
	public tk2dUIScrollableArea scrollableArea;
	public List<CountrySelectionEntry> entries = new List<CountrySelectionEntry>();
	
	public float scale = 1.5f;
	
	void Start() {
		if(scrollableArea == null) {
			Debug.LogError("Scrollable area not set.");	
		}
	}
	
	public void SetEntries() {
		
		foreach(CountrySelectionEntry entry in entries) {
			Destroy(entry.gameObject);
		}
		entries.Clear();
		
		// Sorts a clone, so the shared CountryArrays array keeps its own order.
		string[] abbreviations = (string[])CountryArrays.Abbreviations.Clone();
		System.Array.Sort(abbreviations);
		
		float entryHeight = 1.25f * scale;
		float start = 2.0f;
		int i = 0;
		float xPosition = start;
		float yPosition = -1 * entryHeight;
		float xMax = 25.0f;
		float horizSpace = 2.5f * scale;
		float vertSpace = 3.0f * scale;
		
		float contentHeight = 0;
		
		foreach(string abbr in abbreviations) {
			
			if(Singleton<GameManager>.Instance.GetCountryFlagSprite(abbr) == null) {
				continue;
			}
			
			CountrySelectionEntry entry = Instantiate(entryPrefab) as CountrySelectionEntry;
			entry.SetCountryCode(abbr);
			entry.gameObject.name = "CountryEntry-" + abbr;
			entry.transform.parent = transform;
			// Negating the x scale mirrors each entry horizontally.
			entry.transform.localScale = new Vector3(-scale, scale, scale);
			
			// Entries step 2.5 × scale to the right, and past x 25 a new row starts 3 × scale
			// lower. With scale 1.5, x runs 2, 5.75 and on to 24.5, and 28.25 wraps, giving seven
			// per row.
			if(i > 0) {
				xPosition += horizSpace;
			}
			if(xPosition > xMax) {
				xPosition = start;
				yPosition -= vertSpace;
				contentHeight += vertSpace;
			}
			
			entry.transform.localPosition = new Vector3(xPosition, yPosition, 1.0f);
			entries.Add(entry);
			
			i++;
		}
		
		if(scrollableArea != null) {
			scrollableArea.ContentLength = contentHeight + transform.localPosition.y;
			scrollableArea.Value = 0;
		}
	}
}
