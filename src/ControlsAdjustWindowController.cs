/*
 * Closes the controls adjustment window on Space, Return, Escape or a Continue call, then reads
 * and saves the new button positions and resumes the game.
 */
using UnityEngine;

public class ControlsAdjustWindowController : WindowController {

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) {
            Continue();
        }
    }

    public void Continue () {
        GameManager.Instance.adjustingControls = false;
        DeactivateWindow();
        GameManager.Instance.ReadButtonPositions();
        SaveLoad.Save();
        GameManager.Instance.ContinueAfterMenu();
    }
}
