/*
 * Tests GameState through GameState.gstate after Start. The areas covered are level pack purchases
 * and the levels they unlock, completion and story progress, and saving and loading. Podium
 * percentages, support purchases, daily level data, message lookups and the level hash are tested
 * as well. Judging by the counts checked, Complete(a, b) marks levels a through b as completed,
 * inclusive.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StateTests : World
{
    static GameState State => GameState.gstate;

    [Fact]
    public void LevelPackPurchaseUnlocksItsPagesAndRevokingTakesThemBack()
    {
        Start();
        Assert.False(State.IsAnythingPurchased());
        Assert.All(Enumerable.Range(0, 7), p => Assert.False(State.IsLevelPackPurchased(p)));

        // Pack 0 makes levels 61 to 100 playable and nothing past them.
        State.PurchaseLevelPack(0);
        Assert.True(State.IsLevelPlayable(61) && State.IsLevelPlayable(100));
        Assert.False(State.IsLevelPlayable(101));
        Assert.True(State.IsAnythingPurchased());

        // Level 61 counts only while its pack is owned: revoking pack 0 removes both its
        // playability and its completion, leaving progress at 1.
        Complete(60, 61);
        Assert.Equal(2, State.GetAllStoryProgress());
        State.RevokeLevelPack(0);
        Assert.False(State.IsLevelPlayable(61));
        Assert.False(State.IsLevelCompleted(61));
        Assert.Equal(1, State.GetAllStoryProgress());
        Assert.False(State.IsAnythingPurchased());
    }

    [Fact]
    public void ProgressAndSettingsSurviveARestartAndPausingSaves()
    {
        Start();
        Complete(1, 1);
        State.SetSoundEnabled(false);
        State.SetZoomLevel(2);
        Run("pause");
        Engine.Reset(); // killed while in the background: no quit, so only the pause saved
        // The save path is set again after Engine.Reset, so the new start reads the files the
        // pause wrote.
        Application.persistentDataPath = SaveFolder;
        Start();
        Restart();
        Output.Clear();

        Run("press MainMenuPlay");
        // Level 1's window shows its completed mark, read back from the save.
        Assert.True(Find("LevelWindow1").GetComponentsInChildren<Image>().Single(i => i.tag == "level_completed").enabled);
        Run("press LevelWindowClick 2", "press LevelMenuPlay");
        // The stored zoom level 2 comes back as an orthographic size of 6.5 in the played level,
        // and the stored sound-off setting keeps the log free of sound.
        Assert.Equal(6.5f, Camera.main.orthographicSize);
        Assert.DoesNotContain(Output, l => l.StartsWith("[sound]"));
    }

    [Fact]
    public void SaveFilesOfOtherTypesOrGarbageAreRefusedAndTheGameStartsFresh()
    {
#pragma warning disable SYSLIB0011
        // pgd.dat holds a properly serialized object of the wrong type, and sts.dat holds bytes
        // that are not a serialized object at all; both must be refused.
        using (FileStream file = File.Create(Path.Combine(SaveFolder, "pgd.dat")))
            new BinaryFormatter().Serialize(file, new List<int> { 1 });
#pragma warning restore SYSLIB0011
        File.WriteAllBytes(Path.Combine(SaveFolder, "sts.dat"), new byte[] { 1, 2, 3, 4, 5 });
        Start();

        // Each failure is logged, a new guid is made and the game starts with no progress. Because
        // the next start loads without failure, the files must have been written fresh.
        Assert.Contains(Output, l => l.StartsWith("[log] Failed to load persistent game data: Unexpected type in save data"));
        Assert.Contains(Output, l => l.StartsWith("[log] Failed to load persistent game stats:"));
        Assert.Contains(Output, l => l.StartsWith("[log] Generated guid"));
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(0, State.GetAllStoryProgress());
        Output.Clear();
        Restart();
        Assert.DoesNotContain(Output, l => l.StartsWith("[log] Failed to load"));
    }

    [Fact]
    public void CompletingUnlocksWithinTheLevelCountAndPacksGateLevel61()
    {
        Start();
        // Without pack 0, completing level 60 does not open 61: AdvanceToNextLevel stays on 60,
        // and SetCurrentLevel(61) falls back to level 1.
        Complete(60, 60);
        Assert.True(State.IsLevelCompleted(60));
        Assert.False(State.IsLevelPlayable(61));
        Assert.False(State.IsNextLevelPlayable());
        State.AdvanceToNextLevel();
        Assert.Equal(60, State.GetCurrentLevel());
        State.SetCurrentLevel(61);
        Assert.Equal(1, State.GetCurrentLevel());

        State.PurchaseLevelPack(0);
        State.SetCurrentLevel(60);
        Assert.True(State.IsNextLevelPlayable());
        State.AdvanceToNextLevel();
        Assert.Equal(61, State.GetCurrentLevel());

        // With pack 6 owned, levels 339 and 340 count, so progress is 60 plus those two, which is
        // 3; pack 7 is outside the 0 to 6 range and does not raise the count above 2.
        State.PurchaseLevelPack(6);
        Complete(339, 340);
        Assert.True(State.IsLevelCompleted(340));
        Assert.Equal(3, State.GetAllStoryProgress());
        State.PurchaseLevelPack(7);
        Assert.Equal(2, State.GetLevelPackPurchasedCount());
    }

    [Fact]
    public void PodiumThresholdsAreStrictlyGreaterAndTheBackendOverridesThem()
    {
        Start();
        // Ten completed levels give 99 and eleven give 90, so each threshold must be strictly
        // exceeded. Backend JSON setting top80 to 10 then makes eleven enough for 80.
        Complete(1, 10);
        Assert.Equal(99, State.GetPodiumPercent());
        Complete(11, 11);
        Assert.Equal(90, State.GetPodiumPercent());
        State.UpdateBackendInfo("{\"top80\":10}");
        Assert.Equal(80, State.GetPodiumPercent());
    }

    [Fact]
    public void SupportPurchasesCount()
    {
        Start();
        // Support purchases add up by amount: 3 then 2 gives 5.
        State.PurchaseSupport(3);
        Assert.True(State.IsAnythingPurchased());
        State.PurchaseSupport(2);
        Assert.Equal(5, State.GetSupportPurchasedCount());
    }

    [Fact]
    public void OnlyFreeDailyLevelsSetTodayCountAsKept()
    {
        Start();
        // Both entries are set today, but only the free one reports as kept; FREE_NORMAL was never
        // set.
        State.SetDailyLevelData(DailyLevelType.DAILY_FREE_HARD, "TILE START 0 0");
        State.SetDailyLevelData(DailyLevelType.DAILY_PREMIUM_HARD, "TILE START 0 0");
        Assert.True(State.HasDailyLevelData(DailyLevelType.DAILY_FREE_HARD));
        Assert.False(State.HasDailyLevelData(DailyLevelType.DAILY_FREE_NORMAL));
        Assert.False(State.HasDailyLevelData(DailyLevelType.DAILY_PREMIUM_HARD));
    }

    [Fact]
    public void MessageLookupsFallBackToEmpty()
    {
        Assert.Contains("trap", MessageManager.GetMessage("MSG_TRAP_TUTORIAL"));
        // Unknown keys and MSG_NONE, given by name or as the enum, all give an empty string.
        Assert.Equal("", MessageManager.GetMessage("MSG_NO_SUCH_THING"));
        Assert.Equal("", MessageManager.GetMessage("MSG_NONE"));
        Assert.Equal("", MessageManager.GetMessage(MessageType.MSG_NONE));
        Assert.NotEmpty(MessageManager.GetVictoryMessage());
    }

    [Fact]
    public void LevelHashIsTheFirstEightHexDigitsOfTheMd5()
    {
        // The second text holds a non-ASCII character, so the hash has to be taken over the UTF-8
        // bytes; the expected value is the lowercase hex MD5 cut to eight characters.
        foreach (string text in new[] { "TILE EXIT 28 0", "TILE GROUND \u00e9 0" })
        {
            string md5 = System.Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
            Assert.Equal(md5.Substring(0, 8), LevelDownloader.GetLevelHashCode(text));
        }
    }
}
