using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using System;
using System.Collections;
using System.Globalization;

public class GameManager : Singleton<GameManager> {
    // Inspector UI stuff
    [HideInInspector]
    public int assumedScreenDpi = 219; // good for Google Nexus 7 tablet

    public PlayerControl player;
    public GameObject throwLine;
    public GameObject throwStartLine;
    public GameObject distanceFlagPrefab;
    public GameObject sessionBestFlagPrefab;
    public GameObject alltimeBestFlagPrefab;
    public GameObject friendFlagPrefab;
    public GameObject worldDailyTopFlagPrefab;
    public GameObject worldAlltimeTopFlagPrefab;
    public ResultWindowController resultWindowPrefab;
    private ResultWindowController resultWindow;
    public WindowController superSkillInfoWindowPrefab;
    public SuperSkillWindowController superSkillInfoWindow;
    public ScoresWindowController leaderboardsWindowPrefab;
    private ScoresWindowController leaderboardsWindow;
    public WindowController gameMenuWindowPrefab;
    private GameMenuWindowController gameMenuWindow;
    public SettingsWindowController settingsWindowPrefab;
    private SettingsWindowController settingsWindow;
    public ControlsAdjustWindowController controlsAdjustWindowPrefab;
    private ControlsAdjustWindowController controlsAdjustWindow;
    public GameInfoWindowController gameInfoWindowPrefab;
    private GameInfoWindowController gameInfoWindow;
    public RateWindowController rateWindowPrefab;
    private RateWindowController rateWindow;
    public WelcomeWindowController welcomeWindowPrefab;
    private WelcomeWindowController welcomeWindow;
    public CountrySelectionWindowController countrySelectionWindowPrefab;
    public CountrySelectionWindowController countrySelectionWindow;

    private tk2dUIItem superSkillInfoButton;
    private GameObject helpGameObject;
    public tk2dUIItem helpButton;
    public tk2dUIItem countryButton;

    private Transform centerCameraAnchor;

    public bool loadGameAtStartup = true;

    public bool askRating = false;
    public int gameStartCount = 0;


    // Latest version info set which code edit.
    // Update this anytime you release a new build!!!!
    string gameVersion = "1.4.2";

    string playerId = "Me";
    string playerName = "Me";
    string playerCountryCode; // null if not yet resolved, empty string if failed to resolve

    public enum SOMEStatus {
        none,
        initializing,
        loggingIn,
        fetchingInfo,
        sendingInfo,
        connectFailed,
        connected,
        fetchingUpdatedInfo,
        sendingUpdatedInfo
    }
    private SOMEStatus currentSOMEStatus = SOMEStatus.none;
    private float lastSOMEStatusUpdateTime; // helps us keep track of keeping "pending status" around for at least some time
    private float onFacebookInitCompleteLastExecuteTime = -10f; // this informs us that we shouldn't meddle with the commonly called Login + OnFacebookInitComplete calls
    private bool facebookInitCalled;
    private float timeScaleBeforeSomeSuspend;

    bool ratingAsked = false;
    bool shouldAskCountryCode = false;

    public bool restarted = false;
    public bool xiitor = false; // Checks for cheaters


    // Facebook stuff
    Dictionary<string, FacebookFriendInfo> friends = new Dictionary<string, FacebookFriendInfo>();
    public List<string> joinedInvitedFriends = new List<string>();
    public Dictionary<string, List<string>> pendingInvites = new Dictionary<string, List<string>>();

    public string devFBIdAndName = null;

    Dictionary<string, FacebookFriendInfo> devFriends = new Dictionary<string, FacebookFriendInfo>() {
        { "100000000001", new FacebookFriendInfo("100000000001", "Dev Tester One", true) },
        { "100000000002", new FacebookFriendInfo("100000000002", "Dev Tester Two", true) },
        { "Dev Tester Two", new FacebookFriendInfo("Dev Tester Two", "Dev Tester Two", true) }, // temporary stub until we have real FB ids
        { "Dev Tester Three", new FacebookFriendInfo("Dev Tester Three", "Dev Tester Three", true) }, // temporary stub until we have real FB ids
        { "100000000004",new FacebookFriendInfo("100000000004","Dev Tester Four",true)}
    };
    List<string> devJoinedInvitedFriends = new List<string>();

    // Country related
    Dictionary<string, Sprite> countryFlagSprites = new Dictionary<string, Sprite>();

    // Our own high score lists
    ThrowRecord currentThrowRecord = null;
    ThrowRecord previousThrowRecord = null;
    List<ThrowRecord> throwRecords = new List<ThrowRecord>();

    HighScoreList _friendTop = null;
    HighScoreList _worldDailyTop = null;
    HighScoreList _worldAlltimeTop = null;

    public HighScoreListEntry targetFriendTopEntry; // friend who is just better
    public HighScoreListEntry targetWorldDailyTopEntry; // world rank person who is just better
    public HighScoreListEntry targetWorldAlltimeTopEntry; // world rank person who is just better

    public bool worldTopFetched;
    public bool friendTopFetched;
    float leaderBoardsRefreshTime = 0f;

    // Save file stuff
    public float todaysBestResult = 0f;
    public float tbrut;
    public string tbrs;

    private float alltimeBestResult = 0f;
    public float abrut;
    public string abrs;

    public float AlltimeBestResult {
        get { return alltimeBestResult; }
        set { alltimeBestResult = value; }
    }

    public float previousTodaysBestResult;
    public float previousAlltimeBestResult;

    public int? previousWorldDailyTopRank;
    public int? previousWorldAlltimeTopRank;
    public int? previousFriendTopRank;

    public float? previousWorldDailyTopScore;
    public float? previousWorldAlltimeTopScore;
    public float? previousFriendTopScore;

    public string todayString;

    public string GetVersion() {
        return gameVersion;
    }

    public string GetOS() {
        #if UNITY_IOS
        return "iOS";
        #elif UNITY_ANDROID
        return "Android";
        #else
        return "Unknown";
        #endif
    }

    public string PlayerName {
        get {
            return playerName;
        }
        set {
            playerName = value;
        }
    }

    public string PlayerId {
        get {
            return playerId;
        }
        set {
            playerId = value;
        }
    }

    public string PlayerCountryCode {
        get {
            return playerCountryCode;
        }
        set {
            playerCountryCode = value;
            SetCountryButtonFlag();
        }
    }

    public void SetLoadedPlayerCountryCode(string code) {
        playerCountryCode = code; /// do not use plain set because that would trigger a "user just set" update
    }

    private void SetCountryButtonFlag() {
        if (countryButton != null) {
            Sprite flagSprite;
            bool wasActive = countryButton.gameObject.activeInHierarchy; /// oddity 1 in Unity: if object is inactive we have to activate it to modify but we have to set it back to inactive
            countryButton.gameObject.SetActive(true);
            SpriteRenderer spriteRenderer = countryButton.gameObject.GetComponentInChildren<SpriteRenderer>();
            if ((flagSprite = Singleton<GameManager>.Instance.GetCountryFlagSprite(playerCountryCode)) != null) {
            } else {
                flagSprite = null; /// default to no flag at all
            }
            spriteRenderer.sprite = flagSprite;
            countryButton.gameObject.SetActive(wasActive);
        } else {
            Debug.LogError("GameManager::SetCountryButtonFlag - country button was null - could not set flag sprite for country " + playerCountryCode);
        }
    }

    public Color sysFontColor;
    public Color enabledButtonColor;
    public Color selectedButtonColor;
    public Color disabledButtonColor;

    public GameObject watermarkText;

    public Dictionary<string, float> superSkillDistances = new Dictionary<string, float>(); /// store throw results for last 7 days (today's included)
    public Dictionary<string, float> ssduts = new Dictionary<string, float>(); /// store throw times for last 7 days (today's included)
    public Dictionary<string, string> ssds = new Dictionary<string, string>(); /// store throw SRs for last 7 days (today's included)

    void Awake() {

    }

    void Start() {
        if (GameManager.Instance != this) {
            Destroy(gameObject);
            return;
        }

        // Don't waste battery on CPU or GPU more than necessary
        Application.targetFrameRate = 60;

        SetButtonDefaultPositions();

        // Initialize date/time-related stuff
        todayString = FormatAsDate(DateTime.Now);

        // Get data if we are out there in the wilderness away from home
        // NOTE: can't load player info because we haven't queried FB about the name, etc.
        SaveLoad.Load();

        GA.SettingsGA.Build = gameVersion;
        SelsarenScoresApi.Instance.appVersion = gameVersion;
        SelsarenScoresApi.Instance.osInfo = GetOS();

        if (PlayerId == "Me") {
            StartCoroutine(GetScoresFromServer());
        } else { /// if we (re)appeared and we have logged in we may get to rejoin the lists ...
            Loginfb();
        }

        DontDestroyOnLoad(this.gameObject);

        StartCoroutine(SetScene());

        AdManager.Instance.InitializeAds();

        gestureReader.RegisterPressHandler(PressHandler);
        gestureReader.RegisterMoveHandler(MoveHandler);
        gestureReader.RegisterReleaseHandler(ReleaseHandler);

        GA.API.Design.NewEvent("GameRun", gameStartCount);
    }

    void OnLevelWasLoaded() {
        if (GameManager.Instance != this) {
            Destroy(gameObject);
            return;
        }

        StartCoroutine(SetScene());
    }


