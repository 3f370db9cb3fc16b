/*
 * Holds the country code for one row of the country list. It shows the code as text, shows the
 * flag sprite only when the game manager returns one, and hands the code back to the selection
 * window.
 */
using UnityEngine;

public class CountrySelectionEntry : MonoBehaviour {

    public tk2dTextMesh countryCodeText;
    public SpriteRenderer countryFlagRenderer;

    string countryCode = string.Empty;

    public void SetCountryCode (string countryCode) {
        this.countryCode = countryCode;

        Sprite countrySprite = GameManager.Instance.GetCountryFlagSprite(countryCode);
        if (countrySprite == null) {
            countryFlagRenderer.gameObject.SetActive(false);
        }
        else {
            countryFlagRenderer.gameObject.SetActive(true);
            countryFlagRenderer.sprite = countrySprite;
        }

        countryCodeText.text = countryCode;
    }

    public string GetCountryCode () {
        return countryCode;
    }
}
