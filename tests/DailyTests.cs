/*
 * Exercises the daily-level menu against a local stats and level server, or with none running. The
 * tests read the requests from the server log and check the scene and texts that follow.
 * OpenDailyMenu must run after Start, since it needs the game state and presses a button in the
 * main menu. ServerCopy prepares a server folder with a chosen backend reply, to be passed to
 * StartServer before Start.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using Xunit;

public class DailyTests : World
{
    /// <summary>
    /// Random is reseeded with this value right after the daily menu opens, so the rolls that
    /// follow repeat on every run.
    /// </summary>
    const int NoNagSeed = 1;

    /// <summary>
    /// Keeps the stats lines whose request starts with the given path. A trailing space in the path
    /// pins it to one exact path. Without one, every day's request of that kind matches.
    /// </summary>
    string[] Requests(string path) =>
        ServerLog.ToString().Split('\n').Where(l => l.StartsWith("[stats] " + path)).ToArray();

    void OpenDailyMenu()
    {
        // Level 5 is marked done first, because the daily button does nothing before that.
        GameState.gstate.SetCurrentLevel(5);
        GameState.gstate.CompleteCurrentLevel();
        Run("press MainMenuDaily");
        UnityEngine.Random.InitState(NoNagSeed);
    }

    /// <summary>
    /// Copies the default server files into the save folder and replaces backend.json with the
    /// given text. File.Copy throws when a target already exists, so this runs once per save
    /// folder.
    /// </summary>
    string ServerCopy(string backend)
    {
        string folder = Path.Combine(SaveFolder, "server");
        foreach (string file in Directory.GetFiles(LevelServer.DefaultFolder, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(folder, Path.GetRelativePath(LevelServer.DefaultFolder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        File.WriteAllText(Path.Combine(folder, "backend.json"), backend);
        return folder;
    }

    [Fact]
    public void FreeLevelIsDownloadedWithTheStatsWonAndKeptForTheDay()
    {
        StartServer();
        Start();
        OpenDailyMenu();

        Run("press PlayDailyFreeNormal");

        Assert.Equal("GameWorld", Scene);
        // The day of year is padded to eight digits, so day 45 asks for free_normal/00000045.
        string request = Assert.Single(Requests("free_normal/" + DateTime.Now.DayOfYear.ToString("D8") + " "));
        Assert.Contains("ver=1.57", request);
        Assert.Contains("&rsn=daily&", request);
        string levelName = TextOf("LevelText");
        Assert.StartsWith("Normal ", levelName);

        Run("tap 800 400", "tap 800 400", "tap 800 1400", "tap 800 1400", "tap 800 1400");

        Assert.True(Shown("VictoryPanel"));
        Assert.False(Shown("NextLevelButton"));
        Assert.Equal(1, GameState.gstate.GetDailyCompleted(DailyLevelType.DAILY_FREE_NORMAL));

        // The second press plays the level kept for the day. The name matches and no further
        // download is requested.
        Run("press GameWorldToMenu", "press PlayDailyFreeNormal");

        Assert.Equal("GameWorld", Scene);
        Assert.Equal(levelName, TextOf("LevelText"));
        Assert.Single(Requests("free_normal/"));
    }

    [Fact]
    public void PremiumLevelWonCountsAndNextDownloadsAnother()
    {
        StartServer();
        Start();
        OpenDailyMenu();

        Run("press PlayDailyPremiumNormal");

        Assert.Equal("GameWorld", Scene);
        Assert.Contains("&dls=0&dlc=0&", Assert.Single(Requests("premium_normal/")));

        Run("tap 800 1400", "tap 800 1400", "tap 800 400", "tap 800 400", "tap 800 400", "tap 200 400");
        Assert.True(Shown("NextLevelButton"));

        Run("press NextLevel");

        Assert.False(Shown("VictoryPanel"));
        Assert.Equal(2, Requests("premium_normal/").Length);
        Assert.Contains("&dls=1&dlc=1&", Requests("premium_normal/")[1]);

        Run("press GameWorldToMenu");

        Assert.Equal("DailyMenu", Scene);
        Assert.Equal("1", TextOf("PremiumNormalCompleted"));
    }

    [Fact]
    public void WithoutServerOrInternetErrorsShowPremiumComesFromTheCacheAndInsaneIsRefused()
    {
        // No server is started here, so every download fails.
        Start();
        OpenDailyMenu();

        Run("press PlayDailyFreeNormal");

        Assert.Equal("Error: level download failed, try again later", TextOf("ProgressText"));
        Assert.All(new[] { "PremiumNormalButton", "PremiumHardButton", "PremiumInsaneButton" },
            b => Assert.True(Find(b).GetComponent<Button>().interactable, b));

        Run("press PlayDailyPremiumInsane");

        Assert.True(Shown("MessagePanel"));
        Assert.StartsWith("unlock insane levels", TextOf("MessageText"));

        // After "offline" the same press gives the no-connection error instead. Premium normal is
        // still served from the cache.
        Run("press CloseMessage", "offline", "press PlayDailyFreeNormal");

        Assert.Equal("DailyMenu", Scene);
        Assert.Equal("Error: no internet connection", TextOf("ProgressText"));
        Assert.True(Find("PremiumHardButton").GetComponent<Button>().interactable);

        Run("press PlayDailyPremiumNormal");

        Assert.Equal("GameWorld", Scene);
        Assert.StartsWith("Normal ", TextOf("LevelText"));
        Assert.False(Shown("MessagePanel"));
    }

    [Fact]
    public void ReplySetsMessageVersionPoolSizesPodiumAndFreeInsane()
    {
        StartServer(ServerCopy("{\"version\": 9.5, \"motd\": \"Server news\", \"show_motd\": 1, \"insane_free\": 1, " +
            "\"normal_size\": 7, \"hard_size\": 8, \"insane_size\": 1, \"top1\": 100, \"top5\": 90, \"top10\": 80, " +
            "\"top20\": 70, \"top30\": 60, \"top40\": 50, \"top50\": 0}"));
        Start();

        // The login stats request goes out once, on start.
        Assert.Contains("ver=1.57", Assert.Single(Requests("home2 ")));
        Assert.Contains("&rsn=login&", Requests("home2 ")[0]);
        Assert.Equal("Server news", TextOf("MotdText"));
        Assert.True(Shown("NewVersionIndicator"));
        Assert.Equal(7, LevelDownloader.premiumNormalPoolSize);

        PlayLevel(1);
        Run("press CloseMessagePanel", "tap 800 400", "tap 800 400", "tap 800 400");

        Assert.Contains("&rsn=story&", Requests("home2 ").Last());

        Run("press GameWorldToMenu");

        // With one level done, only the top50 threshold of 0 is reached, so the podium reads top
        // 50%.
        Assert.Equal("top 50%", TextOf("PodiumText"));

        Run("press LevelMenuBack");
        OpenDailyMenu();
        // insane_free lets the insane level start without the unlock message. insane_size 1 leaves
        // a single level, requested as 00000000.
        Run("press PlayDailyPremiumInsane");

        Assert.Equal("GameWorld", Scene);
        Assert.Single(Requests("premium_insane/00000000 "));
    }
}
