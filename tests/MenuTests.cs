/*
 * Drives the menus through simulated presses, taps and the back key. It checks the scene loaded,
 * the texts and panels shown, and the sound, URL, Java and stats lines logged. Progress is set up
 * directly with Complete, PlayLevel, PlayDaily and GameState calls rather than by playing.
 * OfferRoll fixes the special-offer roll through reflection so the offer rules can be tested
 * exactly.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : World
{
    /// <summary>
    /// Prefix of the store URL logged when rating opens the store.
    /// </summary>
    const string Store = "market://details?id=";
    /// <summary>
    /// A three-tile daily level: start, one ground tile, then the exit, all in a row along x.
    /// </summary>
    const string Short = "TILE START 0 0\nTILE GROUND 1 0\nTILE EXIT 2 0";

    /// <summary>
    /// Sets GameState's private static specialOfferRoll through reflection. The tests show a roll
    /// of 70 or more is needed for the offer, and 69 is not enough.
    /// </summary>
    static void OfferRoll(int roll)
    {
        typeof(GameState).GetField("specialOfferRoll", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, roll);
    }

    /// <summary>
    /// Level windows are found by the name "LevelWindow" followed by 1 to 20. Each shows its level
    /// number in its first Text.
    /// </summary>
    static string Number(int window) => Find("LevelWindow" + window).GetComponentInChildren<Text>().text;
    static bool Open(int window) => Find("LevelWindow" + window).GetComponent<Button>().interactable;
    /// <summary>
    /// includeInactive is true so the trophy image is found even when its object is inactive. Its
    /// enabled flag then says whether the trophy shows.
    /// </summary>
    static bool Trophy(int window) => Find("LevelWindow" + window).GetComponentInChildren<Image>(true).enabled;
    static bool Interactable(string name) => Find(name).GetComponent<Button>().interactable;
    /// <summary>
    /// Counts the server log lines whose stats reason equals or starts with the given word.
    /// </summary>
    int Stats(string reason) => ServerLog.ToString().Split('\n').Count(l => l.Contains("rsn=" + reason));

    [Fact]
    public void MainMenuShowsVersionAndLockedChallengeAndSendsLoginStatsOnce()
    {
        StartServer();
        Start();
        Run("press MainMenuPlay", "press LevelMenuBack");

        Assert.Equal("version 1.57", TextOf("VersionText"));
        Assert.False(Interactable("ChallengeButton"));
        Assert.True(Shown("ChallengeWarning"));
        Assert.False(Shown("SaleIndicator"));
        Assert.Contains("[stats] home2 ver=1.57", ServerLog.ToString());
        Assert.Equal(1, Stats("login"));
    }

    [Fact]
    public void ChallengeUnlocksOnlyOnceLevel5IsDone()
    {
        Start();
        Complete(1, 4);
        Run("press MainMenuAbout", "press AboutMenuBack");
        Assert.False(Interactable("ChallengeButton"));
        Assert.True(Shown("ChallengeWarning"));

        // Finishing level 5 unlocks the challenge button, with levels 1 to 4 alone not enough. The
        // About round trip reloads the main menu to refresh it.
        Complete(5, 5);
        Run("press MainMenuAbout", "press AboutMenuBack");
        Assert.True(Interactable("ChallengeButton"));
        Assert.False(Shown("ChallengeWarning"));
    }

    [Fact]
    public void ServerReplyShowsMotdNewVersionAndSaleOnlyWhenItSaysSo()
    {
        string folder = Path.Combine(SaveFolder, "server");
        Directory.CreateDirectory(folder);
        string backend = Path.Combine(folder, "backend.json");
        File.WriteAllText(backend, "{\"version\": 1.57, \"show_motd\": 0, \"motd\": \"Hidden\", \"global_sale\": 0}");
        StartServer(folder);
        Start();

        Assert.Equal("", TextOf("MotdText"));
        Assert.False(Shown("NewVersionIndicator"));
        Assert.False(Shown("SaleIndicator"));

        File.WriteAllText(backend, "{\"version\": 1.58, \"show_motd\": 1, \"motd\": \"Hello\", \"global_sale\": 1}");
        // Resetting the flag makes the next main menu load send stats again and read the changed
        // backend reply.
        GameState.sessionStatsSent = false; // a new session
        Run("press MainMenuAbout", "press AboutMenuBack");

        Assert.Equal("Hello", TextOf("MotdText"));
        Assert.True(Shown("NewVersionIndicator"));
        Assert.True(Shown("SaleIndicator"));
    }

    [Fact]
    public void EachMainMenuButtonLoadsItsSceneWithAClickAndItsBackReturns()
    {
        Start();
        foreach (var (button, scene, back) in new[] { ("MainMenuPlay", "LevelMenu", "LevelMenuBack"),
            ("MainMenuShop", "ShopMenu", "ShopMenuBack"), ("MainMenuSettings", "SettingsMenu", "SettingsMenuBack"),
            ("MainMenuAchi", "AchiMenu", "AchiMenuBack"), ("MainMenuAbout", "AboutMenu", "AboutMenuBack") })
        {
            // Cleared each round so the click assertion matches this button's sound only.
            Output.Clear();
            Run("press " + button);
            Assert.Equal(scene, Scene);
            Assert.Contains("[sound] click", Output);
            Run("press " + back);
            Assert.Equal("MainMenu", Scene);
        }
    }

    [Fact]
    public void BackKeyReturnsToMainMenuIsIgnoredInTheGameAndQuitsFromMainMenu()
    {
        Start();
        foreach (string button in new[] { "MainMenuPlay", "MainMenuShop", "MainMenuSettings", "MainMenuAchi", "MainMenuAbout" })
        {
            // In every submenu the back key returns to the main menu without quitting.
            Run("press " + button, "back");
            Assert.Equal("MainMenu", Scene);
        }
        Assert.False(Engine.HasQuit);

        PlayLevel(1);
        Run("back");
        Assert.Equal("GameWorld", Scene);

        // The first back leaves the level menu for the main menu. Only the second, from the main
        // menu, quits.
        Run("press GameWorldToMenu", "back", "back");
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void DailyOpensOnlyAfterLevel5AndTheGameGoesBackToTheMenuItCameFrom()
    {
        Start();
        Output.Clear();
        // Before level 5 the daily button loads nothing and makes no click sound.
        Run("press MainMenuDaily");
        Assert.Equal("MainMenu", Scene);
        Assert.DoesNotContain("[sound] click", Output);

        PlayLevel(1);
        Run("press GameWorldToMenu");
        Assert.Equal("LevelMenu", Scene);

        Complete(5, 5);
        Run("press LevelMenuBack", "press MainMenuDaily");
        Assert.Equal("DailyMenu", Scene);
        // A daily level returns to the daily menu, where a story level returns to the level menu.
        PlayDaily(Short, DailyLevelType.DAILY_FREE_NORMAL, 0);
        Run("press GameWorldToMenu");
        Assert.Equal("DailyMenu", Scene);
        Run("back");
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void LevelMenuShowsNumberedWindowsWithTrophiesAndPlaysThePickedLevel()
    {
        Start();
        Complete(1, 1);
        Run("press MainMenuPlay");

        // Page 1 shows levels 1 to 20, all open. Only level 1, the one done, has its trophy.
        Assert.Equal(Enumerable.Range(1, 20).Select(n => n.ToString()), Enumerable.Range(1, 20).Select(Number));
        Assert.True(Open(20));
        Assert.True(Trophy(1));
        Assert.False(Trophy(2));
        Assert.False(Shown("VisitShopPanel"));

        Run("press LevelWindowClick 3", "press LevelMenuPlay");
        Assert.Equal("GameWorld", Scene);
        Assert.Equal("Level 3", TextOf("LevelText"));
    }

    [Fact]
    public void PagesStayWithin1To11AndPagesOfPacksNotBoughtAreLockedWithTheShopPrompt()
    {
        Start();
        // Left on the first page stays there.
        Run("press MainMenuPlay", "press LevelMenuLeft");
        Assert.Equal("1", Number(1));

        Run("press LevelMenuRight", "press LevelMenuRight");
        // Page n starts at level 20 × (n − 1) + 1, so two steps right reach page 3 and level 41.
        Assert.Equal("41", Number(1));
        Assert.True(Open(20));
        Assert.False(Shown("VisitShopPanel"));

        // Page 4, levels 61 to 80, is locked until pack 0 is bought, and the shop prompt shows.
        Run("press LevelMenuRight");
        Assert.Equal("61", Number(1));
        Assert.Equal("80", Number(20));
        Assert.False(Open(1));
        Assert.True(Shown("VisitShopPanel"));

        GameState.gstate.PurchaseLevelPack(0);
        Run("press LevelMenuBack", "press MainMenuPlay");
        Assert.Equal("61", Number(1));
        Assert.True(Open(1));
        Assert.False(Shown("VisitShopPanel"));

        // From page 4, eight steps right would reach page 12. They stop at page 11, whose windows
        // show 20 × 10 + 1 = 201 to 220.
        Run(Enumerable.Repeat("press LevelMenuRight", 8).ToArray());
        Assert.Equal("201", Number(1));
        Assert.Equal("220", Number(20));
        Assert.True(Shown("VisitShopPanel"));
    }

    [Fact]
    public void ProgressAndPodiumFollowTheLevelsDone()
    {
        Start();
        Run("press MainMenuPlay");
        Assert.Equal("0% completed", TextOf("ProgressText"));
        Assert.Equal("top 99%", TextOf("PodiumText"));

        Complete(1, 45);
        Run("press LevelMenuBack", "press MainMenuPlay");
        Assert.Equal("20% completed", TextOf("ProgressText"));
        Assert.Equal("top 40%", TextOf("PodiumText"));

        // EnableAllLevels comes before Complete for the later levels. With all levels done,
        // progress reads 100% and the podium top 1%.
        GameState.gstate.EnableAllLevels();
        Complete(46, 340);
        Run("press LevelMenuBack", "press MainMenuPlay");
        Assert.Equal("100% completed", TextOf("ProgressText"));
        Assert.Equal("top 1%", TextOf("PodiumText"));
    }

    [Fact]
    public void RatePanelAfter23LevelsOpensTheStoreOnceForGood()
    {
        Start();
        Complete(1, 23);
        PlayLevel(5);
        // With 23 levels done, starting a level shows the rate panel in place of the in-game
        // panel.
        Assert.True(Shown("RatePanel"));
        Assert.False(Shown("InGamePanel"));

        Run("press CloseRatePanelAccepted");
        Assert.True(Shown("InGamePanel"));
        // Accepting logs the store URL exactly once. After Restart the panel stays away, and the
        // main menu's rate button opens the same URL.
        string store = Assert.Single(Output, l => l.StartsWith("[url] " + Store));

        Restart();
        PlayLevel(5);
        Assert.False(Shown("RatePanel"));

        Run("press GameWorldToMenu", "press LevelMenuBack", "press MainMenuRate");
        Assert.Equal(store, Output.Last(l => l.StartsWith("[url]")));
    }

    [Fact]
    public void RatePanelNeeds23LevelsAndStaysAwayOnceDeclinedOrRatedFromTheMenu()
    {
        Start();
        Complete(1, 22);
        PlayLevel(5);
        Assert.False(Shown("RatePanel"));

        Complete(23, 23);
        // Completing level 23 during the game is enough: the next level start from the level menu
        // shows the panel.
        Run("press GameWorldToMenu", "press LevelWindowClick 5", "press LevelMenuPlay");
        Assert.True(Shown("RatePanel"));
        // Declining closes the panel without opening a URL, and it stays closed after a restart
        // too.
        Run("press CloseRatePanelDeclined");
        Assert.True(Shown("InGamePanel"));
        Assert.DoesNotContain(Output, l => l.StartsWith("[url]"));

        Restart();
        PlayLevel(5);
        Assert.False(Shown("RatePanel"));
    }

    [Fact]
    public void RatingFromTheMainMenuKeepsTheRatePanelAway()
    {
        Start();
        Complete(1, 23);
        Run("press MainMenuRate");
        PlayLevel(5);
        Assert.False(Shown("RatePanel"));
    }

    [Fact]
    public void SpecialOfferShowsInMenuAndGameAndSendsItsStatsOnce()
    {
        StartServer();
        Start();
        Complete(1, 55);
        // A roll of 70 with 55 levels done makes the offer available. The About round trip
        // refreshes the main menu to show the sale indicator.
        OfferRoll(70);
        Run("press MainMenuAbout", "press AboutMenuBack");
        Assert.True(Shown("SaleIndicator"));

        PlayLevel(55);
        Assert.True(Shown("SaleButton"));
        Run("press ShowOfferPanel");
        Assert.True(Shown("OfferPanel"));
        Assert.False(Shown("InGamePanel"));

        // Opening and closing the offer again leaves the offer stats count at one.
        Run("press CloseOfferPanel", "press ShowOfferPanel", "press CloseOfferPanel");
        Assert.True(Shown("InGamePanel"));
        Assert.False(Shown("OfferPanel"));
        Assert.Equal(1, Stats("offer"));
    }

    [Fact]
    public void OfferNeeds55LevelsNoPack0Or1AndARollOf70()
    {
        Start();
        OfferRoll(99);
        Complete(1, 54);
        Assert.False(GameState.gstate.IsSpecialOfferAvailable());
        Complete(55, 55);
        Assert.True(GameState.gstate.IsSpecialOfferAvailable());
        OfferRoll(69);
        Assert.False(GameState.gstate.IsSpecialOfferAvailable());

        OfferRoll(70);
        // Owning either pack 1 or pack 0 rules the offer out. Pack 1 is revoked before pack 0 is
        // checked.
        GameState.gstate.PurchaseLevelPack(1);
        Assert.False(GameState.gstate.IsSpecialOfferAvailable());
        GameState.gstate.RevokeLevelPack(1);
        GameState.gstate.PurchaseLevelPack(0);
        Assert.False(GameState.gstate.IsSpecialOfferAvailable());
    }

    [Fact]
    public void SaleButtonOnlyOnStoryLevelsAbove54()
    {
        Start();
        Complete(1, 55);
        OfferRoll(70);
        // Level 54 is below the sale button's threshold of 55, and a daily level never shows the
        // button at all.
        PlayLevel(54);
        Assert.True(Shown("InGamePanel"));
        Assert.False(Shown("SaleButton"));

        PlayDaily(Short, DailyLevelType.DAILY_FREE_NORMAL, 0);
        Assert.True(Shown("InGamePanel"));
        Assert.False(Shown("SaleButton"));
    }

    [Fact]
    public void NagPanelOnDailyLevelsClosesBackToTheGameAndStopsAfterAPurchase()
    {
        Start();
        // With 5 as the last argument, the nag panel opens over the daily level. After
        // PurchaseSupport it no longer does.
        PlayDaily(Short, DailyLevelType.DAILY_FREE_NORMAL, 5);
        Assert.True(Shown("NagPanel"));

        Run("press CloseNagPanel");
        Assert.False(Shown("NagPanel"));
        Assert.True(Shown("InGamePanel"));

        GameState.gstate.PurchaseSupport(1);
        Run("press GameWorldToMenu", "press DailyMenuBack");
        PlayDaily(Short, DailyLevelType.DAILY_FREE_NORMAL, 5);
        Assert.True(Shown("InGamePanel"));
        Assert.False(Shown("NagPanel"));
    }

    [Fact]
    public void ShareFromTheMainMenuSendsTheStoreLinkThroughAChooser()
    {
        Start();
        Output.Clear();
        Run("press MainMenuSocial");

        // The share button logs its Java calls in order. They build a send intent with the store
        // link as plain text and start it through a chooser.
        var java = Output.Where(l => l.StartsWith("[java]")).ToList();
        Assert.Equal("[java] new android.content.Intent()", java.First());
        Assert.Contains("[java] intent.setAction(\"ACTION_SEND\")", java);
        Assert.Contains("[java] intent.setType(\"text/plain\")", java);
        Assert.Contains(java, l => l.StartsWith("[java] intent.putExtra(\"EXTRA_TEXT\", \"https://play.google.com/store/apps/details?id=cz.fentalor.escapethecube"));
        Assert.Contains(java, l => l.StartsWith("[java] android.content.Intent.createChooser(intent, "));
        Assert.Equal("[java] currentActivity.startActivity(createChooser)", java.Last());
    }

    [Fact]
    public void VictoryShareNamesTheLevelOrTheDailyKind()
    {
        Start();
        PlayLevel(1);
        // After closing the level-1 message, three moves along x reach the exit.
        Run("press CloseMessagePanel", "tap 800 400", "tap 800 400", "tap 800 400");
        Assert.True(Shown("VictoryPanel"));
        Run("press SocialShareVictory");
        Assert.Contains(Output, l => l.StartsWith("[java] intent.putExtra(\"EXTRA_TEXT\", \"I just won level 1 "));

        // For a daily level the share text names the difficulty instead of a level number.
        PlayDaily(Short, DailyLevelType.DAILY_PREMIUM_HARD, 0);
        Run("press SocialShareVictory");
        Assert.Contains(Output, l => l.StartsWith("[java] intent.putExtra(\"EXTRA_TEXT\", \"I just won a hard challenge "));
    }
}
