/*
 * Builds the game's two levels in code. Register records the scores endpoint, maps layer names to
 * the numbers the builders assign, and ties each level number to its builder. The game builder
 * lays out the world, the player, the javelin, the coach and a camera carrying the on-screen
 * controls. It then builds the GameManager and fills it with the window and list-entry prefabs
 * made by the window builder. Register has to run before a level loads, since the game builder
 * reads the endpoint that Register stored.
 */
using UnityEngine;

/// <summary>
/// The engine's part that a scene file would hold: builds each level's objects in code, with the
/// inspector values and prefabs that the scripts read. Art is blank and sounds are one silent clip.
/// </summary>
public static class Levels {
    /// <summary>
    /// Session builds the scores server from these same two values. That server ignores requests
    /// whose gid differs from its app id or whose checksum does not match one made with its key, so
    /// the API fields set in BuildGame must carry this pair.
    /// </summary>
    public const string AppId = "javelin";
    public const string AppKey = "local-stand-in-key";
    public const float ThrowLineX = 60f;
    public const float ThrowStartLineX = 52f;
    /// <summary>
    /// Kept here because level builders take no arguments; it is null if a level is built before
    /// Register runs.
    /// </summary>
    static string scoresEndPoint;

    public static void Register(string endPoint) {
        scoresEndPoint = endPoint;
        // These numbers must match the literal layers set below, 8 on the ground and 9 on each
        // country entry, so changing one side alone breaks the match.
        Engine.layers["Ground"] = 8;
        Engine.layers["CountrySelector"] = 9;
        Engine.RegisterLevel(0, BuildGame);
        Engine.RegisterLevel(1, BuildSplash);
    }

