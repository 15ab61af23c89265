/*
 * Drives whole levels through the Board harness. Each test loads a story level or a level text and
 * feeds taps, swipes and presses through Run. It then checks panels, positions, texts and the
 * Output log, where sound, animation and log lines collect. At returns positions as "x z" strings,
 * so "1 0" is one step along x. Story tests call Start before PlayLevel and close the level 1
 * welcome message first, because a move made while a message shows only closes it. The achievement
 * tests preset the step total directly on GameState.gstate.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests : Board
{
    /// <summary>
    /// Counts exact matches, so a sound or animation logged twice gives 2, where Assert.Contains
    /// would already pass on the first one.
    /// </summary>
    int Count(string line) => Output.Count(l => l == line);

    [Fact]
    public void StoryLevel1PlayedByTapsIsWonAndNextLevelPlaysLevel2()
    {
        Start();
        PlayLevel(1);
        // The press closes the welcome message, and two moves along x still leave the player short
        // of the exit, so there is no victory yet.
        Run("press CloseMessagePanel", PlusX, PlusX);
        Assert.False(Shown("VictoryPanel"));

        Run(PlusX);

        Assert.True(Shown("VictoryPanel"));
        Assert.Contains("[sound] won", Output);
        // The win is also recorded as a completed level in the shared GameState, not only shown on
        // screen.
        Assert.True(GameState.gstate.IsLevelCompleted(1));

        // NextLevel loads level 2 in place: the victory panel goes and the board resets to level
        // 2's start, with the player at 0 0 and the enemy at 0 2.
        Run("press NextLevel");

        Assert.False(Shown("VictoryPanel"));
        Assert.Equal("Level 2", TextOf("LevelText"));
        Assert.Equal("0 0", At(Player));
        Assert.Equal("0 2", At("EnemyPfb(Clone)"));
    }

    [Fact]
    public void SwipesMoveByTheSignsOfTheirTwoAxes()
    {
        Play("TILE START 0 0", Ground(1, 0, 0, 1));

        // From (300,1200) to (700,800) x grows and y falls, which moves the player +x to 1 0; the
        // reverse swipe flips both signs and brings it back.
        Run("swipe 300 1200 700 800");
        Assert.Equal("1 0", At(Player));
        Run("swipe 700 800 300 1200");
        Assert.Equal("0 0", At(Player));
        // Here x and y both grow, which moves the player along z to 0 1 instead.
        Run("swipe 300 800 700 1200");
        Assert.Equal("0 1", At(Player));
        Run("swipe 700 1200 300 800");
        Assert.Equal("0 0", At(Player));
    }

    [Fact]
    public void BlockedMovesCostNoStep()
    {
        Play("TILE START 0 0", "TILE WALL 1 0", Ground(0, 1, 0, 2, 0, 3), "ACTOR SLOW_ENEMY 0 3");

        // +x runs into the wall at 1 0 and -x from 0 0 leads to no listed tile, so both moves are
        // refused and the slow enemy at 0 3 does not advance.
        Run(PlusX, MinusX);
        Assert.Equal("0 0", At(Player));
        Assert.Equal("0 3", At("EnemyPfb(Clone)"));

        // The first move that succeeds costs a step, and the enemy comes one tile closer, to 0 2.
        Run(PlusZ);
        Assert.Equal("0 1", At(Player));
        Assert.Equal("0 2", At("EnemyPfb(Clone)"));
    }

    [Fact]
    public void EnemyOnThePlayerShowsDefeatAndRestartPutsTheLevelBack()
    {
        Start();
        PlayLevel(2);
        // In level 2 a single +z move after the message lets the enemy reach the player, so defeat
        // comes at once: the defeat panel, the lost sound and the player object hidden.
        Run("press CloseMessagePanel", PlusZ);

        Assert.True(Shown("DefeatPanel"));
        Assert.Contains("[sound] lost", Output);
        Assert.False(Shown(Player));

        // RestartLevel rebuilds the level at its start, and three +x moves then win, so nothing
        // from the lost run is left over.
        Run("press RestartLevel");

        Assert.False(Shown("DefeatPanel"));
        Assert.Equal("0 0", At(Player));
        Assert.Equal("0 2", At("EnemyPfb(Clone)"));
        Run(PlusX, PlusX, PlusX);
        Assert.True(Shown("VictoryPanel"));
    }

    [Fact]
    public void Level1WelcomeMessageClosesIntoTheMoveHint()
    {
        Start();
        PlayLevel(1);
        // Level 1 opens on the welcome text; closing it moves the right-move hint into the
        // highlight panel, and the first move both hides the hint and moves the player.
        Assert.Equal(MessageManager.GetMessage("MSG_WELCOME"), TextOf("MessageText"));

        Run("press CloseMessagePanel");

        Assert.False(Shown("MessagePanel"));
        Assert.Equal(MessageManager.GetMessage("MSG_MOVE_INSTRUCTIONS_RIGHT"), TextOf("HighlightText"));
        Run(PlusX);
        Assert.False(Shown("HighlightPanel"));
        Assert.Equal("1 0", At(Player));
    }

    [Fact]
    public void MoveWhileAMessageShowsOnlyClosesIt()
    {
        Start();
        PlayLevel(1);

        // This first move only closes the open message; the player stays at 0 0 until a second
        // move.
        Run(PlusX);

        Assert.False(Shown("MessagePanel"));
        Assert.Equal("0 0", At(Player));
        Run(PlusX);
        Assert.Equal("1 0", At(Player));
    }

    [Fact]
    public void StartHighlightLineAndEffectTileShowTheirMessages()
    {
        Play("TILE START 0 0", "TILE EFFECT 1 0 MESSAGE MSG_TRAP_TUTORIAL", "TILE EFFECT 0 1 MESSAGE MSG_BUTTON_TUTORIAL",
            "ACTOR SLOW_ENEMY 0 2", Ground(0, 2), "START HIGHLIGHT 3 MSG_MOVE_INSTRUCTIONS_LEFT");

        // The START HIGHLIGHT line shows its message at once, with the panel at (-320, -180) for
        // the 3 given here, and no message panel opens.
        Assert.Equal(MessageManager.GetMessage("MSG_MOVE_INSTRUCTIONS_LEFT"), TextOf("HighlightText"));
        Assert.Equal(new Vector2(-320f, -180f), Find("HighlightPanel").GetComponent<RectTransform>().anchoredPosition);
        Assert.False(Shown("MessagePanel"));

        // Stepping onto the effect tile at 1 0 hides the highlight, still lets the enemy move to 0
        // 1, and opens that tile's trap message.
        Run(PlusX);

        Assert.False(Shown("HighlightPanel"));
        Assert.Equal("0 1", At("EnemyPfb(Clone)"));
        Assert.Equal(MessageManager.GetMessage("MSG_TRAP_TUTORIAL"), TextOf("MessageText"));
    }

    [Fact]
    public void TenStepsAndLevel1ShowTheirBannersOnlyTheFirstTime()
    {
        Start();
        // With 8 steps preset, the first move after the welcome press makes 9 and earns nothing,
        // and the second makes 10.
        GameState.gstate.AchiAddSteps(8);
        PlayLevel(1);
        Run("press CloseMessagePanel", PlusX);
        Assert.DoesNotContain("[sound] achievement", Output);

        Run(PlusX);
        // The tenth step earns the ten-step achievement: banner text, banner animation and exactly
        // one achievement sound.
        Assert.Equal("Do 10 steps", TextOf("AchievementText"));
        Assert.Contains("[anim] AchievementBanner: AchievementEarned", Output);
        Assert.Equal(1, Count("[sound] achievement"));

        // The third move reaches the exit, and winning level 1 is a second achievement with its
        // own sound.
        Run(PlusX);
        Assert.Equal("Complete level 1", TextOf("AchievementText"));
        Assert.Equal(2, Count("[sound] achievement"));

        // Winning again after RestartLevel leaves both counts at 2, so each achievement shows its
        // banner and sound only the first time.
        Run("press RestartLevel", PlusX, PlusX, PlusX);
        Assert.True(Shown("VictoryPanel"));
        Assert.Equal(2, Count("[sound] achievement"));
        Assert.Equal(2, Count("[anim] AchievementBanner: AchievementEarned"));
    }

    [Fact]
    public void StepAchievementsComeAt10And100And1000StepsAndSoundOnce()
    {
        Start();
        GameState g = GameState.gstate;

        // AchiAddSteps returns the achievement the new total reaches, or ACHI_LAST if none: 9
        // reaches nothing and the tenth step returns ACHI_DO_10_STEPS.
        Assert.Equal(AchievementName.ACHI_LAST, g.AchiAddSteps(9));
        Assert.Equal(AchievementName.ACHI_DO_10_STEPS, g.AchiAddSteps(1));
        // Completing the same achievement twice plays its sound once.
        g.AchiComplete(AchievementName.ACHI_DO_10_STEPS);
        g.AchiComplete(AchievementName.ACHI_DO_10_STEPS);
        Assert.Equal(1, Count("[sound] achievement"));
        // 89 more steps make 99 and the next makes 100; later 899 steps make 999 and one more
        // makes 1000.
        Assert.Equal(AchievementName.ACHI_LAST, g.AchiAddSteps(89));
        Assert.Equal(AchievementName.ACHI_DO_100_STEPS, g.AchiAddSteps(1));
        g.AchiComplete(AchievementName.ACHI_DO_100_STEPS);
        Assert.Equal(AchievementName.ACHI_LAST, g.AchiAddSteps(899));
        Assert.Equal(AchievementName.ACHI_DO_1000_STEPS, g.AchiAddSteps(1));
    }
}
