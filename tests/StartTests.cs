/*
 * Covers the game's first start: the main menu scene, the two save files in SaveFolder, and a
 * freshly generated guid. It also covers the music and Facebook calls made at start and on resume.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : World
{
    [Fact]
    public void FirstRunCreatesTheSaveFilesAndTheNextStartReadsThem()
    {
        Start();

        Assert.Equal("MainMenu", Scene);
        Assert.True(File.Exists(Path.Combine(SaveFolder, "pgd.dat")));
        Assert.True(File.Exists(Path.Combine(SaveFolder, "sts.dat")));
        Assert.Contains(Output, l => l.StartsWith("[log] Generated guid"));

        Output.Clear();
        // A second start finds both files, so nothing fails to load and no new guid is generated.
        Restart();

        Assert.DoesNotContain(Output, l => l.StartsWith("[log] Failed to load"));
        Assert.DoesNotContain(Output, l => l.StartsWith("[log] Generated guid"));
    }

    [Fact]
    public void StartPlaysMusicAndActivatesFacebookAgainOnResume()
    {
        Start();

        Assert.Contains("[sound] music", Output);
        Assert.Equal(new[] { "[facebook] init", "[facebook] activate app" }, Output.Where(l => l.StartsWith("[facebook]")));

        Output.Clear();
        // Pausing makes no Facebook call; resuming activates the app again but does not init it a
        // second time.
        Run("pause");
        Assert.DoesNotContain(Output, l => l.StartsWith("[facebook]"));
        Run("resume");
        Assert.Equal(new[] { "[facebook] activate app" }, Output.Where(l => l.StartsWith("[facebook]")));
    }
}