    /// <summary>
    /// Scale is reset to one and the position is set as localPosition after parenting, so x, y and
    /// z are offsets from the parent, or world coordinates for a root object.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static tk2dTextMesh Text(string name, Transform parent, float x, float y, string text = "") {
        tk2dTextMesh mesh = Make(name, parent, x, y).AddComponent<tk2dTextMesh>();
        mesh.text = text;
        return mesh;
    }

    /// <summary>
    /// The tk2dUIItem is what Session's tap, press and release commands look for; an object made
    /// with Make alone is reported as not a button.
    /// </summary>
    static GameObject Button(string name, Transform parent, float x, float y) {
        GameObject go = Make(name, parent, x, y);
        go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1f);
        go.AddComponent<tk2dUIItem>();
        return go;
    }

    /// <summary>
    /// Only the two run buttons pass swipe as true and get a SwipeButton child; the
    /// AdjustableControl and SwipeButton children carry no components.
    /// </summary>
    static GameObject ControlButton(string name, Transform anchor, float x, float y, bool swipe) {
        GameObject go = Button(name, anchor, x, y);
        Make("Sprite", go.transform).AddComponent<tk2dSprite>();
        Make("AdjustableControl", go.transform);
        if (swipe) Make("SwipeButton", go.transform);
        return go;
    }

    static GameObject Flag(string name) {
        GameObject go = Make(name);
        go.AddComponent<SpriteRenderer>();
        return Engine.Prefab(go);
    }

    /// <summary>
    /// Every window below comes through here, so all share the inactivated target 12 units up and
    /// the activated target at the origin, both at z = -1.
    /// </summary>
    static T Window<T>(string name) where T : WindowController, new() {
        T window = Make(name).AddComponent<T>();
        window.inactivatedTargetPosition = new Vector3(0, 12, -1);
        window.activatedTargetPosition = new Vector3(0, 0, -1);
        return window;
    }

    static void BuildGame() {
        AudioClip[] clips = { new AudioClip { name = "placeholder" } };

        // The 1000 by 2 box centred at (150, -1) spans x from -350 to 650 and y from -2 to 0, so
        // the ground's top is y = 0 and it reaches past the remover zone at x = 330.
        GameObject ground = Make("Ground", null, 150, -1);
        ground.layer = 8;
        ground.AddComponent<BoxCollider2D>().size = new Vector2(1000, 2);

        GameObject throwLine = Make("ThrowLine", null, ThrowLineX, 0);
        Make("HelpVisualization", throwLine.transform);
        GameObject throwStartLine = Make("ThrowStartLine", null, ThrowStartLineX, 0);
        Make("HelpVisualization", throwStartLine.transform);

        // Tip and tail sit 1 unit either side of the centre, matching the 2-long trigger box. The
        // player's javelinPrefab is the controller on this object itself; what Engine.Prefab
        // returns is not kept.
        GameObject javelin = Make("Javelin");
        JavelinController javelinController = javelin.AddComponent<JavelinController>();
        javelinController.tip = Make("Tip", javelin.transform, 1f, 0).transform;
        javelinController.tail = Make("Tail", javelin.transform, -1f, 0).transform;
        javelinController.directionPointer = Make("DirectionPointer", javelin.transform, 1.5f, 0);
        javelinController.thudSounds = clips;
        javelin.AddComponent<Rigidbody2D>().gravityScale = 0;
        BoxCollider2D javelinBox = javelin.AddComponent<BoxCollider2D>();
        javelinBox.isTrigger = true;
        javelinBox.size = new Vector2(2f, 0.1f);
        Engine.Prefab(javelin);

        // The man at y = 1 with a 2-high box has his feet at y = 0, the ground top; groundCheck at
        // local -1.1 lands at world y = -0.1, just inside the ground.
        GameObject man = Make("JavelinMan", null, 0, 1);
        man.tag = "Player";
        Make("groundCheck", man.transform, 0, -1.1f);
        Rigidbody2D body = man.AddComponent<Rigidbody2D>();
        body.drag = 0.6f;
        man.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 2f);
        man.AddComponent<AudioSource>();
        PlayerControl player = man.AddComponent<PlayerControl>();
        player.runAnimator = Make("RunAnimation", man.transform).AddComponent<Animator>();
        player.aimVisualization = Make("AimVisualization", man.transform);
        player.throwVisualization = Make("ThrowVisualization", man.transform);
        player.loudStepSounds = player.silentStepSounds = player.slidingSounds = clips;
        player.hyperThrowGrunts = player.superThrowGrunts = player.fairThrowGrunts = player.poorThrowGrunts = clips;
        player.javelinPrefab = javelinController;
        player.javelinAttachPointRunning = Make("JavelinAttachPointRunning", man.transform, 0.3f, 0.5f);
        player.javelingAttachPointAiming = Make("JavelinAttachPointAiming", man.transform, -0.2f, 0.7f);
        player.throwStartLine = throwStartLine;
        player.throwLine = throwLine;

        // Tagged MainCamera so that Camera.main returns it; Session uses Camera.main to turn
        // object positions into screen points.
        GameObject cameraObject = Make("Main Camera", null, 0, 3, -10);
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<FollowPlayer>().offset = new Vector3(0, 2, -10);
        // The anchor is 10 units in front of the camera at z = -10, so HUD objects sit at world z
        // = 0 and move with the camera.
        Transform anchor = Make("Anchor (MiddleCenter)", cameraObject.transform, 0, 0, 10).transform;

        Text("SuperSkillText", anchor, -6, 4.4f);
        Button("SuperSkillInfoButton", anchor, -3.5f, 4.4f);
        Button("GameMenuButton", anchor, 8, 4.4f);
        Button("RestartButton", anchor, 8, 4.4f);
        GameObject helpButton = Button("HelpButton", anchor, 6.2f, 4.4f);
        SimpleObjectMover mover = helpButton.AddComponent<SimpleObjectMover>();
        mover.scaleOverTime = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 1.25f), new Keyframe(1, 1));
        mover.scaleAnimationSecondsMin = 1f;
        mover.scaleAnimationSecondsMax = 1.5f;
        GameObject helpObject = Make("HelpGameObject", anchor);
        helpObject.AddComponent<HelpController>().helpText = Text("HelpText", helpObject.transform, 0, 2.5f);
        Text("WatermarkText", anchor, -6, -4.4f, "Javelin");
        GameObject countryButton = Button("CountryButton", anchor, -1.5f, 4.4f);
        Make("Flag", countryButton.transform).AddComponent<SpriteRenderer>();
        ControlButton("ThrowButton", anchor, 6.5f, -3.4f, false);
        ControlButton("RunLeftFootButton", anchor, -7f, -3.4f, true);
        ControlButton("RunRightFootButton", anchor, -4.5f, -3.4f, true);
        Text("CoachMessage", anchor, -3, 2.5f);
        tk2dTextMesh scoreText = Text("Score", anchor, 0, 3.4f);
        scoreText.gameObject.AddComponent<Score>().throwLine = throwLine;
        Make("HealthBar", anchor, 0, -4.4f).tag = "HealthBar";

        GameObject titleText = Make("TitleText", anchor, 0, -4.4f);
        titleText.AddComponent<GUIText>().text = "Javelin";
        GameObject titleShadow = Make("TitleShadow", anchor);
        titleShadow.AddComponent<GUIText>();
        titleShadow.AddComponent<ScoreShadow>().guiCopy = titleText;

        GameObject coach = Make("Coach", null, -5, 6);
        CoachController coachController = coach.AddComponent<CoachController>();
        coachController.neutralVisualization = Make("NeutralFace", coach.transform);
        coachController.instructVisualization = Make("InstructFace", coach.transform);
        coachController.happyVisualization = Make("HappyFace", coach.transform);
        coachController.happySounds = coachController.neutralSounds = coachController.unhappySounds = clips;

        // The splash is registered through Engine.Prefab and is also handed, as this object
        // itself, to the remover zone's Remover.
        GameObject splash = Make("Splash");
        splash.AddComponent<ParticleSystem>();
        splash.AddComponent<Renderer>();
        splash.AddComponent<SetParticleSortingLayer>().sortingLayerName = "Foreground";
        Engine.Prefab(splash);
        // The 10 by 100 trigger centred at x = 330 covers x from 325 to 335 and y from -50 to 50.
        GameObject removerZone = Make("RemoverZone", null, ThrowLineX + 270, 0);
        BoxCollider2D removerBox = removerZone.AddComponent<BoxCollider2D>();
        removerBox.isTrigger = true;
        removerBox.size = new Vector2(10, 100);
        removerZone.AddComponent<Remover>().splash = splash;

        GameObject managerObject = Make("GameManager");
        GameManager manager = managerObject.AddComponent<GameManager>();
        SelsarenScoresApi api = managerObject.AddComponent<SelsarenScoresApi>();
        api.appId = AppId;
        api.appKey = AppKey;
        api.serverEndPoint = scoresEndPoint;
        managerObject.AddComponent<Share>().watermark = new Texture2D(64, 64);
        managerObject.AddComponent<AdManager>();
        manager.gestureReader = managerObject.AddComponent<TouchScreenGestureReader>();
        manager.enabledButtonColor = new Color(1, 1, 1);
        manager.selectedButtonColor = new Color(1, 0.8f, 0.2f);
        manager.disabledButtonColor = new Color(0.5f, 0.5f, 0.5f);
        manager.sysFontColor = new Color(0, 0, 0);
        manager.askRating = true;

        manager.distanceFlagPrefab = Flag("DistanceFlag");
        manager.sessionBestFlagPrefab = Flag("TodaysBestFlag");
        manager.alltimeBestFlagPrefab = Flag("AlltimeBestFlag");
        manager.friendFlagPrefab = Flag("FriendFlag");
        manager.worldDailyTopFlagPrefab = Flag("WorldDailyTopFlag");
        manager.worldAlltimeTopFlagPrefab = Flag("WorldAlltimeTopFlag");
        BuildWindows(manager);
    }

    static void BuildWindows(GameManager manager) {
        // Most result texts come in pairs at one height, a plain one and a golden one, for the
        // heading, daily best, best ever, world top and friend top; the world all-time top has
        // only a plain one.
        ResultWindowController result = Window<ResultWindowController>("ResultWindow");
        Transform r = result.transform;
        result.headingText = Text("Heading", r, 0, 3);
        result.headingGoldenText = Text("HeadingGolden", r, 0, 3);
        result.worldAlltimeTopText = Text("WorldAlltimeTop", r, 0, 2);
        result.dailyBestText = Text("DailyBest", r, 0, 1.2f);
        result.dailyBestGoldenText = Text("DailyBestGolden", r, 0, 1.2f);
        result.bestEverText = Text("BestEver", r, 0, 0.4f);
        result.bestEverGoldenText = Text("BestEverGolden", r, 0, 0.4f);
        result.worldTopText = Text("WorldTop", r, 0, -0.4f);
        result.worldTopGoldenText = Text("WorldTopGolden", r, 0, -0.4f);
        result.friendTopText = Text("FriendTop", r, 0, -1.2f);
        result.friendTopGoldenText = Text("FriendTopGolden", r, 0, -1.2f);
        result.alltimeWorldTopFlag = Make("AlltimeWorldTopFlag", r, 4, 2);
        result.buttonsContainer = Make("Buttons", r, 0, -3);
        manager.resultWindowPrefab = Engine.Prefab(result);

        SuperSkillWindowController superSkill = Window<SuperSkillWindowController>("SuperSkillWindow");
        superSkill.explainText = Text("Explanation", superSkill.transform, 0, 1);
        manager.superSkillInfoWindowPrefab = Engine.Prefab(superSkill);

        // One high score row, left to right: rank at x = -5, flag at -4, name at -3 and score at
        // 4. Each text has a friend twin at the same spot, and the name also has system-font
        // TextMesh versions.
        GameObject entry = Make("HighScoreEntry");
        MenuHighScoreListEntry listEntry = entry.AddComponent<MenuHighScoreListEntry>();
        listEntry.rankingText = Text("Rank", entry.transform, -5, 0);
        listEntry.rankingTextFriend = Text("RankFriend", entry.transform, -5, 0);
        listEntry.nameText = Text("Name", entry.transform, -3, 0);
        listEntry.nameTextFriend = Text("NameFriend", entry.transform, -3, 0);
        listEntry.nameTextSysFont = Make("NameSysFont", entry.transform, -3, 0).AddComponent<TextMesh>();
        // A TextMesh draws through a MeshRenderer on its own object, so each system-font name gets
        // one.
        listEntry.nameTextSysFont.gameObject.AddComponent<MeshRenderer>();
        listEntry.nameTextFriendSysFont = Make("NameFriendSysFont", entry.transform, -3, 0).AddComponent<TextMesh>();
        listEntry.nameTextFriendSysFont.gameObject.AddComponent<MeshRenderer>();
        listEntry.scoreText = Text("ScoreValue", entry.transform, 4, 0);
        listEntry.scoreTextFriend = Text("ScoreValueFriend", entry.transform, 4, 0);
        listEntry.countryFlagRenderer = Make("CountryFlag", entry.transform, -4, 0).AddComponent<SpriteRenderer>();
        // The list is given the MenuHighScoreListEntry on this object; what Engine.Prefab returns
        // is not kept.
        Engine.Prefab(entry);

        ScoresWindowController scores = Window<ScoresWindowController>("ScoresWindow");
        Transform s = scores.transform;
        // The area's collider is 12 by 4, and Scrollable gets 4, the collider's height, as the
        // visible length.
        GameObject scoresArea = Make("ScrollArea", s);
        scoresArea.AddComponent<BoxCollider>().size = new Vector3(12f, 4f, 0.1f);
        tk2dUIScrollableArea scoresScroll = Scrollable(scoresArea, 4f);
        scores.highScoreList = Make("HighScoreList", scoresScroll.contentContainer.transform, 0, 2).AddComponent<MenuHighScoreList>();
        scores.highScoreList.entryPrefab = listEntry;
        scores.highScoreList.scrollableArea = scoresScroll;
        scores.inviteFriendsButton = Make("InviteFriendsButton", s, -4, -4);
        scores.loginFacebookButton = Make("LoginFacebookButton", s, -4, -4);
        scores.nextHighScoreListButton = Make("NextListButton", s, 0, -4);
        scores.continueButton = Make("ContinueButton", s, 4, -4);
        scores.headerText = Text("Header", s, 0, 3.5f);
        scores.loginFacebookInfoText = Text("LoginInfo", s, 0, 1, "Login to see how your friends throw");
        scores.loadingTopText = Text("LoadingTop", s, 0, 1, "Loading ...").gameObject;
        manager.leaderboardsWindowPrefab = Engine.Prefab(scores);

        manager.gameMenuWindowPrefab = Engine.Prefab(Window<GameMenuWindowController>("GameMenuWindow"));
        SettingsWindowController settings = Window<SettingsWindowController>("SettingsWindow");
        settings.logoutButton = Make("LogoutButton", settings.transform, 0, -2);
        settings.soundButtonText = Text("SoundButtonText", settings.transform, 0, 1, "Sounds");
        manager.settingsWindowPrefab = Engine.Prefab(settings);
        manager.controlsAdjustWindowPrefab = Engine.Prefab(Window<ControlsAdjustWindowController>("ControlsAdjustWindow"));
        GameInfoWindowController info = Window<GameInfoWindowController>("GameInfoWindow");
        info.heading = Text("Heading", info.transform, 0, 3);
        manager.gameInfoWindowPrefab = Engine.Prefab(info);
        manager.rateWindowPrefab = Engine.Prefab(Window<RateWindowController>("RateWindow"));
        manager.welcomeWindowPrefab = Engine.Prefab(Window<WelcomeWindowController>("WelcomeWindow"));

        // Layer 9 is the number Register maps to CountrySelector; the country code text sits 0.8
        // below the flag.
        GameObject countryEntry = Make("CountryEntry");
        countryEntry.layer = 9;
        countryEntry.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
        CountrySelectionEntry selectionEntry = countryEntry.AddComponent<CountrySelectionEntry>();
        selectionEntry.countryCodeText = Text("Code", countryEntry.transform, 0, -0.8f);
        selectionEntry.countryFlagRenderer = Make("Flag", countryEntry.transform).AddComponent<SpriteRenderer>();
        Engine.Prefab(countryEntry);

        CountrySelectionWindowController countries = Window<CountrySelectionWindowController>("CountrySelectionWindow");
        GameObject scrollZone = Make("ScrollZone", countries.transform, 0, 0, 2);
        // The 0.6 scale is why the sizes and positions below are divided by 0.6: 16 / 0.6 ≈ 26.67
        // local units times 0.6 gives the collider 16 world units of width, and 8 / 0.6 gives it 8
        // of height.
        scrollZone.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
        BoxCollider zoneBox = scrollZone.AddComponent<BoxCollider>();
        zoneBox.size = new Vector3(16f / 0.6f, 8f / 0.6f, 0.1f);
        countries.scrollAreaCollider = zoneBox;
        // The visible length is 8 / 0.6 ≈ 13.33, the collider's height in the zone's local units.
        tk2dUIScrollableArea countriesScroll = Scrollable(scrollZone, 8f / 0.6f);
        // At (7 / 0.6, 3 / 0.6) ≈ (11.67, 5) local, which the zone's 0.6 scale turns into 7 and 3
        // units from its centre, inside the top right of the 16 by 8 area. The x scale of -1 then
        // mirrors the list, so its children's x offsets point left.
        GameObject list = Make("CountryList", countriesScroll.contentContainer.transform, 7f / 0.6f, 3f / 0.6f);
        list.transform.localScale = new Vector3(-1f, 1f, 1f);
        countries.countrySelectionList = list.AddComponent<MenuCountrySelectionList>();
        countries.countrySelectionList.entryPrefab = selectionEntry;
        countries.countrySelectionList.scrollableArea = countriesScroll;
        manager.countrySelectionWindowPrefab = Engine.Prefab(countries);
    }

    /// <summary>A scrollable area on the object, scrolling a new content container that sits at its centre.</summary>
    static tk2dUIScrollableArea Scrollable(GameObject area, float visibleLength) {
        tk2dUIScrollableArea scrollable = area.AddComponent<tk2dUIScrollableArea>();
        scrollable.contentContainer = Make("Content", area.transform);
        scrollable.VisibleAreaLength = visibleLength;
        return scrollable;
    }

    /// <summary>
    /// The splash level holds only a camera tagged MainCamera and an object carrying the
    /// SplashScreenSceneController.
    /// </summary>
    static void BuildSplash() {
        GameObject cameraObject = Make("Main Camera", null, 0, 0, -10);
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        Make("SplashScreen").AddComponent<SplashScreenSceneController>();
    }
}
