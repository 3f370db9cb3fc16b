/*
 * Runs the country picker window. Keys or Continue close it and resume the game, while a short tap
 * on a list entry sets the player's country and then closes it.
 */
using UnityEngine;

public class CountrySelectionWindowController : WindowController {

    public MenuCountrySelectionList countrySelectionList;
    public Collider scrollAreaCollider;

    void OnEnable () {
        GameManager gm = GameManager.Instance;
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) {
            Continue();
        }
    }

    public void Continue () {
        DeactivateWindow();
        GameManager.Instance.ContinueAfterMenu();
    }

    public void ReleaseHandler (GestureInfo gestureInfo) {
        Ray ray = Camera.main.ScreenPointToRay(gestureInfo.LastTouch.position);

        // Touches held longer than 0.2 s, or ones that moved, are treated as scrolling rather than
        // a selection.
        if (gestureInfo.GetTotalDeltaTime() > 0.2 || gestureInfo.isMoveGesture) return;

        RaycastHit centerHit;
        // The tap must first land inside the scroll area, so taps outside the list area are
        // ignored even if an entry lies under them.
        if (scrollAreaCollider.Raycast(ray, out centerHit, 1000f)) {

            RaycastHit hit;
            // The second ray tests only objects on the CountrySelector layer.
            int mask = 1 << LayerMask.NameToLayer("CountrySelector");
            if (Physics.Raycast(ray, out hit, 1000f, mask)) {
                Collider hitCollider = hit.collider;
                CountrySelectionEntry entry = hitCollider.gameObject.GetComponent<CountrySelectionEntry>();
                if (entry != null) {
                    string countryCode = entry.GetCountryCode();

                    string oldCountryCode = GameManager.Instance.PlayerCountryCode;

                    GameManager.Instance.PlayerCountryCode = countryCode;
                    // Saving happens only when the code actually changed; the window closes either
                    // way.
                    if (countryCode != oldCountryCode) {
                        SaveLoad.Save();
                    }

                    Continue();

                    return;
                }
            }
        }
    }
}