    IEnumerator SetScene() {
        reloading = false;

        UpdateTargetTopEntries();

        while (GameObject.Find("JavelinMan") == null) {
            yield return true;
        }
        player = GameObject.Find("JavelinMan").GetComponent<PlayerControl>();

        while (GameObject.Find("ThrowLine") == null) {
            yield return true;
        }
        throwLine = GameObject.Find("ThrowLine");
        throwLine.transform.FindChild("HelpVisualization").gameObject.SetActive(false);

        while (GameObject.Find("ThrowStartLine") == null) {
            yield return true;
        }
        throwStartLine = GameObject.Find("ThrowStartLine");
        throwStartLine.transform.FindChild("HelpVisualization").gameObject.SetActive(false);

        while (GameObject.Find("Anchor (MiddleCenter)") == null) {
            yield return true;
        }
        centerCameraAnchor = GameObject.Find("Anchor (MiddleCenter)").transform;

        while (GameObject.Find("SuperSkillText") == null) {
            yield return true;
        }
        tk2dTextMesh superSkillText = GameObject.Find("SuperSkillText").GetComponent<tk2dTextMesh>();

        while (GameObject.Find("SuperSkillInfoButton") == null) {
            yield return true;
        }
        superSkillInfoButton = GameObject.Find("SuperSkillInfoButton").GetComponent<tk2dUIItem>();

        while (GameObject.Find("GameMenuButton") == null) {
            yield return true;
        }
        gameMenuButton = GameObject.Find("GameMenuButton").GetComponent<tk2dUIItem>();

        while (GameObject.Find("RestartButton") == null) {
            yield return true;
        }
        restartButton = GameObject.Find("RestartButton").GetComponent<tk2dUIItem>();
        restartButton.gameObject.SetActive(false);

        while (GameObject.Find("HelpButton") == null) {
            yield return true;
        }
        helpButton = GameObject.Find("HelpButton").GetComponent<tk2dUIItem>();

        while (GameObject.Find("HelpGameObject") == null) {
            yield return true;
        }
        helpGameObject = GameObject.Find("HelpGameObject");

        while (GameObject.Find("WatermarkText") == null) {
            yield return true;
        }
        watermarkText = GameObject.Find("WatermarkText");
        watermarkText.SetActive(false);

        superSkillInfoButton.OnClick += EnableSuperSkillInfoWindow;

        gameMenuButton.OnClick += EnableGameMenuWindow;

        restartButton.OnClick += RestartNow;

        helpButton.OnClick += EnableHelp;

        isHelpOn = false;
        helpGameObject.SetActive(false);
        helpGameObject.transform.parent = centerCameraAnchor;
        helpGameObject.transform.localPosition = Vector3.zero; // remove the layout animation transform

        while (GameObject.Find("CountryButton") == null) {
            yield return true;
        }
        countryButton = GameObject.Find("CountryButton").GetComponent<tk2dUIItem>();
        SetCountryButtonFlag();
        countryButton.OnClick += EnableCountrySelection;

        resultWindow = Instantiate(resultWindowPrefab) as ResultWindowController;
        resultWindow.gameObject.SetActive(false);
        resultWindow.transform.parent = centerCameraAnchor;

        superSkillInfoWindow = Instantiate(superSkillInfoWindowPrefab) as SuperSkillWindowController;
        superSkillInfoWindow.gameObject.SetActive(false);
        superSkillInfoWindow.transform.parent = centerCameraAnchor;

        leaderboardsWindow = Instantiate(leaderboardsWindowPrefab) as ScoresWindowController;
        leaderboardsWindow.gameObject.SetActive(false);
        leaderboardsWindow.transform.parent = centerCameraAnchor;

        gameMenuWindow = Instantiate(gameMenuWindowPrefab) as GameMenuWindowController;
        gameMenuWindow.gameObject.SetActive(false);
        gameMenuWindow.transform.parent = centerCameraAnchor;

        settingsWindow = Instantiate(settingsWindowPrefab) as SettingsWindowController;
        settingsWindow.gameObject.SetActive(false);
        settingsWindow.transform.parent = centerCameraAnchor;

        controlsAdjustWindow = Instantiate(controlsAdjustWindowPrefab) as ControlsAdjustWindowController;
        controlsAdjustWindow.gameObject.SetActive(false);
        controlsAdjustWindow.transform.parent = centerCameraAnchor;

        gameInfoWindow = Instantiate(gameInfoWindowPrefab) as GameInfoWindowController;
        gameInfoWindow.gameObject.SetActive(false);
        gameInfoWindow.transform.parent = centerCameraAnchor;

        countrySelectionWindow = Instantiate(countrySelectionWindowPrefab) as CountrySelectionWindowController;
        countrySelectionWindow.gameObject.SetActive(false);
        countrySelectionWindow.transform.parent = centerCameraAnchor;

        // Spawn in flags for previous top scores
        if (alltimeBestResult > 0) {
            GameObject bestResultFlag = Instantiate(alltimeBestFlagPrefab) as GameObject;
            Vector3 bestResultFlagPosition = throwLine.transform.position;
            bestResultFlagPosition.x += alltimeBestResult;
            bestResultFlag.transform.position = bestResultFlagPosition;
        }
        if (todaysBestResult > 0 && todaysBestResult != alltimeBestResult) {
            GameObject bestResultFlag = Instantiate(sessionBestFlagPrefab) as GameObject;
            Vector3 bestResultFlagPosition = throwLine.transform.position;
            bestResultFlagPosition.x += todaysBestResult;
            bestResultFlag.transform.position = bestResultFlagPosition;
        }
        if (targetFriendTopEntry != null) {
            GameObject bestResultFlag = Instantiate(friendFlagPrefab) as GameObject;
            Vector3 bestResultFlagPosition = throwLine.transform.position;
            bestResultFlagPosition.x += targetFriendTopEntry.score;
            bestResultFlag.transform.position = bestResultFlagPosition;
        }
        if (targetWorldDailyTopEntry != null) {
            GameObject bestResultFlag = Instantiate(worldDailyTopFlagPrefab) as GameObject;
            Vector3 bestResultFlagPosition = throwLine.transform.position;
            bestResultFlagPosition.x += targetWorldDailyTopEntry.score;
            bestResultFlag.transform.position = bestResultFlagPosition;
        }
        if (targetWorldAlltimeTopEntry != null) {
            GameObject bestResultFlag = Instantiate(worldAlltimeTopFlagPrefab) as GameObject;
            Vector3 bestResultFlagPosition = throwLine.transform.position;
            bestResultFlagPosition.x += targetWorldAlltimeTopEntry.score;
            bestResultFlag.transform.position = bestResultFlagPosition;
        }

        // Spawn in distance flags - one for every 10m up to 250m
        for (int i = 0; i < 25; ++i) {
            GameObject distanceFlag = Instantiate(distanceFlagPrefab) as GameObject;
            Vector3 distanceFlagPosition = throwLine.transform.position;
            distanceFlagPosition.x += (i + 1) * 10;
            distanceFlag.transform.position = distanceFlagPosition;
        }

        if (alltimeBestResult == 0 || PlayerControl.Calc(alltimeBestResult, abrut) == abrs) {
            player.alltimeBestResult = alltimeBestResult;
            player.abrut = Time.time;
            player.abrs = PlayerControl.Calc(alltimeBestResult, player.abrut);
        } else {
            xiitor = true;
            GA.API.Design.NewEvent("Cheat:GM:AlltimeBestResult", alltimeBestResult);
        }

        DateTime throwDay = DateTime.Now;
        for (int i = 0; i < 7; ++i) {
            if (superSkillDistances.ContainsKey(FormatAsDate(throwDay))) {
                if (superSkillDistances[FormatAsDate(throwDay)] == 0 || PlayerControl.Calc(superSkillDistances[FormatAsDate(throwDay)], ssduts[FormatAsDate(throwDay)]) == ssds[FormatAsDate(throwDay)]) {
                    player.superSkillDistances[i] = superSkillDistances[FormatAsDate(throwDay)];
                    player.ssduts[i] = Time.time;
                    player.ssds[i] = PlayerControl.Calc(player.superSkillDistances[i], player.ssduts[i]);
                } else {
                    xiitor = true;
                    GA.API.Design.NewEvent("Cheat:GM:SuperSkillDistance", superSkillDistances[FormatAsDate(throwDay)]);
                }
            }
            throwDay = throwDay.AddDays(-1);
        }
        player.UpdateSuperSkill();
        superSkillText.text = "Super Skill: " + Mathf.RoundToInt(player.superSkill);

        previousThrowRecord = currentThrowRecord;
        currentThrowRecord = new ThrowRecord();
        throwRecords.Add(currentThrowRecord);

        AdManager.Instance.HideAds();
        while (GameObject.Find("ThrowButton") == null) {
            yield return true;
        }
        GameObject throwButton = GameObject.Find("ThrowButton");
        while (GameObject.Find("RunLeftFootButton") == null) {
            yield return true;
        }
        GameObject leftStepButton = GameObject.Find("RunLeftFootButton");
        while (GameObject.Find("RunRightFootButton") == null) {
            yield return true;
        }
        GameObject rightStepButton = GameObject.Find("RunRightFootButton");
        throwButton.transform.parent = centerCameraAnchor;
        leftStepButton.transform.parent = centerCameraAnchor;
        rightStepButton.transform.parent = centerCameraAnchor;

        Vector3 newThrowButtonPos = Camera.main.ScreenPointToRay(throwButtonPos).GetPoint(0.0f);
        newThrowButtonPos.z = throwButton.transform.position.z;
        throwButton.transform.position = newThrowButtonPos;

        Vector3 newLeftStepButtonPos = Camera.main.ScreenPointToRay(leftStepButtonPos).GetPoint(0.0f);
        newLeftStepButtonPos.z = leftStepButton.transform.position.z;
        leftStepButton.transform.position = newLeftStepButtonPos;

        Vector3 newRightStepButtonPos = Camera.main.ScreenPointToRay(rightStepButtonPos).GetPoint(0.0f);
        newRightStepButtonPos.z = rightStepButton.transform.position.z;
        rightStepButton.transform.position = newRightStepButtonPos;

        throwButton.transform.localScale = new Vector3(buttonScale, buttonScale, buttonScale);
        rightStepButton.transform.localScale = new Vector3(buttonScale, buttonScale, buttonScale);
        leftStepButton.transform.localScale = new Vector3(-buttonScale, buttonScale, buttonScale);

        ActivateCountryButton();

        if (gameStartCount == 0 && throwNumber == 0) {
            // welcome window activated from game code
            welcomeWindow = Instantiate(welcomeWindowPrefab) as WelcomeWindowController;
            welcomeWindow.transform.parent = centerCameraAnchor;
            welcomeWindow.ActivateWindow();
        } else {
            // deactivate if any welcome animation gets stuck
            helpButton.gameObject.GetComponent<SimpleObjectMover>().enabled = false;
        }
    }



