using System.IO;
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
        Restart();

        Assert.DoesNotContain(Output, l => l.StartsWith("[log] Failed to load"));
        Assert.DoesNotContain(Output, l => l.StartsWith("[log] Generated guid"));
    }
}
