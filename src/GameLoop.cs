/*
 * Runs one puzzle level on a grid. It parses a level text into tile and enemy objects and reveals
 * them, turns one-finger taps and swipes into one of four diagonal moves, and plays each turn as a
 * coroutine: the player moves, then the enemies, then win, loss and timed tile changes are
 * resolved. Update reads input only while lstate is RUNNING and starts ProcessTurn, which sets
 * PLAYER_WON or PLAYER_LOST for Update to turn into the victory or defeat panel. Tiles, actors and
 * switchers reach their neighbours through the FindTarget callback, and tiles trigger side effects
 * by returning effect strings that CreateEffect interprets. Every level change runs LoadLevel
 * (which clears the previous level first) and then ActivateLevel; daily levels are fetched by
 * DownloadNextLevel before that pair runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

/// <summary>
/// Scene controller for a single level. The player actor and its avatar are created once in Start
/// and reused for every load, while tiles, enemies and switcher markers are destroyed and rebuilt
/// on each LoadLevel.
/// </summary>
public class GameLoop : MonoBehaviour
{
    /// <summary>
    /// Phase that drives Update: LOADING while building and revealing, RUNNING while input is
    /// accepted, and PLAYER_WON or PLAYER_LOST set by ProcessTurn. Update consumes each of the last
    /// two once by moving it to the matching screen state.
    /// </summary>
    private LevelState lstate = LevelState.LOADING;
    /// <summary>
    /// Effect strings from the COMPLETE lines of the level text; each is passed to CreateEffect
    /// when a turn ends with the player on an EXIT tile. ClearLevel empties the list.
    /// </summary>
    private List<string> levelCompletionEffects;
    /// <summary>
    /// Played with the "AchievementEarned" state whenever a step or an effect completes an
    /// achievement; AchiEarnedText receives the title just before.
    /// </summary>
    public Animator AchiEarnedAnim;
    public Text AchiEarnedText;

    /// <summary>
    /// Prefabs that LoadLevel instantiates under LevelHolder, one per tile type; the EFFECT tile
    /// reuses GroundPfb. The ray, light and freeze prefabs are spawned at height 20.5 above a grid
    /// cell as markers.
    /// </summary>
    public GameObject GroundPfb;
    public GameObject WallPfb;
    public GameObject StartPfb;
    public GameObject RetractableWallPfb;
    public GameObject ExitPfb;
    public GameObject TeleportPfb;
    public GameObject TrapPfb;
    public GameObject ActivatorPfb;
    public GameObject CrossBridgePfb;
    public GameObject CrossRailPfb;
    public GameObject NSBridgePfb;
    public GameObject NSRailPfb;
    public GameObject WEBridgePfb;
    public GameObject WERailPfb;
    public GameObject BoosterPfb;
    public GameObject ButtonPfb;
    public GameObject DisplacerPfb;
    public GameObject RewindPfb;
    public GameObject ActivableTeleportPfb;
    public GameObject SingleBoosterPfb;
    public GameObject SingleUpgraderPfb;
    public GameObject UpgraderPfb;
    public GameObject FallingGroundPfb;
    public GameObject ActivableExitPfb;
    public GameObject PressureButtonPfb;
    public GameObject WinRayPfb;
    public GameObject LoseRayPfb;
    public GameObject LightPfb;
    public GameObject FreezePfb;
    public GameObject SwitcherHighlightPfb;
    public GameObject[] CandyPfbs; //0-4 crystal, 5-7 swirl
    /// <summary>
    /// Set while a ProcessTurn coroutine runs so Update never starts a second one. Every return
    /// path of ProcessTurn clears it, and ClearLevel resets it as well.
    /// </summary>
    private bool isTurnProcessorRunning = false;

    /// <summary>
    /// Indexed by the player skin from GameState, which Start and LoseEffect clamp to 0..2, so at
    /// least three entries are needed; PSDeathEffect is indexed the same way.
    /// </summary>
    public GameObject[] PlayerPfb;
    public GameObject EnemyPfb;
    public GameObject FastEnemyPfb;
    public GameObject PatrolEnemyPfb;
    public GameObject GhostEnemyPfb;
    public GameObject FastPatrolEnemyPfb;
    public GameObject MirrorEnemyPfb;
    /// <summary>
    /// The single player actor for the whole scene; LoadLevel moves it to the START tile and
    /// ClearLevel only resets its steps and avatar scale.
    /// </summary>
    private PlayerActor player;
    /// <summary>
    /// All tiles of the current level in load order. FindTarget scans this list linearly, so if a
    /// level lists two tiles at one cell, the first one wins.
    /// </summary>
    private List<Tile> board;
    /// <summary>
    /// Live enemies. The list must not change while ProcessTurn loops over it, so upgrades are
    /// staged in enemiesToRemove and enemiesToAdd and applied after the enemy phase.
    /// </summary>
    private List<Actor> enemies;
    private List<Actor> enemiesToAdd;
    private List<Actor> enemiesToRemove;
    /// <summary>
    /// Timed switchers from SWITCHER lines; each gets DoTurn once per completed turn, and only the
    /// first drives the on-screen counter.
    /// </summary>
    private List<Switcher> switchers;
    /// <summary>
    /// Cells registered by ACTIVABLE effects. At the end of every completed turn the tile at each
    /// cell, if any, has Activate called. Duplicates are kept, so a cell registered twice is
    /// activated twice per turn.
    /// </summary>
    private List<VectorInt2> activables;
    /// <summary>
    /// Marker objects placed on every target cell of every switcher; kept apart from board so
    /// ActivateLevel can hide and reveal them as a group.
    /// </summary>
    private List<GameObject> sw_highlights;

    public GameObject VictoryPanel;
    public Text VictoryPanelText;
    public GameObject DefeatPanel;
    public GameObject InGamePanel;
    public GameObject NagPanel;
    public GameObject OfferPanel;
    public GameObject RatePanel;
    public GameObject LoadingPanel;
    public GameObject LevelText;
    public GameObject VictoryPanelNextLevel;
    public GameObject MessagePanel;
    public GameObject MessagePanelText;
    public GameObject HighlightPanel;
    public GameObject HighlightPanelText;
    public GameObject SaleButton;

    public GameObject SwitcherText;
    public GameObject EffectHolder;
    public GameObject LevelHolder;

    /// <summary>
    /// Parent of the exit marker that WinEffect spawns; ActivateLevel destroys its children so the
    /// previous level's marker is removed.
    /// </summary>
    public GameObject ExitDummy;
    /// <summary>
    /// Death particle prefabs, one per player skin, spawned by LoseEffect.
    /// </summary>
    public GameObject[] PSDeathEffect;

    /// <summary>
    /// Euler angles in degrees: the angled orthographic view pitches 45 degrees with a -45 degree
    /// yaw, while the top-down perspective view pitches a full 90 degrees.
    /// </summary>
    private static readonly Vector3 cameraOrthoRotation = new Vector3(45, -45, 0);
    private static readonly Vector3 cameraPerspRotation = new Vector3(90, -45, 0);

    /// <summary>
    /// orthographicSize for zoom levels 0 to 3; a larger size shows more of the board.
    /// </summary>
    private static readonly float fOrthoSmallZoom = 3.0f;
    private static readonly float fOrthoMediumZoom = 5.0f;
    private static readonly float fOrthoBiggerZoom = 6.5f;
    private static readonly float fOrthoMaxZoom = 8.0f;
    /// <summary>
    /// Orthographic camera offset from the followed target. The x and z parts are equal and
    /// opposite, matching the -45 degree yaw, and SetCameraPosition uses y as an absolute height.
    /// </summary>
    private static readonly Vector3 cameraOrthoOffset = new Vector3(13.5f, 20, -13.5f);

    /// <summary>
    /// Perspective offsets for zoom levels 0 to 3. Only the height changes, so zooming out lifts
    /// the camera straight up above the target.
    /// </summary>
    private static readonly Vector3 vPerspSmallOffset = new Vector3(0, 7f, 0);
    private static readonly Vector3 vPerspMediumOffset = new Vector3(0, 10f, 0);
    private static readonly Vector3 vPerspBiggerOffset = new Vector3(0, 13f, 0);
    private static readonly Vector3 vPerspMaxOffset = new Vector3(0, 16f, 0);

    /// <summary>
    /// Offset that SetCameraPosition applies, chosen by UpdateCameraSettings from the camera mode
    /// and zoom level.
    /// </summary>
    private Vector3 cameraCurrentOffset = cameraOrthoOffset;

    /// <summary>
    /// Effect string from the START line, run by ActivateLevel once the level is shown, but not
    /// after a restart. It stays empty when the level has no START line.
    /// </summary>
    private string startEffect = string.Empty;

    /// <summary>
    /// Static, so it persists across scene reloads for the whole process: the special-offer stats
    /// request goes out at most once per run.
    /// </summary>
    private static bool bSpecialOfferHomeCalled = false;

    /// <summary>
    /// True when the current load came from RestartLevel. ActivateLevel then skips the staggered
    /// reveal, the start effect and the rate request, and ShowNagPanel stays silent.
    /// </summary>
    private bool bWasLevelRestarted = false;

    /// <summary>
    /// Screen point where the current single touch began; it is kept across frames until the touch
    /// ends, and the button handlers zero it.
    /// </summary>
    private Vector2 pressPosition;

    /// <summary>
    /// Disabled by NextLevel before a daily download and re-enabled on every exit path of
    /// DownloadNextLevel; null arrays are skipped.
    /// </summary>
    public Button[] victoryPanelButtons;
    /// <summary>
    /// Shows download progress and errors; for daily levels it is visible only on premium ones.
    /// </summary>
    public Text victoryPanelProgressText;
    public Button[] defeatPanelButtons;
    public Text defeatPanelProgressText;

    /// <summary>
    /// Linear search of board for the tile at cell (x, z); it returns null when the cell has no
    /// tile, and non-ghost movement treats that as blocked. It is also passed as a callback into
    /// tiles, actors and switchers so they can look up neighbouring cells.
    /// </summary>
    Tile FindTarget(int x, int z)
    {
        foreach (Tile tile in board)
        {
            if (tile.IsAt(x, z))
                return tile;
        }

        return null;
    }

    /// <summary>
    /// Returns the tile next to position in the given direction. VectorInt2 is a struct, so the
    /// increments change only this local copy. Example: (3, 4) with NORTH_EAST looks up (3, 5), and
    /// with SOUTH_EAST (4, 4); INVALID leaves the cell unchanged and returns the tile under it.
    /// </summary>
    Tile FindTarget(VectorInt2 position, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.NORTH_EAST:
                position.z++;
                break;
            case MoveDirection.SOUTH_EAST:
                position.x++;
                break;
            case MoveDirection.SOUTH_WEST:
                position.z--;
                break;
            case MoveDirection.NORTH_WEST:
                position.x--;
                break;
        }

        return FindTarget(position.x, position.z);
    }

    /// <summary>
    /// Maps a tap to a direction by screen quadrant. x above 53% of the width is the right side and
    /// below 47% the left; y above 48% of the height is the upper part and below 42% the lower.
    /// Taps in the middle bands or off screen give INVALID. Example on 1080x1920: a tap at (800,
    /// 1200) is right (800 &gt; 572.4) and upper (1200 &gt; 921.6), so NORTH_EAST.
    /// </summary>
    MoveDirection GetMoveDirection(float x, float y)
    {
        if (x > 0 && x < Screen.width && y > 0 && y < Screen.height)
        {
            if (x > Screen.width * 0.53f)
            {
                if (y > Screen.height * 0.48f)
                    return MoveDirection.NORTH_EAST;
                if (y < Screen.height * 0.42f)
                    return MoveDirection.SOUTH_EAST;
            }
            else if (x < Screen.width * 0.47f)
            {
                if (y > Screen.height * 0.48f)
                    return MoveDirection.NORTH_WEST;
                if (y < Screen.height * 0.42f)
                    return MoveDirection.SOUTH_WEST;
            }
        }
        return MoveDirection.INVALID;
    }

    /// <summary>
    /// Maps a swipe to a direction from the signs of its motion, but only if it started on screen.
    /// Moving left gives a WEST direction and moving down a SOUTH one, while equal coordinates
    /// count as east or north. Example: from (200, 300) to (500, 700) moves right and up, so
    /// NORTH_EAST.
    /// </summary>
    MoveDirection GetMoveDirection(float startX, float startY, float endX, float endY)
    {
        if (startX > 0 && startX < Screen.width && startY > 0 && startY < Screen.height)
        {
            if (startX > endX)
            {
                if (startY > endY)
                    return MoveDirection.SOUTH_WEST;
                return MoveDirection.NORTH_WEST;
            }
            if (startY > endY)
                return MoveDirection.SOUTH_EAST;
            return MoveDirection.NORTH_EAST;
        }

        return MoveDirection.INVALID;
    }

    /// <summary>
    /// Reads one-finger input and returns a direction only on the frame the touch ends; multi-touch
    /// and every other frame give INVALID. The Began phase stores the start in pressPosition, which
    /// lasts until that end frame.
    /// </summary>
    MoveDirection GetMoveDirection()
    {
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Began)
            {
                pressPosition = touch.position;
            }

            if (touch.phase == TouchPhase.Ended)
            {
                // diff is start minus end, so its sign is the opposite of the motion; only the
                // magnitudes are used below.
                Vector2 diff = pressPosition - touch.position;

                // A movement under 3.5% of the screen on both axes is a tap, resolved by where the
                // finger lifted.
                if ((System.Math.Abs(diff.x) < Screen.width * 0.035f) && (System.Math.Abs(diff.y) < Screen.height * 0.035f))
                {
                    return GetMoveDirection(touch.position.x, touch.position.y);
                }
                else if (((System.Math.Abs(diff.x) < Screen.width * 0.5f) && (System.Math.Abs(diff.x) > Screen.width * 0.1f)) && ((System.Math.Abs(diff.y) < Screen.height * 0.5f) && (System.Math.Abs(diff.y) > Screen.height * 0.1f)))
                {
                    // Otherwise a swipe counts only if both axes moved between 10% and 50% of the
                    // screen, so mostly straight or very long drags are ignored. Example on
                    // 1080x1920: a drag of 300 by 400 pixels passes (108 to 540 and 192 to 960).
                    return GetMoveDirection(pressPosition.x, pressPosition.y, touch.position.x, touch.position.y);
                }
            }
        }

        return MoveDirection.INVALID;
    }

    // Use this for initialization
    void Awake()
    {
        // Awake runs before Start; it resets the flags and shows only the loading panel, so no
        // gameplay UI is visible before the first level is built.
        bWasLevelRestarted = false;
        isTurnProcessorRunning = false;
        lstate = LevelState.LOADING;
        VictoryPanel.SetActive(false);
        DefeatPanel.SetActive(false);
        InGamePanel.SetActive(false);
        MessagePanel.SetActive(false);
        LoadingPanel.SetActive(true);
    }

    void Start()
    {
        lstate = LevelState.LOADING;
        // This must precede any SetCameraPosition call, since that reads cameraCurrentOffset.
        UpdateCameraSettings();

        // The collections are created here, not at declaration, so LoadLevel and the ClearLevel
        // inside it must not run before this point.
        board = new List<Tile>();
        enemies = new List<Actor>();
        enemiesToRemove = new List<Actor>();
        enemiesToAdd = new List<Actor>();
        player = new PlayerActor();
        switchers = new List<Switcher>();
        activables = new List<VectorInt2>();
        sw_highlights = new List<GameObject>();
        levelCompletionEffects = new List<string>();

        // The skin indexes PlayerPfb; values outside 0..2 fall back to skin 0.
        int iSkin = GameState.gstate.GetPlayerSkin();
        if (iSkin > 2 || iSkin < 0)
            iSkin = 0;

        // The only player avatar for the scene; later level loads reuse it.
        player.Load(null, Instantiate(PlayerPfb[iSkin], Vector3.zero, Quaternion.identity));
        bWasLevelRestarted = false;

        LoadingPanel.SetActive(true);
        InGamePanel.SetActive(false);

        // Fixed decorative positions five units below the board; each gets a random candy prefab,
        // size and turn.
        List<Vector3> candyPositions = new List<Vector3>();
        candyPositions.Add(new Vector3(0.5f, -5.0f, 10.5f));
        candyPositions.Add(new Vector3(-3.5f, -5.0f, -3.5f));
        candyPositions.Add(new Vector3(3.5f, -5.0f, -0.5f));
        candyPositions.Add(new Vector3(-5.5f, -5.0f, 12.5f));
        candyPositions.Add(new Vector3(5.5f, -5.0f, 7.5f));
        candyPositions.Add(new Vector3(-10.5f, -5.0f, 5.5f));
        candyPositions.Add(new Vector3(4.0f, -5.0f, 18.5f));
        candyPositions.Add(new Vector3(13.5f, -5.0f, 7.5f));
        candyPositions.Add(new Vector3(7.5f, -5.0f, -4.5f));
        candyPositions.Add(new Vector3(-2.5f, -5.0f, -10.5f));
        candyPositions.Add(new Vector3(-12.5f, -5.0f, -3.5f));
        candyPositions.Add(new Vector3(-20.0f, -5.0f, 2.0f));
        candyPositions.Add(new Vector3(-15.5f, -5.0f, 15.5f));
        candyPositions.Add(new Vector3(-1.5f, -5.0f, 25.0f));
        foreach (Vector3 v in candyPositions)
        {
            // Range(int, int) excludes the upper bound, so roll is 0..7 and covers all eight
            // CandyPfbs entries.
            int roll = Random.Range(0, 8);
            var candy = Instantiate(CandyPfbs[roll], v, Quaternion.identity);

            // An even roll gives scale 0.9 and an odd one 0.7, about half each.
            roll = Random.Range(0, 100);
            if (roll % 2 == 0)
                candy.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            else
                candy.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);

            // An even roll keeps the orientation and an odd one turns the candy 90 degrees about
            // the vertical axis.
            roll = Random.Range(0, 100);
            if (roll % 2 == 0)
                candy.transform.Rotate(0, 0, 0);
            else
                candy.transform.Rotate(0, 90, 0);
        }

        // The sale button appears only in story mode past level 51 while the offer is available;
        // ActivateLevel re-evaluates it after every load with its own level threshold.
        if (GameState.gstate.IsDailyLevelActive() == false && GameState.gstate.IsSpecialOfferAvailable() == true && GameState.gstate.GetCurrentLevel() > 51)
            SaleButton.SetActive(true);
        else
            SaleButton.SetActive(false);
        
        // Keeps the device screen from sleeping while this scene runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Builds the board synchronously; the coroutine then reveals it and switches to RUNNING.
        LoadLevel(GameState.gstate.GetCurrentLevel());
        StartCoroutine(ActivateLevel());
    }

    /// <summary>
    /// Linear move over the given seconds with t = elapsed / seconds, one step per frame. The final
    /// assignment snaps to end because t on the last frame stays below 1. Example: 0.25 s at 60
    /// frames per second takes about 15 frames.
    /// </summary>
    IEnumerator MoveOverSeconds(GameObject objectToMove, Vector3 end, float seconds)
    {
        float elapsedTime = 0;
        Vector3 startingPos = objectToMove.transform.position;
        while (elapsedTime < seconds)
        {
            objectToMove.transform.position = Vector3.Lerp(startingPos, end, (elapsedTime / seconds));
            elapsedTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        objectToMove.transform.position = end;
    }

    /// <summary>
    /// Same interpolation as MoveOverSeconds, but it recentres the camera on the object every
    /// frame; the player's steps use it so the view follows.
    /// </summary>
    IEnumerator MoveOverSecondsWithCam(GameObject objectToMove, Vector3 end, float seconds)
    {
        float elapsedTime = 0;
        Vector3 startingPos = objectToMove.transform.position;
        while (elapsedTime < seconds)
        {
            objectToMove.transform.position = Vector3.Lerp(startingPos, end, (elapsedTime / seconds));
            SetCameraPosition(objectToMove.transform.position);
            elapsedTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        objectToMove.transform.position = end;
        SetCameraPosition(objectToMove.transform.position);
    }

    /// <summary>
    /// Loss animation on the enemy that caught the player. It hides the HUD and the player avatar,
    /// spawns the skin's death particles for 3 seconds, spins the enemy at 360 degrees per second
    /// for 0.85 s (about 306 degrees) and then resets its rotation.
    /// </summary>
    IEnumerator LoseEffect(GameObject go)
    {
        float elapsedTime = 0;
        float seconds = 0.85f;
        InGamePanel.SetActive(false);
        player.SetActive(false);
        
        int iSkin = GameState.gstate.GetPlayerSkin();
        if (iSkin > 2 || iSkin < 0)
            iSkin = 0;

        GameObject ps = Instantiate(PSDeathEffect[iSkin], go.transform.position, Quaternion.Euler(new Vector3(-90.0f, 0.0f, 0.0f)), EffectHolder.transform);
        Destroy(ps, 3.0f);

        go.transform.localRotation = Quaternion.Euler(Vector3.zero);
        while (elapsedTime < seconds)
        {
            go.transform.Rotate(Vector3.up, 360 * Time.deltaTime);
            elapsedTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        go.transform.rotation = Quaternion.Euler(Vector3.zero);
    }

    /// <summary>
    /// Win animation over 0.7 s: it moves LevelHolder toward end while shrinking it to 1% scale and
    /// grows the player avatar toward 0.7. ClearLevel later restores LevelHolder's position, scale
    /// and active state and sets the avatar back to 0.6.
    /// </summary>
    IEnumerator WinEffect(Vector3 end)
    {
        float elapsedTime = 0;
        float seconds = 0.7f;
        InGamePanel.SetActive(false);
        
        Vector3 startingPos = LevelHolder.transform.position;        
        Vector3 startingScale = LevelHolder.transform.localScale;
        Vector3 endScale = new Vector3(0.01f, 0.01f, 0.01f);
        Vector3 startPlayerScale = player.GetAvatar().transform.localScale;
        Vector3 endPlayerScale = new Vector3(0.7f, 0.7f, 0.7f);

        // Exit marker at ground height under the player, parented to ExitDummy, whose children
        // ActivateLevel destroys.
        Instantiate(ExitPfb, new Vector3(player.GetPosition().x, Tile.GROUND_POSITION, player.GetPosition().z), Quaternion.identity, ExitDummy.transform);

        while (elapsedTime < seconds)
        {
            LevelHolder.transform.position = Vector3.Lerp(startingPos, end, (elapsedTime / seconds));
            LevelHolder.transform.localScale = Vector3.Lerp(startingScale, endScale, (elapsedTime / seconds));
            player.GetAvatar().transform.localScale = Vector3.Lerp(startPlayerScale, endPlayerScale, (elapsedTime / seconds));
            elapsedTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        // This runs before ProcessTurn sets PLAYER_WON, so the text is in place when Update shows
        // the victory panel.
        if (VictoryPanelText != null)
            VictoryPanelText.text = MessageManager.GetVictoryMessage();

        // The level stays hidden until ClearLevel reactivates LevelHolder on the next load.
        LevelHolder.SetActive(false);
    }

    /// <summary>
    /// One turn as a coroutine. With a valid direction the player tries one step. If the player
    /// then has no steps left, every enemy moves in turn; after that, queued enemy upgrades apply,
    /// the exit is checked, switchers tick and activable tiles fire. Update passes INVALID when the
    /// player cannot move, which skips the player part and runs only the enemies and the
    /// end-of-turn work. Each animation is awaited, so moves happen one after another.
    /// </summary>
    IEnumerator ProcessTurn(MoveDirection dir)
    {
        isTurnProcessorRunning = true;
        // Seconds per single-cell animation, lowered to 0.15 when fast animations are enabled.
        float fAnimDelay = 0.25f;
        
        if (GameState.gstate.IsFastAnimationsEnabled())
            fAnimDelay = 0.15f;

        if (dir != MoveDirection.INVALID)
        {
            // DoStep decides whether the player may take a step now; when it returns false the
            // direction is ignored but the rest of the turn still runs.
            if (player.DoStep())
            {
                Tile cur_player_tile = FindTarget(player.GetPosition().x, player.GetPosition().z);
                Tile next_player_tile = FindTarget(player.GetPosition(), dir);

                // A move is refused when either cell has no tile, or when a tile forbids leaving
                // or entering in this direction. AddSteps is then called and the turn ends early,
                // so enemies, switchers and activables do not advance.
                if (next_player_tile == null || cur_player_tile == null || !next_player_tile.CanEnter(player, dir) || !cur_player_tile.CanLeave(player, dir))
                {
                    player.AddSteps();
                    isTurnProcessorRunning = false;
                    yield break;
                }

                // OnLeave runs while the player is still on the old cell; the new tile's effect
                // and OnStep run only after the slide animation lands.
                cur_player_tile.OnLeave(FindTarget, player);
                player.Move(dir);

                // The avatar target is the grid cell plus the actor's visual offset, keeping the
                // avatar's current height.
                Vector3 target = new Vector3(player.GetPosition().x + Actor.POSITION_OFFSET_X, player.GetAvatarPosition().y, player.GetPosition().z + Actor.POSITION_OFFSET_Z);
                yield return StartCoroutine(MoveOverSecondsWithCam(player.GetAvatar(), target, fAnimDelay));

                // The effect string is created before OnStep, so effects such as UPGRADE or
                // ACTIVABLE are queued before the tile's own step handling.
                CreateEffect(next_player_tile.OnStepEffect(player));
                next_player_tile.OnStep(FindTarget, player);
                SetCameraPosition(player.GetAvatarPosition());

                // Counts one step toward step achievements; ACHI_LAST means this step earned none.
                AchievementName achiName = GameState.gstate.AchiAddSteps(1);
                
                if (achiName != AchievementName.ACHI_LAST)
                {
                    GameState.gstate.AchiComplete(achiName);
                    GameState.gstate.SaveGameData();

                    AchiEarnedText.text = Achievements.GetAchievementTitle(achiName);
                    AchiEarnedAnim.Play("AchievementEarned");
                }
            }
        }

        // Stepping onto an enemy's cell loses at once, before any enemy acts.
        foreach (Actor enemy in enemies)
        {
            if (enemy.GetPosition().Equals(player.GetPosition()))
            {
                enemy.AddSteps();
                SoundEffectsScript.instance.PlayPlayerLostSound();
                Instantiate(LoseRayPfb, new Vector3(player.GetPosition().x, 20.5f, player.GetPosition().z), Quaternion.identity);
                // The loss animation is awaited before PLAYER_LOST is set, so the defeat panel
                // appears only after the spin.
                yield return StartCoroutine(LoseEffect(enemy.GetAvatar()));
                lstate = LevelState.PLAYER_LOST;
                isTurnProcessorRunning = false;
                yield break;
            }
        }

        // Enemies act only once CanMove reports that the player has used up its steps.
        if (!player.CanMove())
        {
            foreach (Actor enemy in enemies)
            {
                // Each enemy keeps moving while its DoStep allows, so one enemy can cover several
                // cells in a phase; AddSteps is called for it once its loop ends, before the next
                // enemy.
                while (enemy.DoStep())
                {
                    MoveDirection enemy_dir = MoveDirection.INVALID;
                    // A mirror enemy copies the dir of this call: the player's last move when that
                    // move used the final step, or INVALID in a turn that Update started without
                    // input, in which case the mirror stays put.
                    if (enemy.type == ActorType.MIRROR_ENEMY)
                        enemy_dir = dir;
                    else
                        enemy_dir = enemy.GetDesiredMoveDirection(FindTarget, player.GetPosition());

                    if (enemy_dir != MoveDirection.INVALID)
                    {
                        Tile cur_enemy_tile = FindTarget(enemy.GetPosition().x, enemy.GetPosition().z);
                        Tile next_enemy_tile = FindTarget(enemy.GetPosition(), enemy_dir);

                        // Ghosts skip CanEnter and CanLeave and may move onto cells without a
                        // tile; they trigger only the OnLeaveOnly and OnStepOnly hooks and no step
                        // effect.
                        if (enemy.type == ActorType.GHOST_ENEMY)
                        {
                            if(cur_enemy_tile != null)
                                cur_enemy_tile.OnLeaveOnly(FindTarget, enemy);
                            enemy.Move(enemy_dir);
                            Vector3 target = new Vector3(enemy.GetPosition().x + Actor.POSITION_OFFSET_X, enemy.GetAvatarPosition().y, enemy.GetPosition().z + Actor.POSITION_OFFSET_Z);
                            yield return StartCoroutine(MoveOverSeconds(enemy.GetAvatar(), target, fAnimDelay));
                            if(next_enemy_tile != null)
                                next_enemy_tile.OnStepOnly(FindTarget, enemy);
                        }
                        else
                        {
                            // Other enemies need a tile on both cells that allows the move; a
                            // blocked enemy still spends the step from DoStep and stays where it
                            // is.
                            if (next_enemy_tile != null && cur_enemy_tile != null && next_enemy_tile.CanEnter(enemy, enemy_dir) && cur_enemy_tile.CanLeave(enemy, enemy_dir))
                            {
                                cur_enemy_tile.OnLeave(FindTarget, enemy);
                                enemy.Move(enemy_dir);
                                Vector3 target = new Vector3(enemy.GetPosition().x + Actor.POSITION_OFFSET_X, enemy.GetAvatarPosition().y, enemy.GetPosition().z + Actor.POSITION_OFFSET_Z);
                                yield return StartCoroutine(MoveOverSeconds(enemy.GetAvatar(), target, fAnimDelay));
                                CreateEffect(next_enemy_tile.OnStepEffect(enemy));
                                next_enemy_tile.OnStep(FindTarget, enemy);
                            }
                        }
                    }

                    // Checked after each enemy step, blocked or not, so an enemy that reaches the
                    // player's cell ends the turn at once and later enemies do not move.
                    if (enemy.GetPosition().Equals(player.GetPosition()))
                    {
                        enemy.AddSteps();
                        SoundEffectsScript.instance.PlayPlayerLostSound();
                        Instantiate(LoseRayPfb, new Vector3(player.GetPosition().x, 20.5f, player.GetPosition().z), Quaternion.identity);
                        yield return StartCoroutine(LoseEffect(enemy.GetAvatar()));
                        lstate = LevelState.PLAYER_LOST;
                        isTurnProcessorRunning = false;
                        yield break;
                    }
                }
                enemy.AddSteps();
            }
        }

        // Upgrades queued by CreateEffect are applied here, after the enemy loop, because changing
        // enemies inside that foreach would throw. Replacements get AddSteps as they join. In the
        // shown code every queued addition comes with a queued removal, so checking only the
        // removal count is enough.
        if(enemiesToRemove.Count > 0)
        {
            foreach(Actor enemy in enemiesToRemove)
            {
                enemies.Remove(enemy);
                GameObject go = enemy.GetAvatar();
                if (go != null)
                    Destroy(go);
            }
            enemiesToRemove.Clear();

            foreach (Actor enemy in enemiesToAdd)
            {
                enemy.AddSteps();
                enemies.Add(enemy);
            }
            enemiesToAdd.Clear();
        }

        // The win check uses the player's cell after the enemies moved; a loss found earlier has
        // already ended the turn.
        Tile final_tile = FindTarget(player.GetPosition().x, player.GetPosition().z);
        if(final_tile != null && final_tile.type == TileType.EXIT)
        {
            // COMPLETE effects from the level text run before the result is recorded.
            foreach (string str in levelCompletionEffects)
            {
                CreateEffect(str);
            }

            // Daily levels send an analytics event named after their path and record completion
            // per daily type; story levels record completion and analytics only the first time a
            // level is completed.
            if(GameState.gstate.IsDailyLevelActive())
            {
                Analytics.CustomEvent("etc.daily." + GameState.gstate.GetCurrentDailyLevelPath());
                GameState.gstate.CompleteDailyLevel(GameState.gstate.GetCurrentDailyLevelType());
            }
            else
            {
                int curLevel = GameState.gstate.GetCurrentLevel();
                if (GameState.gstate.IsLevelCompleted(curLevel) == false)
                {
                    GameState.gstate.CompleteCurrentLevel();

                    Analytics.CustomEvent("etc.level.completed", new Dictionary<string, object> { { "number", curLevel } });

                    // Stats are sent on the first completion of level 1 or 60, or when total story
                    // progress lands on a multiple of 5; for example progress 35 sends and 36 does
                    // not.
                    int progress = GameState.gstate.GetAllStoryProgress();
                    if (curLevel == 1 || curLevel == 60 || progress % 5 == 0)
                        StartCoroutine(LevelDownloader.SendStats(StatsReason.STORY_PROGRESS));
                }
            }

            SoundEffectsScript.instance.PlayPlayerWonSound();
            Instantiate(WinRayPfb, new Vector3(player.GetPosition().x, 20.5f, player.GetPosition().z), Quaternion.identity);
            // The win ray and the shrink animation both finish before PLAYER_WON is set for
            // Update.
            yield return StartCoroutine(WinEffect(new Vector3(player.GetPosition().x, Actor.GROUND_POSITION, player.GetPosition().z)));
            lstate = LevelState.PLAYER_WON;
            isTurnProcessorRunning = false;
            yield break;
        }

        // Once the player has no steps left, AddSteps is called on it after the enemy phase and
        // before the next input is read.
        if (!player.CanMove())
            player.AddSteps();

        // Switchers advance once for each turn that reaches this point; blocked moves, losses and
        // wins return earlier and do not tick them.
        foreach (Switcher sw in switchers)
            sw.DoTurn(FindTarget);

        // Every registered activable cell fires again on each such turn; cells with no tile are
        // skipped.
        foreach (VectorInt2 at in activables)
        {
            Tile tile = FindTarget(at.x, at.z);
            if (tile != null)
                tile.Activate();
        }

        UpdateSwitcherDisplay();
        isTurnProcessorRunning = false;
    }

    /// <summary>
    /// Follows target on x and z but uses the offset's y as a fixed height, so the camera does not
    /// follow the avatar's own height.
    /// </summary>
    void SetCameraPosition(Vector3 target)
    {
        Camera.main.transform.position = new Vector3(target.x + cameraCurrentOffset.x, cameraCurrentOffset.y, target.z + cameraCurrentOffset.z);
    }

    /// <summary>
    /// Applies the stored camera mode and zoom to Camera.main. Top-down uses a perspective camera
    /// and zooms by raising it; the angled view is orthographic with a fixed offset and zooms
    /// through orthographicSize. Zoom values outside 0..3 fall back to the level 0 setting.
    /// </summary>
    void UpdateCameraSettings()
    {
        if (GameState.gstate.IsCameraTopDown())
        {
            Camera.main.orthographic = false;
            Camera.main.transform.rotation = Quaternion.Euler(cameraPerspRotation);
            switch (GameState.gstate.GetZoomLevel())
            {
                case 0:
                    cameraCurrentOffset = vPerspSmallOffset;
                    break;
                case 1:
                    cameraCurrentOffset = vPerspMediumOffset;
                    break;
                case 2:
                    cameraCurrentOffset = vPerspBiggerOffset;
                    break;
                case 3:
                    cameraCurrentOffset = vPerspMaxOffset;
                    break;
                default:
                    cameraCurrentOffset = vPerspSmallOffset;
                    break;
            }
        }
        else
        {
            Camera.main.orthographic = true;
            Camera.main.transform.rotation = Quaternion.Euler(cameraOrthoRotation);
            cameraCurrentOffset = cameraOrthoOffset;
            switch (GameState.gstate.GetZoomLevel())
            {
                case 0:
                    Camera.main.orthographicSize = fOrthoSmallZoom;
                    break;
                case 1:
                    Camera.main.orthographicSize = fOrthoMediumZoom;
                    break;
                case 2:
                    Camera.main.orthographicSize = fOrthoBiggerZoom;
                    break;
                case 3:
                    Camera.main.orthographicSize = fOrthoMaxZoom;
                    break;
                default:
                    Camera.main.orthographicSize = fOrthoSmallZoom;
                    break;
            }
        }
    }

    /// <summary>
    /// Flips and stores the camera mode, recentres on the player, then clears input axes and the
    /// stored press point after the button tap.
    /// </summary>
    public void ToggleCameraType()
    {
        GameState.gstate.SetCameraTopDown(!GameState.gstate.IsCameraTopDown());
        UpdateCameraSettings();
        SetCameraPosition(player.GetAvatarPosition());
        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;
    }

    public void ToggleZoomLevel()
    {
        // Zoom cycles 0, 1, 2, 3 and then back to 0.
        GameState.gstate.SetZoomLevel((GameState.gstate.GetZoomLevel() + 1) % 4);
        UpdateCameraSettings();
        SetCameraPosition(player.GetAvatarPosition());
        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;
    }

    public void CloseMessagePanel()
    {
        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;
        if (MessagePanel != null)
            MessagePanel.SetActive(false);

        // Closing a message in story level 1 opens the move hint in slot 2, the lower-right
        // position.
        if(GameState.gstate.IsDailyLevelActive() == false && GameState.gstate.GetCurrentLevel() == 1)
            ShowHighlightPanel(2, "MSG_MOVE_INSTRUCTIONS_RIGHT");
    }

    public void CloseNagPanel()
    {
        // Returns to the plain in-game view by hiding every overlay panel and showing the HUD.
        NagPanel.SetActive(false);
        OfferPanel.SetActive(false);
        InGamePanel.SetActive(true);
        VictoryPanel.SetActive(false);
        DefeatPanel.SetActive(false);
        MessagePanel.SetActive(false);
        HighlightPanel.SetActive(false);
        LoadingPanel.SetActive(false);

        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;
    }

    public void ShowOfferPanel()
    {
        InGamePanel.SetActive(false);
        OfferPanel.SetActive(true);

        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;

        // Static flag: the stats call for opening the offer goes out only on the first open in
        // this process.
        if(bSpecialOfferHomeCalled == false)
        {
            bSpecialOfferHomeCalled = true;
            StartCoroutine(LevelDownloader.SendStats(StatsReason.SPECIAL_OFFER_CLICKED));
        }
    }

    public void CloseOfferPanel()
    {
        NagPanel.SetActive(false);
        OfferPanel.SetActive(false);
        InGamePanel.SetActive(true);
        VictoryPanel.SetActive(false);
        DefeatPanel.SetActive(false);
        MessagePanel.SetActive(false);
        HighlightPanel.SetActive(false);
        LoadingPanel.SetActive(false);

        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;
    }

    public void CloseRatePanelDeclined()
    {
        NagPanel.SetActive(false);
        OfferPanel.SetActive(false);
        InGamePanel.SetActive(true);
        VictoryPanel.SetActive(false);
        DefeatPanel.SetActive(false);
        MessagePanel.SetActive(false);
        HighlightPanel.SetActive(false);
        LoadingPanel.SetActive(false);
        RatePanel.SetActive(false);

        // Declined: records the rate request as shown with false, then returns to play.
        GameState.gstate.RateRequestShown(false);

        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;
    }

    public void CloseRatePanelAccepted()
    {
        NagPanel.SetActive(false);
        OfferPanel.SetActive(false);
        InGamePanel.SetActive(true);
        VictoryPanel.SetActive(false);
        DefeatPanel.SetActive(false);
        MessagePanel.SetActive(false);
        HighlightPanel.SetActive(false);
        LoadingPanel.SetActive(false);
        RatePanel.SetActive(false);

        // Accepted: records true, then opens the app's store page; any exception from OpenURL is
        // only logged.
        GameState.gstate.RateRequestShown(true);

        SoundEffectsScript.instance.PlayButtonClickSound();
        Input.ResetInputAxes();
        pressPosition = Vector2.zero;

        try
        {
            Application.OpenURL("market://details?id=cz.fentalor.escapethecube");
        }
        catch(System.Exception ex)
        {
            Debug.Log("GoToPlayStore error: " + ex.Message);
        }
    }

    void Update()
    {
        // Input is read only while RUNNING and while no nag, offer or rate panel is open; the win
        // and loss handling below runs in any state.
        if (lstate == LevelState.RUNNING && !NagPanel.activeSelf && !OfferPanel.activeSelf && !RatePanel.activeSelf)
        {
            MoveDirection dir = GetMoveDirection();

            if (dir != MoveDirection.INVALID)
            {
                // An open message panel consumes the first valid move: the panel closes and no
                // turn starts.
                if (MessagePanel.activeSelf)
                {
                    dir = MoveDirection.INVALID;
                    MessagePanel.SetActive(false);
                }
                else
                {
                    // Input that arrives while a turn is still animating is dropped, not queued.
                    if (player.CanMove() && !isTurnProcessorRunning)
                    {
                        HighlightPanel.SetActive(false);
                        StartCoroutine(ProcessTurn(dir));
                    }
                }
            }
            else if(!player.CanMove() && !isTurnProcessorRunning)
            {
                // Without input, a player with no steps left starts an enemy-only turn as soon as
                // the previous turn has finished.
                StartCoroutine(ProcessTurn(dir));
            }
        }

        if (lstate == LevelState.PLAYER_WON)
        {
            // PLAYER_WON becomes VICTORY_SCREEN at once, so the panel setup below runs only once
            // per win.
            lstate = LevelState.VICTORY_SCREEN;

            // For daily levels the Next button appears only on premium ones, which download a new
            // level; for story levels it appears only when the next level is playable.
            if (GameState.gstate.IsDailyLevelActive())
            {
                VictoryPanelNextLevel.SetActive(GameState.gstate.IsCurrentDailyLevelPremium());
                victoryPanelProgressText.text = string.Empty;
                victoryPanelProgressText.gameObject.SetActive(GameState.gstate.IsCurrentDailyLevelPremium());
            }
            else
            {
                VictoryPanelNextLevel.SetActive(GameState.gstate.IsNextLevelPlayable());
                victoryPanelProgressText.gameObject.SetActive(false);
            }

            VictoryPanel.SetActive(true);
            DefeatPanel.SetActive(false);
            InGamePanel.SetActive(false);
        }

        if (lstate == LevelState.PLAYER_LOST)
        {
            // Same one-shot handling for a loss.
            lstate = LevelState.DEFEAT_SCREEN;
            
            if (GameState.gstate.IsDailyLevelActive())
            {
                defeatPanelProgressText.text = string.Empty;
                defeatPanelProgressText.gameObject.SetActive(GameState.gstate.IsCurrentDailyLevelPremium());
            }
            else
            {
                defeatPanelProgressText.gameObject.SetActive(false);
            }

            player.SetActive(false);
            VictoryPanel.SetActive(false);
            DefeatPanel.SetActive(true);
            InGamePanel.SetActive(false);
        }
    }

    void DisableButtonsOnDownload()
    {
        if (victoryPanelButtons != null)
        {
            foreach (Button button in victoryPanelButtons)
                button.interactable = false;
        }

        if (defeatPanelButtons != null)
        {
            foreach (Button button in defeatPanelButtons)
                button.interactable = false;
        }
    }

    void EnableButtonsAfterDownload()
    {
        if (victoryPanelButtons != null)
        {
            foreach (Button button in victoryPanelButtons)
                button.interactable = true;
        }

        if (defeatPanelButtons != null)
        {
            foreach (Button button in defeatPanelButtons)
                button.interactable = true;
        }
    }

    /// <summary>
    /// Fetches a new daily level and, on success, loads and activates it. When offline, it tries
    /// the cached level for the current daily type instead. Online, it builds an eight-digit file
    /// name, requests it with the stats query appended and polls progress every 0.25 s. It then
    /// decodes the Base64 body as UTF-8 and stores it with SetDailyLevelData before calling
    /// LoadLevel, which reads it back. Every exit path re-enables the buttons that NextLevel
    /// disabled.
    /// </summary>
    public IEnumerator DownloadNextLevel()
    {
        //Do not allow download if the internet is not available
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // When the cache lookup succeeds, the level is loaded with no network request.
            if (LevelDownloader.GetDailyLevelFromCache(GameState.gstate.GetCurrentDailyLevelType()))
            {
                VictoryPanel.SetActive(false);
                DefeatPanel.SetActive(false);
                HighlightPanel.SetActive(false);

                LoadLevel(GameState.gstate.GetCurrentLevel());
                EnableButtonsAfterDownload();
                yield return StartCoroutine(ActivateLevel());
                yield break;
            }
            else
            {
                victoryPanelProgressText.text = "Error: no internet connection";
                defeatPanelProgressText.text = "Error: no internet connection";
                EnableButtonsAfterDownload();
                yield break;
            }
        }

        DailyLevelType type = GameState.gstate.GetCurrentDailyLevelType();
        bool downloadFailure = false;
        string downloadData = string.Empty;

        victoryPanelProgressText.text = "Downloading...";
        defeatPanelProgressText.text = "Downloading...";

        string levelType = GameState.gstate.GetDailyLevelPath(type);
        Debug.Log("Daily level type: " + levelType);

        //Level name (file name)
        string levelName = "00000001";
        // Premium types draw a random index below their pool size; free types and any other value
        // use the day of the year. {0:D8} pads to eight digits, so day 45 gives 00000045.
        switch (type)
        {
            case DailyLevelType.DAILY_PREMIUM_NORMAL:
                levelName = string.Format("{0:D8}", Random.Range(0, LevelDownloader.premiumNormalPoolSize));
                break;
            case DailyLevelType.DAILY_PREMIUM_HARD:
                levelName = string.Format("{0:D8}", Random.Range(0, LevelDownloader.premiumHardPoolSize));
                break;
            case DailyLevelType.DAILY_PREMIUM_INSANE:
                levelName = string.Format("{0:D8}", Random.Range(0, LevelDownloader.premiumInsanePoolSize));
                break;
            case DailyLevelType.DAILY_FREE_NORMAL:
            case DailyLevelType.DAILY_FREE_HARD:
            case DailyLevelType.DAILY_FREE_INSANE:
            default:
                levelName = string.Format("{0:D8}", System.DateTime.Now.DayOfYear);
                break;
        }
        Debug.Log("Daily level name: " + levelName);

        //Server path
        string statsString = GameState.gstate.GetStatsString(StatsReason.DAILY_PROGRESS);
        {
            WWW levelDownload;
            try
            {
                // The request URL joins the server, the type path and the file name with '/',
                // followed by the stats string as the query.
                levelDownload = new WWW(LevelDownloader.sourceServer + "/" + levelType + "/" + levelName + "?" + statsString);
            }
            catch (System.Exception)
            {
                victoryPanelProgressText.text = "Error: level download failed, try again later";
                defeatPanelProgressText.text = "Error: level download failed, try again later";
                downloadFailure = true;
                EnableButtonsAfterDownload();
                yield break;
            }

            if (levelDownload == null)
            {
                victoryPanelProgressText.text = "Error: level download failed, try again later";
                defeatPanelProgressText.text = "Error: level download failed, try again later";
                downloadFailure = true;
                EnableButtonsAfterDownload();
                yield break;
            }

            while (!levelDownload.isDone)
            {
                // progress runs from 0 to 1, so 0.5 shows as 50% done.
                victoryPanelProgressText.text = "Downloading... " + (levelDownload.progress * 100.0f) + "% done";
                defeatPanelProgressText.text = victoryPanelProgressText.text;
                yield return new WaitForSeconds(0.25f);
            }

            // An empty body counts as a failure even when no error is reported.
            if (string.IsNullOrEmpty(levelDownload.text) || !string.IsNullOrEmpty(levelDownload.error))
            {
                victoryPanelProgressText.text = "Error: level download failed, try again later";
                defeatPanelProgressText.text = "Error: level download failed, try again later";
                downloadFailure = true;
                EnableButtonsAfterDownload();
                yield break;
            }

            try
            {
                // A malformed Base64 body throws FormatException before SetDailyLevelData is
                // reached, and the catch below reports it.
                downloadData = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(levelDownload.text));
                GameState.gstate.SetDailyLevelData(type, downloadData);
            }
            catch (System.Exception)
            {
                victoryPanelProgressText.text = "Error: level download failed, try again later";
                defeatPanelProgressText.text = "Error: level download failed, try again later";
                downloadFailure = true;
            }
        }

        EnableButtonsAfterDownload();

        // A decode failure leaves the victory or defeat panel up with the error text instead of
        // loading.
        if (!downloadFailure)
        {
            VictoryPanel.SetActive(false);
            DefeatPanel.SetActive(false);
            HighlightPanel.SetActive(false);

            LoadLevel(GameState.gstate.GetCurrentLevel());
            yield return StartCoroutine(ActivateLevel());
        }
        else
        {
            victoryPanelProgressText.text = "Error: level download failed, try again later";
            defeatPanelProgressText.text = "Error: level download failed, try again later";
        }
    }

    /// <summary>
    /// Shows the freshly loaded level and then enters RUNNING. On a first load it hides everything,
    /// re-enables the tiles and then the enemies one at a time over about 1.25 s, and then shows
    /// the switcher markers and the player. After a restart it only spawns the player and waits 0.7
    /// s.
    /// </summary>
    IEnumerator ActivateLevel()
    {
        SetCameraPosition(player.GetAvatarPosition());

        foreach (Transform child in ExitDummy.transform)
            Destroy(child.gameObject);

        player.SetActive(false);

        if (!bWasLevelRestarted)
        {
            //Disable all objects first
            foreach (Tile tile in board)
                tile.SetActive(false);

            foreach (Actor enemy in enemies)
                enemy.SetActive(false);

            foreach (GameObject go in sw_highlights)
                go.SetActive(false);

            //Activate objects one by one
            int iTotal = board.Count + enemies.Count + 1;
            // The +1 keeps the divisor positive for an empty level. Example: 49 tiles and 2
            // enemies give 52, about 0.024 s per object, so the reveal takes about 1.23 s.
            float fMiniDelay = 1.25f / iTotal;

            foreach (Tile tile in board)
            {
                tile.SetActive(true);
                yield return new WaitForSeconds(fMiniDelay);
            }

            foreach (Actor enemy in enemies)
            {
                enemy.SetActive(true);
                yield return new WaitForSeconds(fMiniDelay);
            }

            foreach (GameObject go in sw_highlights)
                go.SetActive(true);

            player.SetActive(true);
            Instantiate(FreezePfb, new Vector3(player.GetPosition().x, 20.5f, player.GetPosition().z), Quaternion.identity);

            yield return new WaitForSeconds(0.25f);
        }
        else
        {
            //Whole level is active already, just spawn the player faster
            player.SetActive(true);
            Instantiate(FreezePfb, new Vector3(player.GetPosition().x, 20.5f, player.GetPosition().z), Quaternion.identity);
            yield return new WaitForSeconds(0.7f);
        }

        // Input becomes possible only here, after the reveal.
        lstate = LevelState.RUNNING;
        VictoryPanel.SetActive(false);
        DefeatPanel.SetActive(false);
        LoadingPanel.SetActive(false);
        InGamePanel.SetActive(true);
        HighlightPanel.SetActive(false);

        // The start effect and the rate request are skipped on restarts, so each appears once per
        // level entry.
        if (!bWasLevelRestarted)
        {
            //Process start tile effect and show tutorial screen
            CreateEffect(startEffect);

            if(GameState.gstate.IsDailyLevelActive() == false && !MessagePanel.activeSelf)
            {
                // The rate request can appear in story mode once total progress reaches 23, only
                // when GameState allows it and no message panel was opened by the start effect.
                if(GameState.gstate.GetAllStoryProgress() >= 23 && GameState.gstate.CanShowRateRequest())
                {
                    InGamePanel.SetActive(false);
                    RatePanel.SetActive(true);
                }
            }
        }

        if (GameState.gstate.IsDailyLevelActive() == false && GameState.gstate.IsSpecialOfferAvailable() == true && GameState.gstate.GetCurrentLevel() > 54)
            SaleButton.SetActive(true);
        else
            SaleButton.SetActive(false);
    }

    /// <summary>
    /// Reloads the same level from its source; bWasLevelRestarted makes ActivateLevel skip the slow
    /// reveal.
    /// </summary>
    public void RestartLevel()
    {
        bWasLevelRestarted = true;
        lstate = LevelState.LOADING;
        SoundEffectsScript.instance.PlayButtonClickSound();

        VictoryPanel.SetActive(false);
        DefeatPanel.SetActive(false);
        HighlightPanel.SetActive(false);

        LoadLevel(GameState.gstate.GetCurrentLevel());
        StartCoroutine(ActivateLevel());
    }

    public void NextLevel()
    {
        // Premium daily levels download a new level. Story levels advance if the next level is
        // playable and the current one is below 220. Anything else restarts the current level.
        if (GameState.gstate.IsDailyLevelActive() && GameState.gstate.IsCurrentDailyLevelPremium())
        {
            bWasLevelRestarted = false;
            lstate = LevelState.LOADING;
            SoundEffectsScript.instance.PlayButtonClickSound();
            DisableButtonsOnDownload();

            StartCoroutine(DownloadNextLevel());
        }
        else if (GameState.gstate.IsNextLevelPlayable() && GameState.gstate.GetCurrentLevel() < 220)
        {
            bWasLevelRestarted = false;
            lstate = LevelState.LOADING;
            GameState.gstate.AdvanceToNextLevel();
            SoundEffectsScript.instance.PlayButtonClickSound();

            VictoryPanel.SetActive(false);
            DefeatPanel.SetActive(false);

            LoadLevel(GameState.gstate.GetCurrentLevel());
            StartCoroutine(ActivateLevel());
        }
        else //safety
        {
            RestartLevel();
        }
    }

    /// <summary>
    /// Rebuilds the level from text lines of the form KEYWORD TYPE args, read from the stored daily
    /// data or from Resources at Levels/levelN. TILE and ACTOR lines create objects through each
    /// class's Load, given the tokens and a new prefab instance; SWITCHER lines also place markers
    /// on their targets, and START and COMPLETE lines store effect strings. After parsing it runs
    /// the step logic of the starting cells, centres the camera, calls AddSteps on the player and
    /// records the level start in GameState.
    /// </summary>
    void LoadLevel(int levelIndex)
    {
        // Clearing first also shows the loading panel and restores LevelHolder after a win
        // animation.
        ClearLevel();

        //Set the level name in the heads up display
        Text levelName = LevelText.GetComponent<Text>();
        string[] rows = null;

        if (GameState.gstate.IsDailyLevelActive())
        {
            string dailyLevelData = GameState.gstate.GetCurrentDailyLevelData();

            // The daily title is the level name followed by a hash code of its data.
            if (levelName != null)
                levelName.text = GameState.gstate.GetCurrentDailyLevelName() + " " + LevelDownloader.GetLevelHashCode(dailyLevelData);

            if (string.IsNullOrEmpty(dailyLevelData))
            {
                ShowMessagePanel("Failed to load daily level data!");
                return;
            }
            // Splitting on CR and LF separately, with empty entries removed, accepts both CRLF and
            // LF line endings.
            rows = dailyLevelData.Split(new string[] { "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        }
        else
        {
            if (levelName != null)
                levelName.text = "Level " + levelIndex;

            TextAsset levelData = Resources.Load<TextAsset>("Levels/level" + levelIndex);
            if (levelData == null)
            {
                ShowMessagePanel("Failed to load level data: level" + levelIndex);
                Debug.Log("Failed to load level data: level" + levelIndex);
                return;
            }
            rows = levelData.text.Split(new string[] { "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        }
        
        if (rows == null)
        {
            ShowMessagePanel("Failed to load level data!");
            Debug.Log("Failed to load level data!");
            return;
        }

        //Instantiate all the level objects from the level data
        foreach (string row in rows)
        {
            // Rows under three characters or with fewer than two tokens are skipped, so every
            // handled row has cols[0] and cols[1].
            if (row.Length < 3)
                continue;

            string[] cols = row.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);

            if (cols.Length < 2)
                continue;
            
            if (cols[0].Equals("TILE"))
            {
                TileType tileType = TileType.EMPTY;
                try
                {
                    // A name not in TileType throws ArgumentException and becomes EMPTY; no case
                    // below handles EMPTY, so the row is logged as failed.
                    tileType = (TileType)System.Enum.Parse(typeof(TileType), cols[1]);
                }
                catch (System.ArgumentException)
                {
                    tileType = TileType.EMPTY;
                }
                
                bool bLoad = false;
                Tile t = null;

                switch (tileType)
                {
                    case TileType.GROUND:
                        t = new GroundTile();
                        bLoad = t.Load(cols, Instantiate(GroundPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.WALL:
                        t = new WallTile();
                        bLoad = t.Load(cols, Instantiate(WallPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.START:
                        t = new StartTile();
                        bLoad = t.Load(cols, Instantiate(StartPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        // The player is placed on the START tile's cell; if several START tiles
                        // exist, the last one wins.
                        player.MoveTo(t.GetPosition().x, t.GetPosition().z);
                        break;

                    case TileType.EXIT:
                        t = new ExitTile();
                        bLoad = t.Load(cols, Instantiate(ExitPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.RETRACTABLE_WALL:
                        t = new RetractableWall();
                        bLoad = t.Load(cols, Instantiate(RetractableWallPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.TELEPORT:
                        t = new TeleportTile();
                        bLoad = t.Load(cols, Instantiate(TeleportPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.TRAP:
                        t = new TrapTile();
                        bLoad = t.Load(cols, Instantiate(TrapPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.ACTIVATOR:
                        t = new ActivatorTile();
                        bLoad = t.Load(cols, Instantiate(ActivatorPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.CROSS_BRIDGE:
                        t = new CrossBridgeTile();
                        bLoad = t.Load(cols, Instantiate(CrossBridgePfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.CROSS_RAIL:
                        t = new CrossRailTile();
                        bLoad = t.Load(cols, Instantiate(CrossRailPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.NS_BRIDGE:
                        t = new NSBridgeTile();
                        bLoad = t.Load(cols, Instantiate(NSBridgePfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.NS_RAIL:
                        t = new NSRailTile();
                        bLoad = t.Load(cols, Instantiate(NSRailPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.WE_BRIDGE:
                        t = new WEBridgeTile();
                        bLoad = t.Load(cols, Instantiate(WEBridgePfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.WE_RAIL:
                        t = new WERailTile();
                        bLoad = t.Load(cols, Instantiate(WERailPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.BOOSTER:
                        t = new BoosterTile();
                        bLoad = t.Load(cols, Instantiate(BoosterPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.BUTTON:
                        t = new ButtonTile();
                        bLoad = t.Load(cols, Instantiate(ButtonPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.EFFECT:
                        // EFFECT tiles use the ground prefab and differ only in behaviour.
                        t = new EffectTile();
                        bLoad = t.Load(cols, Instantiate(GroundPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.DISPLACER:
                        t = new DisplacerTile();
                        bLoad = t.Load(cols, Instantiate(DisplacerPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.SINGLE_REWIND:
                        t = new SingleRewindTile();
                        bLoad = t.Load(cols, Instantiate(RewindPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.ACTIVABLE_TELEPORT:
                        t = new ActivableTeleportTile();
                        bLoad = t.Load(cols, Instantiate(ActivableTeleportPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.SINGLE_BOOSTER:
                        t = new SingleBoosterTile();
                        bLoad = t.Load(cols, Instantiate(SingleBoosterPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.SINGLE_UPGRADER:
                        t = new SingleUpgraderTile();
                        bLoad = t.Load(cols, Instantiate(SingleUpgraderPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.UPGRADER:
                        t = new UpgraderTile();
                        bLoad = t.Load(cols, Instantiate(UpgraderPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.FALLING_GROUND:
                        t = new FallingGroundTile();
                        bLoad = t.Load(cols, Instantiate(FallingGroundPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.ACTIVABLE_EXIT:
                        t = new ActivableExitTile();
                        bLoad = t.Load(cols, Instantiate(ActivableExitPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;

                    case TileType.PRESSURE_BUTTON:
                        t = new PressureButtonTile();
                        bLoad = t.Load(cols, Instantiate(PressureButtonPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        break;
                }

                // Only tiles whose Load succeeded join the board.
                if (bLoad)
                {
                    if (t != null)
                        board.Add(t);
                }
                else
                {
                    Debug.Log("Failed to load Tile: " + row);
                }
            }
            else if (cols[0].Equals("ACTOR"))
            {
                ActorType enemyType = ActorType.INVALID;
                try
                {
                    enemyType = (ActorType)System.Enum.Parse(typeof(ActorType), cols[1]);
                }
                catch (System.ArgumentException)
                {
                    enemyType = ActorType.INVALID;
                }

                bool bLoad = false;
                Actor a = null;

                switch (enemyType)
                {
                    case ActorType.SLOW_ENEMY:
                        a = new SlowEnemyActor();
                        bLoad = a.Load(cols, Instantiate(EnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        // AddSteps is called once on each loaded enemy, as ProcessTurn does after
                        // every enemy phase.
                        a.AddSteps();
                        break;

                    case ActorType.MIRROR_ENEMY:
                        a = new MirrorEnemyActor();
                        bLoad = a.Load(cols, Instantiate(MirrorEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        a.AddSteps();
                        break;

                    case ActorType.FAST_ENEMY:
                        a = new FastEnemyActor();
                        bLoad = a.Load(cols, Instantiate(FastEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        a.AddSteps();
                        break;

                    case ActorType.PATROL_ENEMY:
                        a = new PatrolEnemyActor();
                        bLoad = a.Load(cols, Instantiate(PatrolEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        a.AddSteps();
                        break;

                    case ActorType.FAST_PATROL_ENEMY:
                        a = new FastPatrolEnemyActor();
                        bLoad = a.Load(cols, Instantiate(FastPatrolEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        a.AddSteps();
                        break;

                    case ActorType.GHOST_ENEMY:
                        a = new GhostEnemyActor();
                        bLoad = a.Load(cols, Instantiate(GhostEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform));
                        a.AddSteps();
                        break;
                }

                if (bLoad)
                {
                    if (a != null)
                        enemies.Add(a);
                }
                else
                {
                    Debug.Log("Failed to load Actor: " + row);
                }
            }
            else if (cols[0].Equals("SWITCHER"))
            {
                // Each target cell of a successfully loaded switcher gets a highlight marker at
                // height 0.
                Switcher sw = new Switcher();
                if (sw.Load(cols))
                {
                    foreach (VectorInt2 target in sw.GetTargets())
                    {
                        GameObject go = Instantiate(SwitcherHighlightPfb, new Vector3(target.x, 0.0f, target.z), Quaternion.identity, LevelHolder.transform);
                        if (go != null)
                            sw_highlights.Add(go);
                    }
                    switchers.Add(sw);
                }
                else
                {
                    Debug.Log("Failed to load Switcher: " + row);
                }
            }
            else if (cols[0].Equals("START"))
            {
                //START PAPERCRAFT
                //START HIGHLIGHT 1 MSG_ACTORS_SWITCHER_RIGHT
                //START HIGHLIGHT 2 MSG_MOVE_INSTRUCTIONS_RIGHT
                if (cols.Length > 0)
                {
                    // Joins the tokens from index 1 with single spaces, so a line START MESSAGE
                    // key stores MESSAGE key for ActivateLevel. A later START line replaces an
                    // earlier one.
                    startEffect = cols[1];
                    for (int i = 2; i < cols.Length; ++i)
                    {
                        startEffect += " " + cols[i];
                    }
                }
            }
            else if (cols[0].Equals("COMPLETE"))
            {
                if(cols.Length > 0)
                {
                    // Built the same way as the START effect, but each COMPLETE line adds its own
                    // entry, and all of them run on a win.
                    string content = cols[1];
                    for (int i = 2; i < cols.Length; ++i)
                    {
                        content += " " + cols[i];
                    }
                    levelCompletionEffects.Add(content);
                }
            }
        }
        
        //Process steps on enemies, if some of them is on a puddle or anywhere else it happens during first turn
        foreach (Actor enemy in enemies)
        {
            // Starting cells count as stepped on, so tile logic under each enemy takes effect
            // before the first turn; ghosts get only OnStepOnly, matching how they move.
            VectorInt2 pos = enemy.GetPosition();
            Tile tile = FindTarget(pos.x, pos.z);
            if (tile != null)
            {
                if (enemy.type == ActorType.GHOST_ENEMY)
                {
                    tile.OnStepOnly(FindTarget, enemy);
                }
                else
                {
                    tile.OnStep(FindTarget, enemy);   //step on target because enemies has going alll the way in first frame
                }
            }
        }

        //Process steps on player
        if (player != null)
        {
            // The player's start cell gets OnStep but not OnStepEffect; a start effect comes from
            // the START line instead.
            VectorInt2 pos = player.GetPosition();
            Tile tile = FindTarget(pos.x, pos.z);
            if (tile != null)
            {
                tile.OnStep(FindTarget, player);
            }
        }

        SetCameraPosition(player.GetAvatarPosition());
        // The player receives its steps for the first turn only after all starting step handlers
        // have run.
        player.AddSteps();
        UpdateSwitcherDisplay();

        if(GameState.gstate.IsDailyLevelActive())
            GameState.gstate.StartDailyLevel(GameState.gstate.GetCurrentDailyLevelType());
        else
            GameState.gstate.StartCurrentLevel();

        // Daily levels may open the nag panel here, before ActivateLevel finishes the reveal.
        ShowNagPanel();
    }

    /// <summary>
    /// Removes everything created for the previous level and resets shared state so that LoadLevel
    /// can rebuild it. Tile objects are destroyed through GetMaterial, and live and queued enemies
    /// through their avatars, before the lists are emptied. The player is kept: its steps are reset
    /// and its avatar scale goes back to 0.6, undoing WinEffect.
    /// </summary>
    void ClearLevel()
    {
        // Named coroutines of this behaviour are stopped before the level objects are destroyed.
        StopCoroutine("MoveOverSeconds");
        StopCoroutine("MoveOverSecondsWithCam");
        StopCoroutine("ProcessTurn");
        StopCoroutine("DownloadNextLevel");
        StopCoroutine("ActivateLevel");
        StopCoroutine("LoseEffect");
        StopCoroutine("WinEffect");
        
        LoadingPanel.SetActive(true);

        foreach (GameObject go in sw_highlights)
            Destroy(go);
        sw_highlights.Clear();

        foreach (Actor enemy in enemies)
        {
            GameObject go = enemy.GetAvatar();
            if (go != null)
                Destroy(go);
        }
        enemies.Clear();

        foreach (Actor enemy in enemiesToRemove)
        {
            GameObject go = enemy.GetAvatar();
            if (go != null)
                Destroy(go);
        }
        enemiesToRemove.Clear();

        foreach (Actor enemy in enemiesToAdd)
        {
            GameObject go = enemy.GetAvatar();
            if (go != null)
                Destroy(go);
        }
        enemiesToAdd.Clear();

        foreach (Tile tile in board)
        {
            GameObject go = tile.GetMaterial();
            if (go != null)
                Destroy(go);
        }

        startEffect = string.Empty;
        levelCompletionEffects.Clear();
        switchers.Clear();
        activables.Clear();
        board.Clear();
        player.ResetSteps();
        player.GetAvatar().transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        LevelHolder.transform.position = Vector3.zero;
        LevelHolder.transform.localScale = Vector3.one;
        LevelHolder.SetActive(true);
        // The turn flag is cleared so the next level accepts input however the previous turn
        // ended.
        isTurnProcessorRunning = false;
    }

    /// <summary>
    /// Shows the counter of the first switcher only, and hides the text when the level has no
    /// switchers. A single-period switcher shows its remaining turns; others show the turns until
    /// their next switch.
    /// </summary>
    void UpdateSwitcherDisplay()
    {
        // Update switcher display
        if (switchers.Count > 0)
            SwitcherText.SetActive(true);
        else
        {
            SwitcherText.SetActive(false);
            return;
        }

        Text text = SwitcherText.GetComponent<Text>();
        if (text != null)
        {
            int nextSwitch = switchers[0].TurnsRemaining();
            bool singlePeriod = switchers[0].HasSinglePeriod();

            if (singlePeriod)
                text.text = "remaining turns: " + nextSwitch;
            else
                text.text = "switch in: " + nextSwitch;
        }
    }

    /// <summary>
    /// Sets the text and shows the panel; Update closes it on the next valid move input, and so
    /// does the close button.
    /// </summary>
    public void ShowMessagePanel(string message)
    {
        Text textMessagePanel = MessagePanelText.GetComponent<Text>();
        if (textMessagePanel != null)
        {
            textMessagePanel.text = message;
        }
        MessagePanel.SetActive(true);
    }

    public void ShowNagPanel()
    {
        // Random.Range(0, 100) gives 0..99, so values 94 to 99 open the panel: a 6% chance per
        // daily level load, and only when nothing was purchased and the load is not a restart.
        if (GameState.gstate.IsDailyLevelActive() == true && GameState.gstate.IsAnythingPurchased() == false && !bWasLevelRestarted && UnityEngine.Random.Range(0, 100) >= 94)
            NagPanel.SetActive(true);
    }

    /// <summary>
    /// Slots 1 to 4 place the hint at the upper right, lower right, lower left or upper left, and
    /// any other value uses the upper right. messageName is a key that MessageManager resolves to
    /// text.
    /// </summary>
    public void ShowHighlightPanel(int iPosition, string messageName)
    {
        if (HighlightPanel == null || HighlightPanelText == null)
            return;

        RectTransform hlPanelTransform = HighlightPanel.GetComponent<RectTransform>();
        if (hlPanelTransform == null)
            return;

        switch (iPosition)
        {
            case 1:
            default:
                hlPanelTransform.anchoredPosition = new Vector2(320f, 120f);  //NorthEast -> up right
                break;

            case 2:
                hlPanelTransform.anchoredPosition = new Vector2(320f, -180f); //SouthEast -> down right
                break;

            case 3:
                hlPanelTransform.anchoredPosition = new Vector2(-320f, -180f);  //SouthWest -> down left
                break;

            case 4:
                hlPanelTransform.anchoredPosition = new Vector2(-320f, 120f);  //NorthWest -> up left
                break;
        }

        Text textHlPanel = HighlightPanelText.GetComponent<Text>();
        if (textHlPanel != null)
        {
            textHlPanel.text = MessageManager.GetMessage(messageName);
        }
        HighlightPanel.SetActive(true);
    }

    public void CloseHighlightPanel()
    {
        if (HighlightPanel != null)
            HighlightPanel.SetActive(false);

        SoundEffectsScript.instance.PlayButtonClickSound();
    }

    /// <summary>
    /// Interprets an effect string whose first token selects the action: MESSAGE key, LIGHT x z,
    /// COMPLETE_ACHIEVEMENT name, REWIND, ACTIVABLE x z, UPGRADE x z or HIGHLIGHT slot key. The
    /// strings come from the tiles' OnStepEffect and from the START and COMPLETE lines. Unknown
    /// keywords do nothing.
    /// </summary>
    void CreateEffect(string effectString)
    {
        if (effectString == string.Empty)
            return;

        string[] cols = effectString.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
        if (cols.Length < 1)
            return;

        if (cols[0] == "MESSAGE")
        {
            ShowMessagePanel(MessageManager.GetMessage(cols[1]));
        }
        else if (cols[0] == "LIGHT")
        {
            int x = System.Convert.ToInt32(cols[1]);
            int z = System.Convert.ToInt32(cols[2]);
            // A light marker is spawned above cell (x, z) at the same height as the rays.
            Instantiate(LightPfb, new Vector3(x, 20.5f, z), Quaternion.identity);
        }
        else if (cols[0] == "COMPLETE_ACHIEVEMENT")
        {
            AchievementName achName = AchievementName.ACHI_LAST;
            try
            {
                // Unknown names become ACHI_LAST, which counts as no achievement; achievements
                // already completed are not announced again.
                achName = (AchievementName)System.Enum.Parse(typeof(AchievementName), cols[1]);
            }
            catch (System.ArgumentException)
            {
                achName = AchievementName.ACHI_LAST;
            }
            
            if(achName != AchievementName.ACHI_LAST && !GameState.gstate.AchiIsCompleted(achName))
            {
                GameState.gstate.AchiComplete(achName);
                AchiEarnedText.text = Achievements.GetAchievementTitle(achName);
                AchiEarnedAnim.Play("AchievementEarned");
            }
        }
        else if (cols[0] == "REWIND")
        {
            // Sends every enemy back with Respawn and resets its steps, running OnLeave on the old
            // cell and OnStep on the new one so the tiles update. It does not change the enemies
            // list, so it can run from inside the enemy loop.
            foreach (Actor enemy in enemies)
            {
                Tile cur_tile = FindTarget(enemy.GetPosition().x, enemy.GetPosition().z);
                if (cur_tile != null)
                    cur_tile.OnLeave(FindTarget, enemy);
                enemy.Respawn();
                enemy.ResetSteps();
                Instantiate(FreezePfb, new Vector3(enemy.GetPosition().x, 20.5f, enemy.GetPosition().z), Quaternion.identity);
                Tile next_tile = FindTarget(enemy.GetPosition().x, enemy.GetPosition().z);
                if (next_tile != null)
                    next_tile.OnStep(FindTarget, enemy);
            }
        }
        else if (cols[0] == "ACTIVABLE")
        {
            VectorInt2 activablePos;
            activablePos.x = System.Convert.ToInt32(cols[1]);
            activablePos.z = System.Convert.ToInt32(cols[2]);
            // Registered cells stay until ClearLevel, so the tile is activated at the end of every
            // later turn.
            activables.Add(activablePos);
        }
        else if (cols[0] == "UPGRADE")
        {
            int posX = System.Convert.ToInt32(cols[1]);
            int posZ = System.Convert.ToInt32(cols[2]);

            ActorType enemyType = ActorType.INVALID;
            Actor actorRemove = null;
            // Only the first enemy found on the cell is considered; if it is not a slow, fast or
            // patrol enemy, nothing is upgraded.
            foreach (Actor enemy in enemies)
            {
                VectorInt2 pos = enemy.GetPosition();
                if (posX == pos.x && posZ == pos.z)
                {
                    if (enemy.type == ActorType.SLOW_ENEMY || enemy.type == ActorType.FAST_ENEMY || enemy.type == ActorType.PATROL_ENEMY)
                    {
                        enemyType = enemy.type;
                        actorRemove = enemy;
                    }
                    break;
                }
            }
            if (actorRemove != null)
            {
                // The old enemy is hidden at once but stays in enemies until ProcessTurn drains
                // enemiesToRemove.
                actorRemove.ResetSteps();
                actorRemove.SetActive(false);
                enemiesToRemove.Add(actorRemove);
                switch (enemyType)
                {
                    case ActorType.SLOW_ENEMY:
                    {
                        // The replacement is built from a synthetic level line such as ACTOR
                        // FAST_ENEMY 3 4, so Load parses it exactly like a row from the level
                        // text.
                        string upgradedEnemy = "ACTOR FAST_ENEMY " + posX.ToString() + " " + posZ.ToString();
                        Actor a = new FastEnemyActor();
                        if (a.Load(upgradedEnemy.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries), Instantiate(FastEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform)))
                            enemiesToAdd.Add(a);
                        break;
                    }
                    case ActorType.FAST_ENEMY:
                    {
                        // In story levels below 161 a fast enemy is replaced by another fast
                        // enemy; in daily levels and from level 161 on it becomes a ghost.
                        if (!GameState.gstate.IsDailyLevelActive() && GameState.gstate.GetCurrentLevel() < 161)
                        {
                            string upgradedEnemy = "ACTOR FAST_ENEMY " + posX.ToString() + " " + posZ.ToString();
                            Actor a = new FastEnemyActor();
                            if (a.Load(upgradedEnemy.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries), Instantiate(FastEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform)))
                                enemiesToAdd.Add(a);
                        }
                        else
                        {
                            string upgradedEnemy = "ACTOR GHOST_ENEMY " + posX.ToString() + " " + posZ.ToString();
                            Actor a = new GhostEnemyActor();
                            if (a.Load(upgradedEnemy.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries), Instantiate(GhostEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform)))
                                enemiesToAdd.Add(a);
                        }
                        break;
                    }
                    case ActorType.PATROL_ENEMY:
                    {
                        // The patrol route is appended as x z pairs after the position, and the
                        // current waypoint index is copied so the fast patrol carries on from the
                        // same point of the route.
                        string upgradedEnemy = "ACTOR FAST_PATROL_ENEMY " + posX.ToString() + " " + posZ.ToString();
                        foreach(VectorInt2 vi in (actorRemove as PatrolEnemyActor).GetWaypoints())
                        {
                            upgradedEnemy += " " + vi.x.ToString() + " " + vi.z.ToString();
                        }
                        string[] upgradedEnemyConverted = upgradedEnemy.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);

                        Actor a = new FastPatrolEnemyActor();
                        if (a.Load(upgradedEnemyConverted, Instantiate(FastPatrolEnemyPfb, Vector3.zero, Quaternion.identity, LevelHolder.transform)))
                        {
                            (a as FastPatrolEnemyActor).SetCurrentWaypointIndex((actorRemove as PatrolEnemyActor).GetCurrentWaypointIndex());
                            enemiesToAdd.Add(a);
                        }
                        break;
                    }
                }
            }
        }
        else if (cols[0] == "HIGHLIGHT")
        {
            // Shows the hint panel in the given slot, using ShowHighlightPanel's slot numbers,
            // with the text for the given key.
            ShowHighlightPanel(System.Convert.ToInt32(cols[1]), cols[2]);
        }
    }

    public void SocialShareVictory()
    {
        SoundEffectsScript.instance.PlayButtonClickSound();
        // Builds a share message naming the daily difficulty or the story level number, then
        // passes it to SocialSharer. Free daily types fall through to the default daily wording.
        string message = "I just won ";
        if(GameState.gstate.IsDailyLevelActive())
        {
            switch(GameState.gstate.GetCurrentDailyLevelType())
            {
                case DailyLevelType.DAILY_PREMIUM_NORMAL:
                    message += "a daily challenge ";
                    break;
                case DailyLevelType.DAILY_PREMIUM_HARD:
                    message += "a hard challenge ";
                    break;
                case DailyLevelType.DAILY_PREMIUM_INSANE:
                    message += "an insane challenge ";
                    break;
                default:
                    message += "a daily challenge ";
                    break;
            }
        }
        else
        {
            message += string.Format("level {0} ", GameState.gstate.GetCurrentLevel().ToString());
        }
        message += "in Cubiscape! https://play.google.com/store/apps/details?id=cz.fentalor.escapethecube&utm=gameshare";

        SocialSharer.ShareText("Cubiscape", message);
    }

    /// <summary>
    /// Level phases stored in lstate.
    /// </summary>
    public enum LevelState
    {
        RUNNING,
        PLAYER_WON,
        PLAYER_LOST,
        VICTORY_SCREEN,
        DEFEAT_SCREEN,
        LOADING,
        MESSAGE_SCREEN,
    };
}