    public void OpenPrivacyPolicy() {
        Application.OpenURL("http://www.game-site.example/privacypolicy.php");
    }



    public void EnableHelp() {
        StartCoroutine(EnableHelpRoutine());
    }

    public void EnableCountrySelection() {
        if (!countrySelectionWindow.gameObject.activeInHierarchy && !resultWindow.gameObject.activeInHierarchy && player.GetCurrentThrowPhase() != PlayerControl.ThrowPhase.Throwing) {
            player.enabled = false;
            Score.Instance.gameObject.SetActive(false);
            Singleton<PlayerControl>.Instance.HideTouchControlButtons();
            helpButton.gameObject.SetActive(false);
            Singleton<CoachController>.Instance.DisableMessage();
            helpGameObject.SetActive(false);
            countrySelectionWindow.ActivateWindow();
            countrySelectionWindow.countrySelectionList.SetEntries();
        }
    }

    public bool IsFriend(string friendPlayerId) {
        if (PlayerId == friendPlayerId) {
            return true;
        }
        if (friends.ContainsKey(friendPlayerId)) {
            return true;
        }
        return false;
    }


    IEnumerator EnableHelpRoutine() {
        if (!isHelpOn) {
            if (welcomeWindow != null && welcomeWindow.gameObject.activeInHierarchy) {
                welcomeWindow.DeactivateWindow();
                // run window closing animation
                yield return new WaitForSeconds(welcomeWindow.moveAnimationTime);
            }

            player.ShowTouchControlButtons();

            helpGameObject.SetActive(true);
            helpButton.gameObject.SetActive(false);
            gameMenuButton.gameObject.SetActive(false);
            isHelpOn = true;
            Singleton<CoachController>.Instance.DisableMessage();
            superSkillInfoButton.gameObject.SetActive(false);
            countryButton.gameObject.SetActive(false);
        }
    }

    bool isHelpOn = false;
    public bool IsHelpOn() {
        return isHelpOn;
    }

    public void DisableHelpButtons() {
        helpButton.gameObject.SetActive(false);
        superSkillInfoButton.gameObject.SetActive(false);
        countryButton.gameObject.SetActive(false);
    }

    // Draggable controls code
    public void SetButtonDefaultPositions() {
        ReadButtonPositions();

        // Adjust buttonscale
        GameObject tBut = GameObject.Find("ThrowButton");

        float height = Screen.height;
        float dpi = Screen.dpi;
        if (dpi == 0.0F) {
            // assume tablet-like
            buttonScale = 1.0f;
            return;
        }
        float screenHeightMms = height / dpi * 25.4f;
        Vector3 position = tBut.collider.bounds.center;
        float buttonRadius = tBut.collider.bounds.extents.x;
        Vector2 screenPos1 = Camera.main.WorldToScreenPoint(position);
        Vector2 screenPos2 = Camera.main.WorldToScreenPoint(position + new Vector3(buttonRadius, 0, 0));
        float radiusPixels = (screenPos1 - screenPos2).magnitude;
        float radiusMms = radiusPixels / dpi * 25.4f;
        float scaleWeNeed = Mathf.Min(15f/*mm*/ / radiusMms, screenHeightMms / 4f/*mm*/ / radiusMms);
        buttonScale = scaleWeNeed;
    }

    public void ReadButtonPositions() {
        GameObject tBut = GameObject.Find("ThrowButton");
        GameObject lBut = GameObject.Find("RunLeftFootButton");
        GameObject rBut = GameObject.Find("RunRightFootButton");

        throwButtonPos = Camera.main.WorldToScreenPoint(tBut.transform.position);
        leftStepButtonPos = Camera.main.WorldToScreenPoint(lBut.transform.position);
        rightStepButtonPos = Camera.main.WorldToScreenPoint(rBut.transform.position);
    }



    public bool adjustingControls;
    public TouchScreenGestureReader gestureReader;

    public GameObject dragUIItem = null;
    public Vector3 dragStartPosition;

    public Vector2 throwButtonPos;
    public Vector2 leftStepButtonPos;
    public Vector2 rightStepButtonPos;
    public float buttonScale;

    private tk2dUIItem gameMenuButton;
    private tk2dUIItem restartButton;
    public GameObject lastSwipeButton;
    public Shader sysfontShader;

    private void PressHandler(int fingerId, GestureInfo gestureInfo) {
        if (adjustingControls) {
            Ray cameraRay = Camera.main.ScreenPointToRay(gestureInfo.LastTouch.position);
            RaycastHit hitInfo;
            if (Physics.Raycast(cameraRay, out hitInfo, 1000f)) {
                Collider collider = hitInfo.collider;

                GameObject gameObject = collider.gameObject;
                if (gameObject.transform.FindChild("AdjustableControl") != null) {
                    dragUIItem = gameObject;
                    dragStartPosition = gameObject.transform.position;
                }
            }
        }

        if (isHelpOn) {
            HelpController helpInfo = helpGameObject.GetComponent<HelpController>();
            if (helpInfo != null) {
                helpInfo.SetSkipPressed();
            }
        }
    }

    private void ReleaseHandler(int fingerId, GestureInfo gestureInfo) {
        if (countrySelectionWindow != null && countrySelectionWindow.gameObject.activeInHierarchy) {
            countrySelectionWindow.ReleaseHandler(gestureInfo);
        }

        dragUIItem = null;

        if (lastSwipeButton != null) {
            lastSwipeButton.GetComponent<tk2dUIItem>().Release();
            lastSwipeButton = null;
        }
    }

    private void MoveHandler(int fingerId, GestureInfo gestureInfo) {
        if (adjustingControls) {
            if (dragUIItem) {
                Ray cameraRay = Camera.main.ScreenPointToRay(gestureInfo.LastTouch.position);
                Vector3 finalPlace = cameraRay.GetPoint(1f);

                Vector3 newPosition = dragStartPosition;
                newPosition.x = finalPlace.x;
                newPosition.y = finalPlace.y;

                dragUIItem.transform.position = newPosition;
            }
        } else {
            Ray cameraRay = Camera.main.ScreenPointToRay(gestureInfo.LastTouch.position);
            RaycastHit hitInfo;
            if (Physics.Raycast(cameraRay, out hitInfo, 1000f)) {
                Collider collider = hitInfo.collider;

                GameObject gameObject = collider.gameObject;
                if (gameObject.transform.FindChild("SwipeButton") != null) {
                    if (gameObject != lastSwipeButton) {
                        if (lastSwipeButton != null) {
                            lastSwipeButton.GetComponent<tk2dUIItem>().Release();
                        }

                        gameObject.GetComponent<tk2dUIItem>().Press(
                            new tk2dUITouch(
                                gestureInfo.LastTouch.phase,
                                gestureInfo.LastTouch.fingerId,
                                gestureInfo.LastTouch.position,
                                gestureInfo.LastTouch.deltaPosition,
                                gestureInfo.LastTouch.deltaTime
                            )
                        );
                        lastSwipeButton = gameObject;
                    }
                }
            } else {
                if (lastSwipeButton != null) {
                    lastSwipeButton.GetComponent<tk2dUIItem>().Release();
                    lastSwipeButton = null;
                }
            }
        }
    }




    public void EnableSuperSkillInfoWindow() {
        if (!superSkillInfoWindow.gameObject.activeInHierarchy && !resultWindow.gameObject.activeInHierarchy && player.GetCurrentThrowPhase() != PlayerControl.ThrowPhase.Throwing) {
            player.enabled = false;
            Score.Instance.gameObject.SetActive(false);
            Singleton<PlayerControl>.Instance.HideTouchControlButtons();
            helpButton.gameObject.SetActive(false);
            Singleton<CoachController>.Instance.DisableMessage();
            helpGameObject.SetActive(false);
            superSkillInfoWindow.ActivateWindow();
        }
    }

    public bool IsGameMenuOn() {
        return this.gameMenuWindow.gameObject.activeInHierarchy ? true : false;
    }

