// The host's part of the engine: what the engine builds from the game's scene files. Each builder
// creates a scene's objects with every field that the game's scripts read set.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary> The objects that live across scenes, made once at the start. </summary>
    public static readonly List<GameObject> Kept = new List<GameObject>();

    /// <summary>
    /// Names of the prefabs that get a tagged child in Prefab; they must equal GameLoop's field
    /// names, because Prefabs names each prefab after its field.
    /// </summary>
    static readonly string[] PartPrefabs = { "TrapPfb", "ActivatorPfb", "ButtonPfb", "DisplacerPfb", "PressureButtonPfb",
        "ActivableTeleportPfb", "SingleBoosterPfb", "RewindPfb", "SingleUpgraderPfb" };

    /// <summary>
    /// One clip is made for each name, and SoundEffectsScript.effects keeps the order of this list.
    /// </summary>
    static readonly string[] EffectClips = { "achievement", "button", "click", "lost", "won", "switch",
        "teleport", "trap", "tick", "displacer", "booster", "upgrader", "falling_ground" };

    /// <summary> Registers the builders, makes the objects kept across scenes and loads MainMenu. </summary>
    public static void Start()
    {
        // Emptied first, so a second Start does not leave old objects in the list.
        Kept.Clear();
        // The engine runs a builder when its scene loads, after the old scene's root objects are
        // destroyed; a scene with no builder loads empty.
        Engine.RegisterScene("MainMenu", MainMenu);
        Engine.RegisterScene("LevelMenu", LevelMenu);
        Engine.RegisterScene("DailyMenu", DailyMenu);
        Engine.RegisterScene("GameWorld", GameWorld);
        // These five scenes hold nothing but a MenuNavigator.
        foreach (string name in new[] { "ShopMenu", "SettingsMenu", "AchiMenu", "AboutMenu", "HelpMenu" })
            Engine.RegisterScene(name, () => Navigator());

        // The kept objects are made before MainMenu is requested, so they already exist when its
        // builder runs.
        Kept.Add(Make("GameState", typeof(GameState)));

        GameObject sounds = Make("SoundEffects", typeof(AudioSource));
        SoundEffectsScript effects = sounds.AddComponent<SoundEffectsScript>();
        // Each clip holds a single sample at 44100 Hz in one channel.
        effects.effects = Array.ConvertAll(EffectClips, n => AudioClip.Create(n, 1, 1, 44100, false));
        Kept.Add(sounds);

        GameObject music = Make("BGMusic", typeof(AudioSource));
        AudioSource source = music.GetComponent<AudioSource>();
        // The source holds its clip before BGMusicScript is attached.
        source.clip = AudioClip.Create("music", 1, 1, 44100, false);
        music.AddComponent<BGMusicScript>();
        Kept.Add(music);

        Kept.Add(Make("FBIntegration", typeof(FBIntegration)));

        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        // A single frame follows the request, and Engine.Frame loads a pending scene at the end of
        // a frame.
        Engine.Frame();
    }

    static GameObject Make(string name, params Type[] components)
    {
        return Make(name, null, components);
    }

    /// <summary>
    /// The parent is set before any component is added, and the components are added in the order
    /// given.
    /// </summary>
    static GameObject Make(string name, GameObject parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.parent = parent.transform;
        foreach (Type t in components)
            go.AddComponent(t);
        return go;
    }

    static Text Label(string name, GameObject parent = null)
    {
        return Make(name, parent, typeof(Text)).GetComponent<Text>();
    }

    static Button MakeButton(string name, GameObject parent = null)
    {
        return Make(name, parent, typeof(Button)).GetComponent<Button>();
    }

    /// <summary>
    /// A panel starts inactive, so it stays hidden until a script activates it.
    /// </summary>
    static GameObject Panel(string name, GameObject parent = null)
    {
        GameObject go = Make(name, parent, typeof(RectTransform));
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Every built scene starts with one MenuNavigator object.
    /// </summary>
    static void Navigator()
    {
        Make("MenuNavigator", typeof(MenuNavigator));
    }

    static void MainMenu()
    {
        Navigator();
        Make("Background", typeof(BackgroundAnimScript));
        GameObject canvas = Make("Canvas");
        // The fields are set inside the builder, before any frame runs, so the script's Start, run
        // in a later frame, finds them filled.
        MainMenuUpdate menu = Make("MainMenuUpdate", typeof(MainMenuUpdate)).GetComponent<MainMenuUpdate>();
        menu.challengeButton = MakeButton("ChallengeButton", canvas);
        // A plain object, not a Panel, so it starts active.
        menu.challengeWarning = Make("ChallengeWarning", canvas);
        menu.versionText = Label("VersionText", canvas);
        menu.versionNewIndicator = Panel("NewVersionIndicator", canvas);
        menu.saleIndicator = Panel("SaleIndicator", canvas);
        menu.motdText = Label("MotdText", canvas);
    }

    static void LevelMenu()
    {
        Navigator();
        GameObject canvas = Make("Canvas");
        LevelSwitcher levels = Make("LevelSwitcher", typeof(LevelSwitcher)).GetComponent<LevelSwitcher>();
        levels.visitShopPanel = Panel("VisitShopPanel", canvas);
        levels.gameProgressText = Label("ProgressText", canvas);
        levels.gamePodiumText = Label("PodiumText", canvas);
        // The number of windows is the length of LevelSwitcher's own levelWindows array; each
        // window is named LevelWindow1 onward and holds a trophy Image and a Number label.
        for (int i = 0; i < levels.levelWindows.Length; i++)
        {
            GameObject window = Make("LevelWindow" + (i + 1), canvas, typeof(Button));
            GameObject trophy = Make("Trophy", window, typeof(Image));
            // The trophy is the window's only child with the level_completed tag.
            trophy.tag = "level_completed";
            Label("Number", window);
            levels.levelWindows[i] = window;
        }
    }

    static void DailyMenu()
    {
        Navigator();
        GameObject canvas = Make("Canvas");
        LevelDownloader daily = Make("LevelDownloader", typeof(LevelDownloader)).GetComponent<LevelDownloader>();
        daily.premiumNormalValue = Label("PremiumNormalCompleted", canvas);
        daily.premiumHardValue = Label("PremiumHardCompleted", canvas);
        daily.premiumInsaneValue = Label("PremiumInsaneCompleted", canvas);
        daily.messagePanel = Panel("MessagePanel", canvas);
        // The text is a child of the message panel, so it is hidden and shown with it.
        daily.messagePanelText = Label("MessageText", daily.messagePanel);
        daily.progressText = Label("ProgressText", canvas);
        // The buttons follow the order of the value labels above: normal, hard, insane.
        daily.premiumButtons = new[] { MakeButton("PremiumNormalButton", canvas), MakeButton("PremiumHardButton", canvas),
            MakeButton("PremiumInsaneButton", canvas) };
    }

    static void GameWorld()
    {
        Navigator();
        GameObject camera = Make("Main Camera", typeof(Camera), typeof(GameCam));
        // MainCamera is the tag that Unity's Camera.main looks up.
        camera.tag = "MainCamera";

        GameObject holder = new GameObject("GameLoop");
        // GameLoop is added to an inactive object and its fields are filled while it stays
        // inactive; SetActive(true) at the end wakes it with all of them set.
        holder.SetActive(false);
        GameLoop game = holder.AddComponent<GameLoop>();
        Prefabs(game);

        GameObject canvas = Make("Canvas");
        game.LevelHolder = Make("LevelHolder");
        game.EffectHolder = Make("EffectHolder");
        game.ExitDummy = Make("ExitDummy");

        game.InGamePanel = Panel("InGamePanel", canvas);
        // LevelText, SwitcherText, SaleButton and the two panel texts are GameObject fields, so
        // the object is assigned here, while Label gives Text components for the fields that need
        // them.
        game.LevelText = Make("LevelText", game.InGamePanel, typeof(Text));
        game.SwitcherText = Make("SwitcherText", game.InGamePanel, typeof(Text));
        game.SaleButton = Make("SaleButton", game.InGamePanel, typeof(Button));

        game.VictoryPanel = Panel("VictoryPanel", canvas);
        game.VictoryPanelText = Label("VictoryText", game.VictoryPanel);
        game.VictoryPanelNextLevel = Make("NextLevelButton", game.VictoryPanel, typeof(Button));
        game.victoryPanelProgressText = Label("VictoryProgressText", game.VictoryPanel);
        // The first button sits on the same object as VictoryPanelNextLevel.
        game.victoryPanelButtons = new[] { game.VictoryPanelNextLevel.GetComponent<Button>(),
            MakeButton("VictoryRestartButton", game.VictoryPanel), MakeButton("VictoryMenuButton", game.VictoryPanel) };

        game.DefeatPanel = Panel("DefeatPanel", canvas);
        game.defeatPanelProgressText = Label("DefeatProgressText", game.DefeatPanel);
        game.defeatPanelButtons = new[] { MakeButton("DefeatRestartButton", game.DefeatPanel),
            MakeButton("DefeatMenuButton", game.DefeatPanel) };

        game.MessagePanel = Panel("MessagePanel", canvas);
        game.MessagePanelText = Make("MessageText", game.MessagePanel, typeof(Text));
        game.HighlightPanel = Panel("HighlightPanel", canvas);
        game.HighlightPanelText = Make("HighlightText", game.HighlightPanel, typeof(Text));
        game.NagPanel = Panel("NagPanel", canvas);
        game.OfferPanel = Panel("OfferPanel", canvas);
        game.RatePanel = Panel("RatePanel", canvas);
        game.LoadingPanel = Panel("LoadingPanel", canvas);

        GameObject banner = Make("AchievementBanner", canvas, typeof(Animator));
        game.AchiEarnedAnim = banner.GetComponent<Animator>();
        game.AchiEarnedText = Label("AchievementText", banner);

        holder.SetActive(true);
    }

    /// <summary> Blank prefabs named after their field, with the visual scripts the game puts on them. </summary>
    static void Prefabs(GameLoop game)
    {
        // Every public GameObject field of GameLoop whose name ends in "Pfb" gets a blank prefab
        // named after the field; array fields such as PlayerPfb fail the type test and are filled
        // below.
        foreach (FieldInfo field in typeof(GameLoop).GetFields())
        {
            if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Pfb"))
                field.SetValue(game, Prefab(field.Name));
        }
        // The arrays always hold three players and three death effects, named PlayerPfb0 to
        // PlayerPfb2 and PSDeathEffect0 to PSDeathEffect2.
        game.PlayerPfb = new GameObject[3];
        game.PSDeathEffect = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            game.PlayerPfb[i] = Prefab("PlayerPfb" + i, typeof(PlayerHoverScript));
            game.PSDeathEffect[i] = Prefab("PSDeathEffect" + i);
        }
        game.CandyPfbs = new GameObject[8];
        for (int i = 0; i < 8; i++)
            game.CandyPfbs[i] = Prefab("CandyPfb" + i, typeof(CandyEnemyRollScript));

        // These fields were filled by the loop above, so the scripts go onto prefabs that already
        // exist.
        foreach (GameObject enemy in new[] { game.EnemyPfb, game.FastEnemyPfb, game.PatrolEnemyPfb,
            game.GhostEnemyPfb, game.FastPatrolEnemyPfb, game.MirrorEnemyPfb })
            enemy.AddComponent<EnemyRollScript>();
        game.LightPfb.AddComponent<LightFadeOut>();
        game.BoosterPfb.AddComponent<SimpleRotateScript>();
        game.SingleBoosterPfb.AddComponent<SimpleRotateScript>();
        game.RewindPfb.AddComponent<ArrowRotateBackScript>();
    }

    /// <summary> A blank model with a renderer; the tiles that raise, sink or hide a part get one. </summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        // The engine keeps a prefab out of the scene, so its scripts never run and Show and Press
        // never list it.
        GameObject go = Engine.Prefab(name);
        go.AddComponent<Renderer>();
        foreach (Type t in components)
            go.AddComponent(t);
        // Prefabs not listed in PartPrefabs get no child part.
        if (Array.IndexOf(PartPrefabs, name) < 0)
            return go;
        // TrapPfb gets a child named Bars tagged trap_bars; every other part prefab gets one named
        // ActivePart tagged tile_active_part.
        GameObject part = new GameObject(name == "TrapPfb" ? "Bars" : "ActivePart");
        part.tag = name == "TrapPfb" ? "trap_bars" : "tile_active_part";
        part.transform.parent = go.transform;
        return go;
    }
}
