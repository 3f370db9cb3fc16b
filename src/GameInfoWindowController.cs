/*
 * Info window that shows the game version in its heading and closes on Space, Return, Escape or
 * Continue, resuming play. It passes the privacy policy request to the game manager.
 */
using UnityEngine;

public class GameInfoWindowController : WindowController {

    public tk2dTextMesh heading;

    void Start () {
        heading.text = "Javelin Masters " + GameManager.Instance.GetVersion();
    }

    void Update () {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) {
            Continue();
        }
    }

    public void Continue () {
        DeactivateWindow();
        GameManager.Instance.ContinueAfterMenu();
    }

    public void PrivacyPolicy () {
        GameManager.Instance.OpenPrivacyPolicy();
    }
}