    public void EnableGameInfoWindow() {
        if (gameMenuWindow.currentOperation == WindowController.WindowOperation.none && gameInfoWindow.currentOperation == WindowController.WindowOperation.none) {
            gameMenuWindow.DeactivateWindow();
            gameInfoWindow.ActivateWindow();
        }
    }

    public void EnableGameMenuWindow() {
        if (gameMenuWindow.gameObject.activeInHierarchy) {
            // When the "continue" button is pressed while the menu is still active
            gameMenuWindow.Continue();
        } else if (settingsWindow.gameObject.activeInHierarchy) {
            settingsWindow.Continue();
        } else if (controlsAdjustWindow.gameObject.activeInHierarchy) {
            controlsAdjustWindow.Continue();
        } else if (superSkillInfoWindow.gameObject.activeInHierarchy) {
            superSkillInfoWindow.Continue();
        } else if (countrySelectionWindow.gameObject.activeInHierarchy) {
            countrySelectionWindow.Continue();
        } else if (gameInfoWindow.gameObject.activeInHierarchy) {
            gameInfoWindow.Continue();
        } else if (!gameMenuWindow.gameObject.activeInHierarchy) {
            player.enabled = false;
            Score.Instance.gameObject.SetActive(false);
            Singleton<CoachController>.Instance.DisableMessage();
            helpGameObject.SetActive(false);

            gameMenuWindow.ActivateWindow();
            AdManager.Instance.ShowAds();
            Singleton<PlayerControl>.Instance.HideTouchControlButtons();
            helpButton.gameObject.SetActive(false);
        }
    }

    public void EnableLeaderboardsWindow() {
        StartCoroutine(EnableLeaderboardsWindowRoutine ());
    }

    public IEnumerator EnableLeaderboardsWindowRoutine() {
        resultWindow.DeactivateWindow();
        yield return new WaitForSeconds(resultWindow.moveAnimationTime);
        leaderboardsWindow.ActivateWindow();
    }

    public void ContinueAfterMenu() {
        player.enabled = true;
        Score.Instance.gameObject.SetActive(true);
        AdManager.Instance.HideAds();

        Singleton<PlayerControl>.Instance.ShowTouchControlButtons();
        helpButton.gameObject.SetActive(true);
        superSkillInfoButton.gameObject.SetActive(true);

        ActivateCountryButton();

        gameMenuButton.gameObject.SetActive(true);
    }

    private void ActivateCountryButton() {
        if (PlayerCountryCode != null) {
            countryButton.gameObject.SetActive(true);
        } else {
            countryButton.gameObject.SetActive(false);
        }
    }


    public int GetThrowNumber() {
        return throwNumber;
    }

    public ThrowRecord GetCurrentThrowRecord() {
        return currentThrowRecord;
    }

    public ThrowRecord GetPreviousThrowRecord() {
        return previousThrowRecord;
    }

    int throwNumber = 0;
    bool reloading = false;

    void Update(){
        if (player.transform.position.x > throwLine.transform.position.x && !reloading) {
            StartCoroutine(ReloadGame(true));
        }

        // Take screenshot!
        if (Input.GetKeyDown("s")) {
            Application.CaptureScreenshot(Application.persistentDataPath + "/screenshot.png", 2);
        }

        if (shouldAskCountryCode && player.GetCurrentThrowPhase() == PlayerControl.ThrowPhase.Starting) {
            EnableCountrySelection ();
            if (countrySelectionWindow.gameObject.activeInHierarchy) {
                shouldAskCountryCode = false;
            }
        }
    }

    void HandleScore() {
        if (FormatAsDate(DateTime.Now) != todayString) {
            todaysBestResult = 0;
            targetFriendTopEntry = null;
            targetWorldDailyTopEntry = null;
            targetWorldAlltimeTopEntry = null;
            todayString = FormatAsDate(DateTime.Now);
        }

        previousWorldDailyTopRank = WorldDailyTop.GetBestRank(PlayerId);
        previousWorldDailyTopScore = WorldDailyTop.GetBestScore(PlayerId);

        previousWorldAlltimeTopRank = WorldAlltimeTop.GetBestRank(PlayerId);
        previousWorldAlltimeTopScore = WorldAlltimeTop.GetBestScore(PlayerId);

        previousFriendTopRank = FriendTop.GetBestRank(PlayerId);
        previousFriendTopScore = FriendTop.GetBestScore(PlayerId);

        previousTodaysBestResult = todaysBestResult;
        previousAlltimeBestResult = alltimeBestResult;

        if (Score.Instance.score == 0) {
            return;
        }

        if (player.superSkill != 0 && PlayerControl.Calc(player.superSkill, player.ssut) != player.sss) {
            GA.API.Design.NewEvent("Cheat:GM:SuperSkill", player.superSkill);
            xiitor = true;
        }
        if (Score.Instance.score != 0 && player.javelin.Calc(Score.Instance.score, player.javelin.landedTime) != player.javelin.rs) {
            GA.API.Design.NewEvent("Cheat:GM:Score", Score.Instance.score);
            xiitor = true;
        }

        // Check if we should save
        bool shouldSave = false;

        GetCurrentThrowRecord().throwResultDistance = Score.Instance.score;

        if (Score.Instance.score > todaysBestResult && !xiitor) {
            todaysBestResult = Score.Instance.score;
            tbrut = Time.time;
            tbrs = PlayerControl.Calc(todaysBestResult, tbrut);
            superSkillDistances[FormatAsDate(DateTime.Now)] = Score.Instance.score;
            ssduts[FormatAsDate(DateTime.Now)] = Time.time;
            ssds[FormatAsDate(DateTime.Now)] = PlayerControl.Calc(Score.Instance.score, ssduts[FormatAsDate(DateTime.Now)]);
            shouldSave = true;
        }
        if (Score.Instance.score > alltimeBestResult && !xiitor) {
            AlltimeBestResult = Score.Instance.score;
            abrut = Time.time;
            abrs = PlayerControl.Calc(Score.Instance.score, Time.time);
            shouldSave = true;
        }

        string trimmedName = TrimName(PlayerName);
        if (PlayerCountryCode != null) {
            trimmedName = trimmedName + ", " + PlayerCountryCode;
        }

        int? worldDailyTopResult = WorldDailyTop.Add(PlayerId, trimmedName, Score.Instance.score);
        int? worldAlltimeTopResult = WorldAlltimeTop.Add(PlayerId, trimmedName, Score.Instance.score);
        int? friendTopResult = FriendTop.Add(PlayerId, trimmedName, Score.Instance.score);

        if (IsPlayerLoggedIn() && !xiitor) {
            if (worldDailyTopResult != null || friendTopResult != null || worldAlltimeTopResult != null) {
                StartCoroutine(SyncHighScoresToServer());
            }
        }

        if (PlayerId == "Me") {
            if (!this.worldTopFetched) {
                StartCoroutine(GetScoresFromServer());
            }
        } else {
            if (Time.realtimeSinceStartup - leaderBoardsRefreshTime > (60f * 60f) || !this.worldTopFetched) {
                StartCoroutine(GetScoresFromServer());
            }
        }

        // save shit
        if (shouldSave) {
            SaveLoad.Save();
        }
    }

    public void UpdateTargetTopEntries() {
        // friends
        if (targetFriendTopEntry == null || todaysBestResult > targetFriendTopEntry.score) {
            int? playerFriendScoreRank = FriendTop.GetBestRank(playerId);
            if (playerFriendScoreRank != null && playerFriendScoreRank.Value > 0) {
                targetFriendTopEntry = FriendTop.GetEntry(playerFriendScoreRank.Value - 1);
            } else if (playerFriendScoreRank != null && playerFriendScoreRank.Value == 0) {
                targetFriendTopEntry = FriendTop.GetEntry(playerFriendScoreRank.Value + 1);
            } else {
                targetFriendTopEntry = FriendTop.GetEntry(FriendTop.Count - 1);
            }
        }
        // world daily
        if (targetWorldDailyTopEntry == null || todaysBestResult > targetWorldDailyTopEntry.score) {
            int? playerWorldDailyScoreRank = WorldDailyTop.GetBestRank(playerId);
            if (playerWorldDailyScoreRank != null && playerWorldDailyScoreRank.Value > 0) {
                targetWorldDailyTopEntry = WorldDailyTop.GetEntry(playerWorldDailyScoreRank.Value - 1);
            } else if (playerWorldDailyScoreRank != null && playerWorldDailyScoreRank.Value == 0) {
                targetWorldDailyTopEntry = WorldDailyTop.GetEntry(playerWorldDailyScoreRank.Value + 1);
            } else {
                targetWorldDailyTopEntry = WorldDailyTop.GetEntry(WorldDailyTop.Count - 1);
            }
        }
        // world alltime
        if (targetWorldAlltimeTopEntry == null || todaysBestResult > targetWorldAlltimeTopEntry.score) {
            int? playerWorldAlltimeScoreRank = WorldAlltimeTop.GetBestRank(playerId);
            if (playerWorldAlltimeScoreRank != null && playerWorldAlltimeScoreRank.Value > 0) {
                targetWorldAlltimeTopEntry = WorldAlltimeTop.GetEntry(playerWorldAlltimeScoreRank.Value - 1);
            } else if (playerWorldAlltimeScoreRank != null && playerWorldAlltimeScoreRank.Value == 0) {
                targetWorldAlltimeTopEntry = WorldAlltimeTop.GetEntry(0);
            } else {
                targetWorldAlltimeTopEntry = WorldAlltimeTop.GetEntry(WorldAlltimeTop.Count - 1);
            }
        }
    }

