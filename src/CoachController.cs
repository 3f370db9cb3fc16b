/*
 * Drives an on-screen coach that reacts to the player's previous throw with a message, a face and
 * a sound. One instance survives scene loads. On each load it waits for the scene's player, throw
 * line and message objects to exist, then runs one feedback pass. That pass picks a praise tier
 * from the throw distance, adds at most one tip about timing, angle or speed, shows the matching
 * face and plays a sound, then returns to the neutral face two seconds later. Update separately
 * shows or hides the message text depending on the throw phase.
 */
using System.Collections;
using UnityEngine;

public class CoachController : Singleton<CoachController> {

    public GameObject neutralVisualization, instructVisualization, happyVisualization;
    public PlayerControl player;
    public GameObject throwLine;
    public AudioClip[] happySounds, neutralSounds, unhappySounds;
    public tk2dTextMesh ourMessage;

    /// <summary>
    /// Time.time when the current scene was loaded; Update waits 0.7 s past it before showing the
    /// message.
    /// </summary>
    float levelStartTime;

    // Use this for initialization
    void  Start () {
        // A second coach that arrives with a reloaded scene destroys itself, so only one persists.
        if (Instance != this) {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        // The engine calls OnLevelWasLoaded for scenes loaded after this one; calling it here
        // gives the first scene the same setup.
        OnLevelWasLoaded();
    }
	
    void OnLevelWasLoaded () {
        StartCoroutine(InitializeSelf());
        levelStartTime = Time.time;
    }

    IEnumerator InitializeSelf () {
        // Each loop waits one frame at a time until the named object exists. References are
        // therefore filled in the order player, throw line, message, and DecideAction starts only
        // after all three are found.
        while (GameObject.Find("JavelinMan") == null) {
            yield return true;
        }
        player = GameObject.Find("JavelinMan").GetComponent<PlayerControl>();

        while (GameObject.Find("ThrowLine") == null) {
            yield return true;
        }
        throwLine = GameObject.Find("ThrowLine");

        while (GameObject.Find("CoachMessage") == null) {
            yield return true;
        }
        ourMessage = GameObject.Find("CoachMessage").GetComponent<tk2dTextMesh>();

        StartCoroutine(DecideAction());
    }

    IEnumerator DecideAction () {
        yield return new WaitForSeconds(0.3f);
        int throwNumber = GameManager.Instance.GetThrowNumber();

        // This greeting applies only to the very first session with no throws yet; a later session
        // with zero throws gets the shorter greeting below.
        if (GameManager.Instance.gameStartCount == 0 && GameManager.Instance.GetThrowNumber() == 0) {
            Say("Welcome! Tap the question mark\nfor throwing instructions!");
            SetActiveVisualization(neutralVisualization);
        }
        else if (GameManager.Instance.GetThrowNumber() == 0) {
            Say("Welcome.\nLet's throw some javelin!");
            SetActiveVisualization(neutralVisualization);
        }
        else {
            ThrowRecord lastThrow = GameManager.Instance.GetPreviousThrowRecord();
            string message = string.Empty;

            Feeling feeling;

            // Tiers use strict greater-than and are checked from the top, so exactly 140 lands in
            // the >120 tier; anything above 80 counts as happy.
            if (lastThrow.throwResultDistance > 150f) {
                message += STools.RandomSelect<string>(
                    "EPIC THROW!!!!!\n"
                );
                SetActiveVisualization(happyVisualization);
                feeling = Feeling.Happy;
            }
            else if (lastThrow.throwResultDistance > 140f) {
                message += STools.RandomSelect<string>(
                    "UNBELIEVABLE THROW!!!!\n",
                    "MONUMENTAL THROW!!!!\n"
                );
                SetActiveVisualization(happyVisualization);
                feeling = Feeling.Happy;
            }
            else if (lastThrow.throwResultDistance > 120f) {
                message += STools.RandomSelect<string>(
                    "MAGICAL THROW!!!\n",
                    "STUNNING THROW!!!\n"
                );
                SetActiveVisualization(happyVisualization);
                feeling = Feeling.Happy;
            }
            else if (lastThrow.throwResultDistance > 100f) {
                message += STools.RandomSelect<string>(
                    "TERRIFIC THROW!!!\n",
                    "SUPERIOR THROW!!!\n",
                    "AWESOME THROW!!!\n"
                );
                SetActiveVisualization(happyVisualization);
                feeling = Feeling.Happy;
            }
            else if (lastThrow.throwResultDistance > 90f) {
                message += STools.RandomSelect<string>(
                    "Great Throw!!\n",
                    "Very Good Throw!!\n",
                    "Beautiful Throw!!\n"
                );

                feeling = Feeling.Happy;
                SetActiveVisualization(happyVisualization);
            }
            else if (lastThrow.throwResultDistance > 80f) {
                message += "Good throw!\n";
                SetActiveVisualization(happyVisualization);
                feeling = Feeling.Happy;
            }
            else if (lastThrow.throwResultDistance > 50f) {
                if (lastThrow.throwResultDistance > 70f) {
                    message += "Decent throw.\n";
                }
                SetActiveVisualization(neutralVisualization);
                feeling = Feeling.Neutral;
            }
            else {
                SetActiveVisualization(instructVisualization);
                feeling = Feeling.Unhappy;
            }        

            // Only one tip is added, checked in the order timing, angle, speed. A positive
            // aimError means late: 0.45 gives "a bit too late", while 0.6 or more gives "way too
            // late".
            if (lastThrow.aimError > 0.3f) {
                string howmuch = "way";
                if (lastThrow.aimError < 0.6f) {
                    howmuch = "a bit";
                }
                message += "Throw start was " + howmuch + " too late.";
            }
            else if (lastThrow.aimError < -0.5f) {
                string howmuch = "way";
                if (lastThrow.aimError > -1f) {
                    howmuch = "a bit";
                }
                message += "Throw start was " + howmuch + " too early.";
            }
            else if (lastThrow.javelinAngle < 20f) {
                message += STools.RandomSelect<string>(
                    "Try to aim higher.",
                    "Aim higher.",
                    "Try aiming higher."
                );
            }
            else if (lastThrow.javelinAngle > 65f) {
                message += STools.RandomSelect<string>(
                    "Try to aim lower.",
                    "Aim lower.",
                    "Try aiming lower."
                );
            }
            else if (lastThrow.throwResultDistance < 80f) {
                message += STools.RandomSelect<string>(
                    "Work on running faster.",
                    "Try to run faster.",
                    "Run as fast as you can."
                );
            }

            // While the super skill or country selection window is open, the coroutine ends here
            // with no message, no sound and no timed return to the neutral face.
            if (Singleton<GameManager>.Instance.superSkillInfoWindow != null &&  Singleton<GameManager>.Instance.superSkillInfoWindow.gameObject.activeInHierarchy) 
                yield break;

            if (Singleton<GameManager>.Instance.countrySelectionWindow != null &&  Singleton<GameManager>.Instance.countrySelectionWindow.gameObject.activeInHierarchy) 
                yield break;
            

            Say(message);

            AudioClip[] audioClips;
            if (feeling == Feeling.Happy) {
                audioClips = happySounds;
            } else if (feeling == Feeling.Neutral) {
                audioClips = neutralSounds;
            } else {
                audioClips = unhappySounds;
            }

            // The sound is skipped while the game menu is on, but the message and face still
            // change.
            if (!GameManager.Instance.IsGameMenuOn()) {
                AudioSource.PlayClipAtPoint(STools.RandomSelect(audioClips), transform.position);
            }
            

            // The reaction face stays up for two seconds before switching back to neutral.
            yield return new WaitForSeconds(2.0f);

            SetActiveVisualization(neutralVisualization);
        }
    }

    /// <summary>
    /// Clears and hides the text; Update shows it again in the next Starting phase.
    /// </summary>
    public void DisableMessage () {
        ourMessage.text = string.Empty;
        ourMessage.gameObject.SetActive(false);
    }

    public void DisableVisualization () {
        SetActiveVisualization(null);
    }

    /// <summary>
    /// Hides all three faces first so at most one is ever shown; passing null leaves them all
    /// hidden, which DisableVisualization relies on.
    /// </summary>
    void SetActiveVisualization (GameObject visualization) {
        neutralVisualization.SetActive(false);
        instructVisualization.SetActive(false);
        happyVisualization.SetActive(false);
        if (visualization != null) visualization.SetActive(true);
    }

    void Say (string message) {
        // Only sets the text; whether the text is visible is left to Update.
        ourMessage.text = "Coach: " + message;
    }

    void Update (){
        // The message shows only during the Starting phase, once 0.7 s have passed since the scene
        // loaded and no game menu is on; in any other phase it is cleared and hidden.
        if (player.GetCurrentThrowPhase() == PlayerControl.ThrowPhase.Starting) {
            if (Time.time - levelStartTime > 0.7f && !ourMessage.gameObject.activeInHierarchy && !GameManager.Instance.IsGameMenuOn()) {
                ourMessage.gameObject.SetActive(true);
            }
        }
        else {
            if (ourMessage.gameObject.activeInHierarchy) {
                ourMessage.text = string.Empty;
                ourMessage.gameObject.SetActive(false);
            }
        }
    }

    enum Feeling {
        Happy, Neutral, Unhappy
    }
}
