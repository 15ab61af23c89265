/*
 * Checks that the music, sound and fast-animation switches are stored across a restart and silence
 * the game. It also checks that music starts once however scenes change, and that the pause, play
 * and stop presses drive it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests : World
{
    [Fact]
    public void MusicSoundAndFastAnimationsAreKeptAndSilenceTheGame()
    {
        Start();
        // The switches are turned off by menu presses, and Output is cleared before Restart so
        // that only lines from the new run are checked.
        Run("press SetMusicEnabled false", "press SetSoundEnabled false", "press SetFastAnimationsEnabled false");
        Output.Clear();
        Restart();

        Assert.False(GameState.gstate.IsMusicEnabled());
        Assert.False(GameState.gstate.IsSoundEnabled());
        Assert.False(GameState.gstate.IsFastAnimationsEnabled());
        // Moving through two menus after the restart must log no sound line at all, music
        // included.
        Run("press MainMenuPlay", "press LevelMenuBack");
        Assert.DoesNotContain(Output, l => l.StartsWith("[sound]"));
    }

    [Fact]
    public void MusicStartsOnceAcrossScenesAndPausesPlaysAndStopsOnRequest()
    {
        Start();
        Run("press MainMenuPlay", "press LevelMenuBack");
        // Going to the level menu and back still leaves a single music line.
        Assert.Single(Output, "[sound] music");

        // A scene holding a music object of its own: that object goes, source and all.
        GameObject second = new GameObject("BGMusic");
        second.AddComponent<AudioSource>().clip = AudioClip.Create("music", 1, 1, 44100, false);
        second.AddComponent<BGMusicScript>();
        // After one frame the second music object is gone; Unity's == treats a destroyed object as
        // null, which this check relies on.
        Engine.Frame();
        Assert.True(second == null, "the second music object is destroyed");

        Output.Clear();
        // Each press logs one music line, in the order pressed.
        Run("press PauseMusic", "press PlayMusic", "press StopMusic");
        Assert.Equal(new[] { "[sound] pause music", "[sound] music", "[sound] stop music" },
            Output.Where(l => l.Contains("music")));
    }
}