    public void RestartNow() {
        if (ShouldAskRating()) {
            leaderboardsWindow.DeactivateWindow();
            resultWindow.DeactivateWindow();

            rateWindow = Instantiate(rateWindowPrefab) as RateWindowController;
            rateWindow.transform.parent = centerCameraAnchor;

            rateWindow.ActivateWindow();

            ratingAsked = true;
            return;
        }

        throwNumber++;
        restarted = true;
        Application.LoadLevel(Application.loadedLevel);
    }

    bool ShouldAskRating() {
        bool ask = false;
        // check if we should ask rating
        if (askRating && !ratingAsked) {
            if (gameStartCount >= 1 || throwNumber > 30) {
                if (throwNumber >= 5) {
                    if (Score.Instance.score == todaysBestResult || (Score.Instance.score > 80f && throwNumber > 15)) {
                        ask = true;
                    }
                }
            }
        }
        return ask;
    }

    public void DelayedEnableResultWindow() {
        StartCoroutine(EnableResultWindow(1.5f));
    }

    public IEnumerator EnableResultWindow(float delay) {
        restarted = false;
        yield return new WaitForSeconds(delay);

        while (superSkillInfoWindow.gameObject.activeInHierarchy) {
            yield return new WaitForSeconds(0.05f);
        }

        if (restarted == false && player.GetCurrentThrowPhase() == PlayerControl.ThrowPhase.Throwing) {
            Score.Instance.gameObject.SetActive(false);
            Singleton<CoachController>.Instance.DisableMessage();
            helpGameObject.SetActive(false);

            /// do not call handle score on restart
            HandleScore();

            resultWindow.ActivateWindow();
            AdManager.Instance.ShowAds();
        }
    }

    public IEnumerator ReloadGame(bool handleScore = true) {
        reloading = true;
        yield return new WaitForSeconds(2f);
        if (!restarted) {
            throwNumber++;
            Application.LoadLevel(Application.loadedLevel);
        }
    }

    public int GetWeekNumber(DateTime time) {
        CultureInfo culture = CultureInfo.InvariantCulture;
        // This presumes that weeks start with Monday.
        // Week 1 is the 1st week of the year.
        int weekNum = culture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        return weekNum;
    }

    public int GetDayOfYear(DateTime time) {
        CultureInfo culture = CultureInfo.InvariantCulture;
        int dayOfYear = culture.Calendar.GetDayOfYear(time);
        return dayOfYear;
    }

    // High Score list stuff
    public HighScoreList WorldDailyTop {
        get {
            string dailyName = DateTime.Now.Year + "d" + GetDayOfYear(DateTime.Now);
            if (_worldDailyTop == null || dailyName.CompareTo(_worldDailyTop.listName) != 0) {
                _worldDailyTop = new HighScoreList();
                _worldDailyTop.listName = dailyName;
                _worldDailyTop.ListType = HighScoreList.HighScoreListType.RankingList;
                _worldDailyTop.MaxEntries = 10;
                worldTopFetched = false;
                targetWorldDailyTopEntry = null;
            }
            return _worldDailyTop;
        }
    }

    public HighScoreList WorldAlltimeTop {
        get {
            string allTimeName = "alltime";
            if (_worldAlltimeTop == null || allTimeName.CompareTo(_worldAlltimeTop.listName) != 0) {
                _worldAlltimeTop = new HighScoreList();
                _worldAlltimeTop.listName = allTimeName;
                _worldAlltimeTop.ListType = HighScoreList.HighScoreListType.RankingList;
                _worldAlltimeTop.MaxEntries = 10;
            }
            return _worldAlltimeTop;
        }
    }

    public HighScoreList FriendTop {
        get {
            string listName = "friendtop";
            if (_friendTop == null) {
                _friendTop = new HighScoreList();
                _friendTop.listName = listName;
                _friendTop.ListType = HighScoreList.HighScoreListType.RankingList;
                friendTopFetched = false; /// hack: refetching doesn't take too much bandwidth so we don't have to care
            }
            return _friendTop;
        }
    }

    public void OpenRating() {
        Application.OpenURL("market://details?id=com.selsaren.javelin");
    }

    public void OpenFacebookPage() {
        Singleton<Share>.Instance.LaunchFacebook();
    }

