/*
 * Drives the game through the inherited World harness: Start boots it, PlayLevel or PlayDaily
 * loads a level, and input comes from Run commands or from Engine touch and frame calls. Each test
 * then checks scene objects found by name, the shared GameState, or the captured Output log.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : World
{
    /// <summary>
    /// Each touch phase gets its own frame, so the game sees a press and then a release at the same
    /// point.
    /// </summary>
    static void Tap(float x, float y)
    {
        Engine.SetTouches(new Touch(TouchPhase.Began, new Vector2(x, y)));
        Engine.Frame();
        Engine.SetTouches(new Touch(TouchPhase.Ended, new Vector2(x, y)));
        Engine.Frame();
    }

    [Fact]
    public void CameraTogglesZoomsFollowsThePlayerAndPeeks()
    {
        Start();
        PlayLevel(1);
        Run("press CloseMessagePanel", "tap 800 400");
        Camera cam = Camera.main;
        Vector3 player = Find("PlayerPfb0(Clone)").transform.position;
        Assert.Equal(1f, player.x);
        // Level 1 puts the player at x = 1, and the camera sits 13.5 units along +x and −13.5
        // along z from the player.
        Assert.Equal(player.x + 13.5f, cam.transform.position.x, 3);
        Assert.Equal(player.z - 13.5f, cam.transform.position.z, 3);
        Assert.True(cam.orthographic);

        var sizes = new float[4];
        // Four presses give the sizes 5, 6.5, 8 and 3, and the fourth press wraps the zoom level
        // back to 0.
        for (int i = 0; i < 4; i++)
        {
            Run("press ToggleZoomLevel");
            sizes[i] = cam.orthographicSize;
        }
        Assert.Equal(new[] { 5f, 6.5f, 8f, 3f }, sizes);
        Assert.Equal(0, GameState.gstate.GetZoomLevel());

        Run("press ToggleCameraType");
        Assert.False(cam.orthographic);
        Assert.True(GameState.gstate.IsCameraTopDown());
        // A forward y of −1 means the top-down camera looks straight down, while the orthographic
        // view's −0.707 is a 45° tilt.
        Assert.Equal(-1f, (cam.transform.rotation * new Vector3(0, 0, 1)).y, 3);

        Vector3 rest = cam.transform.position;
        // A drag that starts at y 960 moves the view, and release snaps it back, but a drag that
        // starts at y 300 leaves it still.
        Run("touch 540 960", "move 700 960");
        Assert.NotEqual(rest, cam.transform.position);
        Run("release");
        Assert.Equal(rest, cam.transform.position);
        Run("touch 540 300", "move 700 300");
        Assert.Equal(rest, cam.transform.position);

        Run("release", "press ToggleCameraType");
        Assert.True(cam.orthographic);
        Assert.False(GameState.gstate.IsCameraTopDown());
        Assert.Equal(-0.707f, (cam.transform.rotation * new Vector3(0, 0, 1)).y, 3);
    }

    [Fact]
    public void VisualScriptsMoveTheirObjects()
    {
        Start();
        Transform background = Find("Background").transform;
        float x = background.position.x;
        Engine.Run(1);
        Assert.True(background.position.x > x);

        PlayDaily("TILE START 0 0\nTILE BUTTON 1 0 2 0\nTILE EXIT 2 0\nTILE BOOSTER 0 1 2\nTILE SINGLE_REWIND 0 -1\nTILE GROUND 5 5\nACTOR SLOW_ENEMY 5 5");
        GameObject[] turning = { Find("EnemyPfb(Clone)"), Engine.Objects().First(o => o.name.StartsWith("CandyPfb")),
            Find("BoosterPfb(Clone)"), Find("RewindPfb(Clone)") };
        Quaternion[] before = turning.Select(o => o.transform.rotation).ToArray();
        Transform player = Find("PlayerPfb0(Clone)").transform;
        bool[] turned = new bool[turning.Length];
        float low = 1f, high = 0f;
        // Over 180 frames, each of the four objects must rotate at least once, and the player must
        // bob between 0.04 and 0.051 either side of Actor.GROUND_POSITION.
        for (int f = 0; f < 180; f++)
        {
            Engine.Frame();
            low = Math.Min(low, player.position.y);
            high = Math.Max(high, player.position.y);
            for (int i = 0; i < turning.Length; i++)
                turned[i] |= !before[i].Equals(turning[i].transform.rotation);
        }
        Assert.All(turned, Assert.True);
        Assert.InRange(low, Actor.GROUND_POSITION - 0.051f, Actor.GROUND_POSITION - 0.04f);
        Assert.InRange(high, Actor.GROUND_POSITION + 0.04f, Actor.GROUND_POSITION + 0.051f);

        Tap(800, 400);
        // Half a second after the tap the light is partly faded, and two seconds later it is
        // hidden.
        Engine.Run(0.5f);
        Assert.InRange(Find("LightPfb(Clone)").GetComponent<Renderer>().material.color.a, 0.05f, 0.7f);
        Engine.Run(2f);
        Assert.False(Shown("LightPfb(Clone)"));
    }

    [Fact]
    public void CompletedLevelsSendAnalyticsOnce()
    {
        Start();
        PlayLevel(1);
        Run("press CloseMessagePanel", "tap 800 400", "tap 800 400", "tap 800 400");
        Assert.True(Shown("VictoryPanel"));
        // Completing the level again after RestartLevel must not log a second completion event.
        Run("press RestartLevel", "tap 800 400", "tap 800 400", "tap 800 400");
        Assert.Single(Output, "[analytics] etc.level.completed {number=1}");
        Assert.DoesNotContain(Output, l => l.StartsWith("[analytics] etc.daily"));

        // With the start tile next to the exit, a single tap finishes the daily level.
        PlayDaily("TILE START 0 0\nTILE EXIT 1 0");
        Run("tap 800 400");
        Assert.True(Shown("VictoryPanel"));
        Assert.Contains("[analytics] etc.daily.free_normal", Output);
    }
}
