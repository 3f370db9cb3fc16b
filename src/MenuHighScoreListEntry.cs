/*
 * Shows one high score row, with separate normal and friend text objects for rank, name and score.
 * Each setter hides both and shows the one chosen by isFriend. Names with characters the tk2d font
 * lacks fall back to a system-font TextMesh. Text after a comma in the name is read as a country
 * code that picks the flag sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuHighScoreListEntry : MonoBehaviour {
	
	public tk2dTextMesh rankingText;
	public tk2dTextMesh rankingTextFriend;
	
	public tk2dTextMesh nameText;
	public TextMesh nameTextSysFont;
	public tk2dTextMesh nameTextFriend;
	public TextMesh nameTextFriendSysFont;
	
	public tk2dTextMesh scoreText;
	public tk2dTextMesh scoreTextFriend;

	public SpriteRenderer countryFlagRenderer;

	/// <summary>
	/// Static, so the shared system-font material is set up only once, by the first row to wake.
	/// </summary>
	static bool sysFontShaderChanged = false;

	void Awake() {
		
		if(!sysFontShaderChanged) {
			ChangeSysFontShader();
			sysFontShaderChanged = true;
		}
	}

	// Changes system font shader to have 3D Text Shader (AA: Render Queue 3100)
	private void ChangeSysFontShader() {
		
		MeshRenderer renderer = 
				nameTextSysFont.GetComponent<MeshRenderer>();

		// Edits the shared material, so the colour and shader reach every renderer that uses it.
		Material mat = renderer.sharedMaterial;
		mat.color = Singleton<GameManager>.Instance.sysFontColor;
		
		Shader textShader = Shader.Find("GUI/3D Text Shader");
		
		// If the shader is not found, the colour is still applied but the old shader stays.
		if(textShader == null) {
			return;
		}

		mat.shader = textShader;
	}

	public void SetRanking(int ranking, bool isFriend) {

		rankingText.gameObject.SetActive(false);
		rankingTextFriend.gameObject.SetActive(false);
		
		tk2dTextMesh textMesh = rankingText;
		
		if(isFriend) {
			textMesh = rankingTextFriend;	
		}
		
		textMesh.gameObject.SetActive(true);
		textMesh.text = ranking.ToString();
		textMesh.Commit();
	}
	
	public void SetName(string name, bool isFriend) {

		nameTextSysFont.gameObject.SetActive(false);
		nameText.gameObject.SetActive(false);
		nameTextFriendSysFont.gameObject.SetActive(false);
		nameTextFriend.gameObject.SetActive(false);
		
		TextMesh systemTextMesh = nameTextSysFont;
		tk2dTextMesh textMesh = nameText;
		
		if(isFriend) {
			systemTextMesh = nameTextFriendSysFont;
			textMesh = nameTextFriend;	
		}
		
		// "Player, FI" shows "Player" and looks up flag "fi"; with no comma the code stays null
		// and GameManager's lookup decides.
		string[] splitted = name.Split(',');
		
		string playerName = splitted[0].Trim();
		string countryCode = null;
		if(splitted.Length > 1) {
			countryCode = splitted[1].Trim().ToLower();
		}

		// The whole unsplit string is tested, so characters in the country part also count.
		if(textMesh.HasUnsupportedCharacters(name)) {
			systemTextMesh.gameObject.SetActive(true);
			systemTextMesh.text = playerName;
		}
		else {
			textMesh.gameObject.SetActive(true);
			textMesh.text = playerName;
			textMesh.Commit();
		}

		Sprite sprite = Singleton<GameManager>.Instance.GetCountryFlagSprite(countryCode);
		
		if(sprite == null) {
			countryFlagRenderer.gameObject.SetActive(false);
		}
		else {
			countryFlagRenderer.gameObject.SetActive(true);
			countryFlagRenderer.sprite = sprite;
		}
	}
	
	public void SetScore(string score, bool isFriend) {
		
		scoreText.gameObject.SetActive(false);
		scoreTextFriend.gameObject.SetActive(false);
		
		tk2dTextMesh textMesh = scoreText;
		
		if(isFriend) {
			textMesh = scoreTextFriend;	
		}
		
		textMesh.gameObject.SetActive(true);
		textMesh.text = score;
		textMesh.Commit();
	}
}