    IEnumerator GetScoresFromServer() {
        List<SelsarenScoresRequestFilter> requestFilters = new List<SelsarenScoresRequestFilter>();

        if (PlayerId != "Me") {
            //combine logged in
            List<string> fetchPlayerIds = new List<string>();
            fetchPlayerIds.Add(PlayerId);
            foreach (FacebookFriendInfo friend in friends.Values) {
                if (friend.appInstalled) {
                    fetchPlayerIds.Add(friend.id);
                }
            }

            // friend scores for friend score list
            SelsarenScoresRequestFilter friendTopFilter = new SelsarenScoresRequestFilter();
            friendTopFilter.SetPlayerIds(fetchPlayerIds);
            friendTopFilter.AddScoreTypeConstraint(FriendTop.listName);
            requestFilters.Add(friendTopFilter);
        }

        // world top scores - between all players, one per player
        SelsarenScoresRequestFilter worldDailyTopFilter = new SelsarenScoresRequestFilter();
        worldDailyTopFilter.searchGlobalTopScoresOnly = true; // optimize search to only fetch daily top N entries
        worldDailyTopFilter.AddScoreTypeConstraint(WorldDailyTop.listName);
        requestFilters.Add(worldDailyTopFilter);

        // world top scores ever - between all players, one per player
        SelsarenScoresRequestFilter worldAlltimeTopFilter = new SelsarenScoresRequestFilter();
        worldAlltimeTopFilter.searchGlobalTopScoresOnly = true; // optimize search to only fetch top N entries
        worldAlltimeTopFilter.AddScoreTypeConstraint(WorldAlltimeTop.listName);
        requestFilters.Add(worldAlltimeTopFilter);


        SelsarenScoresFetchRequest request = SelsarenScoresApi.Instance.GetScores(requestFilters);
        yield return request.GetWWWRequest();

        // 1. get our desired sizes
        //  a) daily
        {
            int? world = request.GetTopScoresCount();
            if (world != null) {
                WorldDailyTop.MaxEntries = world.Value;
            }
        }

        //  b) alltime
        Dictionary<string, object> topDetails = request.GetTopDetails(WorldAlltimeTop.listName);
            if (topDetails != null && topDetails.ContainsKey("score_count")) {
                long worldAlltimeTopEntries = (long)(topDetails["score_count"]);
                WorldAlltimeTop.MaxEntries = (int)worldAlltimeTopEntries;
            }

        // 2. insert new data
        List<SelsarenScoreInfo> scoreInfos = request.GetScores();
        if (scoreInfos == null) {
            if (request.IsRequestIgnored()) {
                Debug.LogWarning("GameManager::GetScoresFromServer - server ignored our score fetch request");
                GA.API.Design.NewEvent("GetScores:Failure:RequestIgnored", Time.realtimeSinceStartup);
            } else if (!String.IsNullOrEmpty(request.GetWWWRequest().error)) {
                Debug.LogWarning("GameManager::GetScoresFromServer - web request error: " + request.GetWWWRequest().error);
                GA.API.Design.NewEvent("GetScores:Failure:"+request.GetWWWRequest().error, Time.realtimeSinceStartup);
            } else {
                Debug.LogError("GameManager::GetScoresFromServer - got null from request.GetScores");
                GA.API.Design.NewEvent("GetScores:Failure:NullFromServer", Time.realtimeSinceStartup);
            } 
            if (currentSOMEStatus == SOMEStatus.fetchingInfo || currentSOMEStatus == SOMEStatus.fetchingUpdatedInfo) {
                SetSOMEStatusOnFailure();
            }
            yield break;
        }
        

        int friendScores = 0;
        int worldDailyTopScores = 0;

        // take copies of the best local results
        HighScoreListEntry friendTopBestEntry = FriendTop.GetBestEntry(PlayerId);
        HighScoreListEntry worldDailyTopBestEntry = WorldDailyTop.GetBestEntry(PlayerId);
        HighScoreListEntry worldAlltimeTopBestEntry = WorldAlltimeTop.GetBestEntry(PlayerId);

        float friendListScoreLocal = 0f;
        float worldDailyTopScoreLocal = 0f;
        float worldAlltimeTopScoreLocal = 0f;
        float friendListScoreRemote = 0f;
        float worldDailyTopScoreRemote = 0f;
        float worldAlltimeTopScoreRemote = 0f;

        if (friendTopBestEntry != null) {
            friendListScoreLocal = friendTopBestEntry.score;
        }
        if (worldDailyTopBestEntry != null) {
            worldDailyTopScoreLocal = worldDailyTopBestEntry.score;
        }
        if (worldAlltimeTopBestEntry != null) {
            worldAlltimeTopScoreLocal = worldAlltimeTopBestEntry.score;
        }

        foreach (SelsarenScoreInfo scoreInfo in scoreInfos) {
            if (scoreInfo.scoreType == WorldDailyTop.listName) {
                // NOTE: update player id entry if we get a score with publicPlayerId which hasn't been accounted for yet
                if (!String.IsNullOrEmpty(scoreInfo.publicPlayerId)) {
                    WorldDailyTop.ChangePlayerIdentity(scoreInfo.publicPlayerId, scoreInfo.playerId, scoreInfo.appData);
                }

                WorldDailyTop.Add(scoreInfo.playerId, scoreInfo.appData, scoreInfo.score);
                worldDailyTopScores++;

                if (scoreInfo.playerId == this.PlayerId) { // NOTE: public player identitites for fetch request will return themselves in playerId field   
                    if (worldDailyTopScoreRemote == 0f) { // do not allow updates
                        worldDailyTopScoreRemote = scoreInfo.score;
                    } else {
                        Debug.LogError("GameManager::GetScoresFromServer - received many world top scores for player '"+playerId+"'");
                    }
                }
            } else if (scoreInfo.scoreType == FriendTop.listName) {
                friendScores++;
                if (friends.ContainsKey(scoreInfo.playerId)) {
                    FriendTop.Add(scoreInfo.playerId, scoreInfo.appData, scoreInfo.score);
                } else if (scoreInfo.playerId == this.PlayerId) {
                    FriendTop.Add(playerId, scoreInfo.appData, scoreInfo.score);
                    if (friendListScoreRemote == 0f) {
                        friendListScoreRemote = scoreInfo.score;
                    } else {
                        Debug.LogError("GameManager::GetScoresFromServer - received many friend list scores for player '" + playerId + "'");
                    }
                } else {
                    Debug.LogError("GameManager::GetScoresFromServer - received score for unknown friend '" + scoreInfo.playerId + "'");
                }
            } else if (scoreInfo.scoreType == WorldAlltimeTop.listName) {
                // NOTE: update player id entry if we get a score with publicPlayerId which hasn't been accounted for yet
                if (!String.IsNullOrEmpty(scoreInfo.publicPlayerId)) {
                    WorldAlltimeTop.ChangePlayerIdentity(scoreInfo.publicPlayerId, scoreInfo.playerId, scoreInfo.appData);
                }

                WorldAlltimeTop.Add(scoreInfo.playerId, scoreInfo.appData, scoreInfo.score);

                if (scoreInfo.playerId == this.PlayerId) { // NOTE: public player identitites for fetch request will return themselves in playerId field   
                    if (worldAlltimeTopScoreRemote == 0f) { // do not allow updates
                        worldAlltimeTopScoreRemote = scoreInfo.score;
                    } else {
                        Debug.LogError("GameManager::GetScoresFromServer - received many world alltime list scores for player '" + playerId + "'");
                    }
                }
            } else {
                Debug.LogError("GameManager::GetScoresFromServer - received unknown score type '" + scoreInfo.scoreType + "', ignoring");
            }
        }
        worldTopFetched = true;
        leaderBoardsRefreshTime = Time.realtimeSinceStartup;

        bool needToSyncScoresToServer = false;

        GA.API.Design.NewEvent("GetScores:Success", Time.realtimeSinceStartup);

        StartCoroutine(RefreshMenuAfterReceivingScores());

        if (this.PlayerId != "Me") {
            friendTopFetched = true;
            if (worldDailyTopScoreLocal > worldDailyTopScoreRemote && WorldDailyTop.GetWouldBeIndex(worldDailyTopScoreLocal) != null) {
                // out local daily top scores currently bet remote ones, upload
                needToSyncScoresToServer = true;
            } else if (worldDailyTopScoreRemote > todaysBestResult) { /// locally did not fit but remote did so update anyway
                todaysBestResult = worldDailyTopScoreRemote;
                tbrut = Time.time;
                tbrs = PlayerControl.Calc(todaysBestResult, tbrut);
                superSkillDistances[FormatAsDate(DateTime.Now)] = worldDailyTopScoreRemote;
                ssduts[FormatAsDate(DateTime.Now)] = tbrut;
                ssds[FormatAsDate(DateTime.Now)] = PlayerControl.Calc(worldDailyTopScoreRemote, tbrut);
            }

            if (worldAlltimeTopScoreLocal > worldAlltimeTopScoreRemote) {
                if (WorldAlltimeTop.GetWouldBeIndex(worldAlltimeTopScoreLocal) != null) {
                    // out local alltime top scores currently bet remote ones, upload
                    needToSyncScoresToServer = true;
                }
            }

            if (friendListScoreLocal > friendListScoreRemote) {
                // out local friend list scores currently bet remote ones, upload
                needToSyncScoresToServer = true;
            } else if (friendListScoreRemote > AlltimeBestResult) { /// locally did not fit but remote did so update anyway
                AlltimeBestResult = friendListScoreRemote;
                abrut = Time.time;
                abrs = PlayerControl.Calc(AlltimeBestResult, abrut);
            }

            GA.API.Design.NewEvent("GetScores:FriendScores", friendScores);
        }

        if (needToSyncScoresToServer && !xiitor) {
            if (currentSOMEStatus == SOMEStatus.fetchingUpdatedInfo) {
                UpdateSOMEStatus(SOMEStatus.sendingUpdatedInfo);
            } else {
                UpdateSOMEStatus(SOMEStatus.sendingInfo);
            }
            StartCoroutine(SyncHighScoresToServer());
        } else if (needToSyncScoresToServer && xiitor) {
            if (this.PlayerId != "Me") {
                UpdateSOMEStatus(SOMEStatus.connected);
                SaveLoad.Save();
            }
        } else if (this.PlayerId != "Me") {
            UpdateSOMEStatus(SOMEStatus.connected);
            SaveLoad.Save();
        }
    }

    IEnumerator SyncHighScoresToServer() {
        List<SelsarenScoreInfo> scoresToSend = new List<SelsarenScoreInfo>();

        HighScoreListEntry friendTopEntry = FriendTop.GetBestEntry(PlayerId);
        HighScoreListEntry worldDailyTopEntry = WorldDailyTop.GetBestEntry(PlayerId);
        HighScoreListEntry worldAlltimeTopEntry = WorldAlltimeTop.GetBestEntry(PlayerId);

        float maxScore = 0f;

        if (friendTopEntry != null) {
            SelsarenScoreInfo scoreInfo = new SelsarenScoreInfo();
            scoreInfo.playerId = PlayerId;
            scoreInfo.score = friendTopEntry.score;
            scoreInfo.scoreType = FriendTop.listName;
            scoreInfo.appData = friendTopEntry.playerName;
            scoreInfo.performedAt = friendTopEntry.performedAt; // NOTE: This needs to be preserved for performed-time accuracy
            scoresToSend.Add(scoreInfo);

            if (scoreInfo.score > maxScore) {
                maxScore = scoreInfo.score;
            }
        }
        if (worldDailyTopEntry != null) {
            SelsarenScoreInfo scoreInfo = new SelsarenScoreInfo();
            scoreInfo.playerId = PlayerId;
            scoreInfo.topScore = worldDailyTopEntry.score;
            scoreInfo.scoreType = WorldDailyTop.listName;
            scoreInfo.appData = worldDailyTopEntry.playerName;
            scoreInfo.performedAt = worldDailyTopEntry.performedAt; // NOTE: This needs to be preserved for performed-time accuracy
            scoresToSend.Add(scoreInfo);

            if (scoreInfo.score > maxScore) {
                maxScore = scoreInfo.score;
            }
        }
        if (worldAlltimeTopEntry != null) {
            SelsarenScoreInfo scoreInfo = new SelsarenScoreInfo();
            scoreInfo.playerId = PlayerId;
            scoreInfo.topScore = worldAlltimeTopEntry.score;
            scoreInfo.scoreType = WorldAlltimeTop.listName;
            scoreInfo.appData = worldAlltimeTopEntry.playerName;
            scoreInfo.performedAt = worldAlltimeTopEntry.performedAt; // NOTE: This needs to be preserved for performed-time accuracy
            scoresToSend.Add(scoreInfo);

            if (scoreInfo.score > maxScore) {
                maxScore = scoreInfo.score;
            }
        }

        if (scoresToSend.Count == 0) {
            yield break;
        }

        Dictionary<string, object> scoresVerifyData = null;

        if (maxScore > 150f) {
            scoresVerifyData = new Dictionary<string, object>();
            scoresVerifyData["rrbp"] = this.rightStepButtonPos;
            scoresVerifyData["lrbp"] = this.leftStepButtonPos;
            scoresVerifyData["tp"] = this.currentThrowRecord.throwPosition;
            scoresVerifyData["tjp"] = this.currentThrowRecord.throwJavelinPosition;
            scoresVerifyData["tjv"] = this.currentThrowRecord.throwJavelinVelocity;
            scoresVerifyData["trd"] = this.currentThrowRecord.throwResultDistance;
            scoresVerifyData["rsts"] = this.currentThrowRecord.runSuccessTaps;
            scoresVerifyData["ss"] = player.superSkill;
        }

        SelsarenScoresUpdateRequest request = SelsarenScoresApi.Instance.UpdateScores(scoresToSend, scoresVerifyData);
        if (request == null) {
            Debug.LogError("GameManager::SyncHighScoresToServer - update request was null");
            GA.API.Design.NewEvent("SyncScores:Failure:UpdateRequestNull", Time.realtimeSinceStartup);
            yield break;
        }
        yield return request.GetWWWRequest();

        if (String.IsNullOrEmpty(request.GetWWWRequest().error)) {
            UpdateSOMEStatus(SOMEStatus.connected);
            GA.API.Design.NewEvent("SyncScores:Success", Time.realtimeSinceStartup);
            SaveLoad.Save(); 
        } else {
            Debug.LogError("GameManager::SyncHighScoresToServer - update request failed: " + request.GetWWWRequest().error);
            GA.API.Design.NewEvent("SyncScores:Failure:" + request.GetWWWRequest().error, Time.realtimeSinceStartup);
        }
    }

    IEnumerator RefreshMenuAfterReceivingScores() {
        if (leaderboardsWindow.gameObject.activeInHierarchy && leaderboardsWindow.currentOperation == WindowController.WindowOperation.none) {
            leaderboardsWindow.DeactivateWindow();
            int throwNumStart = GameManager.Instance.GetThrowNumber();
            yield return new WaitForSeconds(leaderboardsWindow.moveAnimationTime);
            if (GameManager.Instance.GetThrowNumber() == throwNumStart) {
                leaderboardsWindow.SetHighscoreList();
                leaderboardsWindow.ActivateWindow();
            }
        }
    }



    void UpdateSOMEStatus(SOMEStatus newStatus) {
        currentSOMEStatus = newStatus;
        lastSOMEStatusUpdateTime = Time.realtimeSinceStartup;
    }



    public bool IsPlayerLoggedIn() {
        bool fbIsLoggedIn = FB.IsLoggedIn;
        if (fbIsLoggedIn) {
            if (currentSOMEStatus == SOMEStatus.connected ||
                currentSOMEStatus == SOMEStatus.sendingUpdatedInfo ||
                currentSOMEStatus == SOMEStatus.fetchingUpdatedInfo) {
                return true;
            }
        }
        return false;
    }

    public bool IsPlayerLoggingIn() {
        return currentSOMEStatus == SOMEStatus.initializing ||
            currentSOMEStatus == SOMEStatus.loggingIn ||
            currentSOMEStatus == SOMEStatus.fetchingInfo ||
            currentSOMEStatus == SOMEStatus.sendingInfo;
    }

    public bool IsPlayerLoginFailed() {
        return currentSOMEStatus == SOMEStatus.connectFailed;
    }

    private string TrimName(string name) {
        int spaceLocation = name.IndexOf(" ");
        if (spaceLocation > 0 && spaceLocation < name.Length - 2) {
            return name.Substring(0, spaceLocation + 2);
        } else {
            return name;
        }
    }



    public void Loginfb() {
        if (Time.realtimeSinceStartup - onFacebookInitCompleteLastExecuteTime < 10f &&
            currentSOMEStatus != SOMEStatus.connectFailed/* we can use this to force a login*/) {
            // do not meddle with the login process if we have just tried to connect
            return;
        }
        onFacebookInitCompleteLastExecuteTime = -10f; /// make sure we login and call Onfacebookinitcomplete

        UpdateSOMEStatus(SOMEStatus.initializing);
        GA.API.Design.NewEvent("Facebook:StartLogin", Time.realtimeSinceStartup);

        if (!facebookInitCalled) {
            FB.Init(OnFacebookInitComplete, OnHideUnity);
            facebookInitCalled = true;
        } else {
            OnFacebookInitComplete();
        }
    }

    public void LogoutPlayer() {
        playerId = "Me";
        playerName = "Me";
        PlayerCountryCode = null; /// reset

        SetCountryButtonFlag();

        FB.Logout();
        currentSOMEStatus = SOMEStatus.none;
        friends.Clear();
        ClearHighScoreListsAfterLogout();
        SaveLoad.Save();

        StartCoroutine(GetScoresFromServer()); /// get world only scores
    }

    void ClearHighScoreListsAfterLogout() {
        FriendTop.Clear();
        friendTopFetched = false;
        WorldDailyTop.Clear();
        WorldAlltimeTop.Clear();
        worldTopFetched = false;
    }

    void OnHideUnity(bool isGameShown) {
        if (!isGameShown) {
            // pause the game - we will need to hide all UI stuff until the SDK reports back
            timeScaleBeforeSomeSuspend = Time.timeScale;
            SetTimeScale(0);
        } else {
            // resume the game - we're getting focus again.
            SetTimeScale(timeScaleBeforeSomeSuspend);
        }
    }

    public void SetTimeScale(float newTimeScale) {
        Time.timeScale = newTimeScale;
    }
    void OnFacebookInitComplete() {
        if (Time.realtimeSinceStartup - onFacebookInitCompleteLastExecuteTime < 10f &&
        currentSOMEStatus != SOMEStatus.connectFailed/* we can use this to force a login*/) {
            return; /// already handled in login()
        }
        onFacebookInitCompleteLastExecuteTime = Time.realtimeSinceStartup;

        UpdateSOMEStatus(SOMEStatus.loggingIn);

        if (!FB.IsLoggedIn) {
            FB.Login("basic_info,user_friends,user_location,user_hometown", FBLoginCallback);
        } else {
            FBLoginCallback(null);
        }
    }

    public void FBLoginCallback(FBResult result) {
        if (!FB.IsLoggedIn) {
            GA.API.Design.NewEvent("Facebook:LoginFailed", Time.realtimeSinceStartup);
            UpdateSOMEStatus(SOMEStatus.connectFailed);

            return;
        }

        /// check permissions
        FB.API("/me/permissions", Facebook.HttpMethod.GET, (FBResult result2) => {
            // nothing
        });

        // login successful
        if (currentSOMEStatus == SOMEStatus.connected) {
            UpdateSOMEStatus(SOMEStatus.fetchingUpdatedInfo);
        } else {
            GA.API.Design.NewEvent("Facebook:LoginOK", Time.realtimeSinceStartup);
            UpdateSOMEStatus(SOMEStatus.fetchingInfo);
        }

        FB.API("/me?fields=id,name,location,hometown,friends.limit(1000).fields(name,id,installed)", Facebook.HttpMethod.GET, FBFriendsFetchedCallback);
    }

    void FBFriendsFetchedCallback(FBResult result) {
        if (!String.IsNullOrEmpty(result.Error)) {
            Debug.LogError("GameManager::FBFriendsFetchedCallback - got error from FBResult: " + result.Error);
            SetSOMEStatusOnFailure();

            GA.API.Design.NewEvent("Facebook:FriendsFetchFailed:" + result.Error, Time.realtimeSinceStartup);
            return;
        }

        string resultText = result.Text;

        // NOTE: ALWAYS returns a { } first so this isn't the way to check if user cancelled ...
        if (resultText.StartsWith("{")) {
            Dictionary<string, object> dict = Json.Deserialize(resultText) as Dictionary<string, object>;
            if (dict != null && dict.ContainsKey("cancelled")) {
                SetSOMEStatusOnFailure();

                GA.API.Design.NewEvent("Facebook:FriendsFetchFailed:Cancelled", Time.realtimeSinceStartup);
                return;
            }
        } else {
            SetSOMEStatusOnFailure();

            GA.API.Design.NewEvent("Facebook:FriendsFetchFailed:UnsupportedResponse", Time.realtimeSinceStartup);
            return;
        }

        Dictionary<string, object> dict2 = Json.Deserialize(resultText) as Dictionary<string, object>;

        // Facebook data received successfully
        if (!dict2.ContainsKey("name")) {
            // theoretically we could have received a proper error report somehow (since that can happen on seemingly wrong stages)
            SetSOMEStatusOnFailure();
            return;
        }

        playerName = (string)(dict2["name"]);
        playerId = FB.UserId;

        if (PlayerCountryCode == null) { /// permit a-priori override to allow skipping running this code and due to bandwidth constraints
            if(dict2.ContainsKey("hometown")){
                Dictionary<string, object> dict3 = (Dictionary<string, object>) dict2["hometown"];
                if(dict3.ContainsKey("name")){
                    string hometown = (string)dict3["name"];
                    string countryCode = ResolveCountryCode(hometown);
                    if (countryCode != null) {
                        PlayerCountryCode = countryCode;
                        shouldAskCountryCode = false;
                    } else {
                        shouldAskCountryCode = true;
                    }
                } else {
                    shouldAskCountryCode = true;
                }
            }else{
                shouldAskCountryCode = true;
            }
        }
        if (PlayerCountryCode == null) { /// permit a-priori override to allow skipping running this code and due to bandwidth constraints
            if (dict2.ContainsKey("location")) {
                Dictionary<string, object> dict3 = (Dictionary<string, object>)dict2["location"];
                if (dict3.ContainsKey("name")) {
                    string location = (string)dict3["name"];
                    string countryCode = ResolveCountryCode(location);
                    if (countryCode != null) {
                        PlayerCountryCode = countryCode;
                        shouldAskCountryCode = false;
                    } else {
                        shouldAskCountryCode = true;
                    }
                } else {
                    shouldAskCountryCode = true;
                }
            } else {
                shouldAskCountryCode = true;
            }
        }

        // By the time we have asked for perms from the user, we can rejoin the lists as well:
        UpdateHighScoreListsAfterLogin();

        object friendsContainer;
        dict2.TryGetValue("friends", out friendsContainer);
        if (friendsContainer != null) {
#pragma warning disable 0219
            var friendsData = (List<object>) ((Dictionary<string, object>) friendsContainer)["data"];

            Dictionary<string, FacebookFriendInfo> newFriends = new Dictionary<string, FacebookFriendInfo>();
            foreach (object friendEntry in friendsData) {
                var entryDict = (Dictionary<string, object>)friendEntry;
                string friendName = "N/A";
                string friendId = "N/A";
                bool appInstalled = false;
                if (entryDict.ContainsKey("name")) {
                    friendName = entryDict["name"] as string;
                }
                if (entryDict.ContainsKey("id")) {
                    friendId = entryDict["id"] as string;
                }
                if (entryDict.ContainsKey("installed")) {
                    appInstalled = true;

                    // keep note of friends that have join through an invite
                    if (pendingInvites.ContainsKey(friendId)) {
                        pendingInvites.Remove(friendId);
                        joinedInvitedFriends.Add(friendId);
                    }
                }
                if (friendName.CompareTo("N/A") != 0 && friendId.CompareTo("N/A") != 0) {
                    FacebookFriendInfo info = new FacebookFriendInfo(friendId, friendName, appInstalled);
                    newFriends[friendId] = info;
                }
            }
            if (newFriends.Count > 0) {
                friends = newFriends;
            }
        }

        GA.API.Design.NewEvent("Facebook:FriendsFetchSucceeded", Time.realtimeSinceStartup);
        StartCoroutine(GetScoresFromServer());
    }

    private void UpdateHighScoreListsAfterLogin() {
        string trimmedName = TrimName(playerName);
        if (PlayerCountryCode != null) {
            trimmedName = trimmedName + ", " + PlayerCountryCode;
        }

        // worldDaily
        HighScoreListEntry worldDailyME = WorldDailyTop.GetBestEntry("Me");
        if (worldDailyME != null) {
            WorldDailyTop.ChangePlayerIdentity("Me", playerId, trimmedName);
            WorldDailyTop.DropOutEveryoneBut(playerId); /// after changing keep only us showing
        }
        HighScoreListEntry worldAlltimeME = WorldAlltimeTop.GetBestEntry("Me");
        if (worldAlltimeME != null) {
            WorldAlltimeTop.ChangePlayerIdentity("Me", playerId, trimmedName);
            WorldAlltimeTop.DropOutEveryoneBut(playerId); /// after changing keep only us showing
        }

        // friend list
        HighScoreListEntry friendListME = FriendTop.GetBestEntry("Me");
        if (friendListME != null) {
            FriendTop.ChangePlayerIdentity("Me", playerId, trimmedName);
            FriendTop.DropOutEveryoneBut(playerId);
        }
    }

    private void SetSOMEStatusOnFailure() {
        if (currentSOMEStatus == SOMEStatus.fetchingUpdatedInfo || currentSOMEStatus == SOMEStatus.sendingUpdatedInfo) {
            UpdateSOMEStatus(SOMEStatus.connected);
        } else {
            UpdateSOMEStatus(SOMEStatus.connectFailed);
        }
    }



    public void ShareResultsScreenshot() {
        // We need to check if the saving has finished before taking the
        // screenshot. Otherwise there will be weird empty highscore tables
        // in the screenshot because it was taken before the highscores
        // were saved.
        SaveLoad.WaitForSaveToFinish();


        // Capture big screenshot of final result
        // Allow user to share it via FB
        Singleton<Share>.Instance.CaptureScreenshot();
    }

    public void ShareResultsScreenshotCompleted() {
        float throwResult = Score.Instance.score;
        string shareText = "I threw "+ string.Format("{0:0.00}", throwResult) + " meters in Javelin Masters.";
        Singleton<Share>.Instance.ShareScreenshot("Share Javelin Result", shareText, string.Empty);
        GA.API.Design.NewEvent("Share:Result", throwResult);

        resultWindow.ShareResultsCompleted();
    }

    List<string> GetNonPlayingFriendIds() {
        List<string> nonPlayingFriendIds = new List<string>();
        foreach (FacebookFriendInfo info in friends.Values) {
            if (!info.appInstalled) {
                nonPlayingFriendIds.Add(info.id);
            }
        }
        return nonPlayingFriendIds;
    }

    public void InviteFriends() {
        if (!IsPlayerLoggedIn()) {
            Debug.LogError("GameManager::InviteFriends - some status: " + currentSOMEStatus + ", logged in: " + IsPlayerLoggedIn() + " -> abort");
            return;
        }

        GA.API.Design.NewEvent("InviteFriends:Started", Time.realtimeSinceStartup);
        FB.AppRequest("Try Javelin Masters!", null, "", null, null, "", "", FBInviteCallback);
    }

    private void FBInviteCallback(FBResult result) {
        if (result.Error != null) {
            Debug.LogError("GameManager::FBInviteCallback - Error occurred: " + result.Error + ", Message: " + result.Text);
            return;
        }

        var responseDict = Json.Deserialize(result.Text) as Dictionary<string, object>;

        string requestName;

        if (responseDict.ContainsKey("cancelled")) {
            bool isCancelled = (bool)responseDict["cancelled"];
            if (isCancelled) {
                GA.API.Design.NewEvent("InviteFriends:Cancelled", Time.realtimeSinceStartup);
                return;
            }
        }

        if (responseDict.ContainsKey("request")) {
            requestName = (string)responseDict["request"];
        } else {
            Debug.LogError("GameManager::FBInviteCallback - no request found from response: " + result.Text);
            requestName = "Foobar"; /// hack: default to using the DELETE-url we used to (all times we get here there are no invited players to keep us busy ...)
        }

        object friendsContainer;
        if (!responseDict.TryGetValue("to", out friendsContainer)) {
            Debug.LogError("GameManager::FBInviteCallback - FATAL: no friends found from response: " + result.Text);
            return;
        }
        var invitedFriends = (List<object>)friendsContainer;
        List<string> nonPlayingFriendIds = GetNonPlayingFriendIds();
        int invitedFriendsCount = 0;
        foreach (string invitedFriendIdRaw in invitedFriends) {
            string friendId = invitedFriendIdRaw;

            if (!nonPlayingFriendIds.Contains(friendId)) {
                string deleteApiPath;
                if (invitedFriends.Count > 1) {
                    deleteApiPath = string.Empty + requestName + "_" + friendId + "?method=delete";
                } else {
                    deleteApiPath = string.Empty + requestName + string.Empty;
                }
                FB.API(deleteApiPath, Facebook.HttpMethod.DELETE, (FBResult result2) => { 
                    // nothing
                });
            } else {
                if (!pendingInvites.ContainsKey(friendId)) {
                    pendingInvites.Add(friendId, new List<string>());
                }
                pendingInvites[friendId].Add(requestName);
                invitedFriendsCount++;
            }
        }
        GA.API.Design.NewEvent("InviteFriends:SentInvites", invitedFriendsCount);
    }



    public void StartAdjustControls() {
        adjustingControls = true;
        AdManager.Instance.HideAds();
        Singleton<PlayerControl>.Instance.ShowTouchControlButtons();
        gameMenuWindow.DeactivateWindow();
        settingsWindow.DeactivateWindow();
        controlsAdjustWindow.ActivateWindow();
        GA.API.Design.NewEvent("AdjustControls", gameStartCount);
    }



    string ResolveCountryCode(string locationName) {
        int index = 0;
        foreach (string countryName in CountryArrays.Names) {
            if (locationName.Contains(countryName)) {
                string alpha2Code = CountryArrays.Abbreviations[index];
                return alpha2Code;
            }
            index++;
        }
        return null;
    }

    public Sprite GetCountryFlagSprite(string countryCode) {
        if (String.IsNullOrEmpty(countryCode)) {
            return null;
        }
        countryCode = countryCode.ToLower(); /// work with either case
        if (countryFlagSprites.ContainsKey(countryCode)) {
            return countryFlagSprites[countryCode];
        }

        Texture2D spriteTexture = null;
        TextAsset bindata;
        if ((bindata = Resources.Load(countryCode) as TextAsset) == null) {
            return null;
        }
        spriteTexture = new Texture2D(64, 44, TextureFormat.RGB24, false);
        spriteTexture.name  = "CountryFlag-" + countryCode;
        spriteTexture.LoadImage(bindata.bytes);

        Sprite mySprite = Sprite.Create(spriteTexture, new Rect(0, 0, 64, 44), new Vector2(0.5f, 0.5f), 250.0f);
        mySprite.name = spriteTexture.name;
        countryFlagSprites[countryCode] = mySprite;

        return mySprite;
    }


    public void QuitApp() {
        // We need to check if the saving has finished before quitting.
        // Otherwise there will be weird empty highscore tables
        if (SaveLoad.IsSaveInProgress()) {
            SaveLoad.WaitForSaveToFinish();
        }

        // Actually quit the app.
        Application.Quit();
    }

    public string FormatAsDate(System.DateTime time) {
        CultureInfo invariantCulture = CultureInfo.InvariantCulture;
        int yearNum = invariantCulture.Calendar.GetYear(time);
        int monthNum = invariantCulture.Calendar.GetMonth(time);
        int dayNum = invariantCulture.Calendar.GetDayOfMonth(time);
        return yearNum + "-" + monthNum + "-" + dayNum;
    }

    bool audioEnabled = true;

    public void ToggleSounds() {
        if (audioEnabled) {
            AudioListener.volume = 0;
            audioEnabled = false;
        }
        else {
            AudioListener.volume = 1;
            audioEnabled = true;
        }
    }

    public void OpenSelsarenGames() {
        GA.API.Design.NewEvent("SelsarenGames", gameStartCount);
        Application.OpenURL("market://search?q=pub:Selsaren");
    }

    public void EnableSettingsWindow() {
        settingsWindow.ActivateWindow();
        gameMenuWindow.DeactivateWindow();
    }

    public void EnableRestartButton() {
        gameMenuButton.gameObject.SetActive(false);
        restartButton.gameObject.SetActive(true);
    }

    public void DisableRestartButton() {
        restartButton.gameObject.SetActive(false);
    }
}
