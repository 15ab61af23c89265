/*
 * Tests Switcher alone and in a level. The cases are the load format (a mode, a period, then
 * target coordinate pairs) and how MULTI and SINGLE fire over turns against a retractable wall.
 * The switch countdown shown on screen is checked as well.
 */
using System;
using Xunit;

public class SwitcherTests : World
{
    /// <summary>
    /// Splits the line on spaces and fails the test, naming the line, if Load rejects it.
    /// </summary>
    static Switcher Load(string line)
    {
        Switcher sw = new Switcher();
        Assert.True(sw.Load(line.Split(' ')), line);
        return sw;
    }

    [Fact]
    public void LoadTakesAModeAPeriodAndTargetPairsAndRaisesAPeriodBelowOne()
    {
        // Refused: a lone x with no z, a trailing half pair, the mode ONCE, and a line not headed
        // SWITCHER.
        foreach (string bad in new[] { "SWITCHER MULTI 2 1", "SWITCHER MULTI 2 1 0 3", "SWITCHER ONCE 2 1 0", "TILE MULTI 2 1 0" })
            Assert.False(new Switcher().Load(bad.Split(' ')), bad);

        // Period 0 is raised to 1, so TurnsRemaining starts at 1, and 1 0 3 0 gives two targets.
        Switcher sw = Load("SWITCHER SINGLE 0 1 0 3 0");
        Assert.True(sw.HasSinglePeriod());
        Assert.Equal(2, sw.GetTargets().Count);
        Assert.Equal(1, sw.TurnsRemaining());
    }

    [Fact]
    public void MultiFiresEveryPeriodAndSingleOnlyOnce()
    {
        Start();
        RetractableWall wall = TileTests.Load<RetractableWall>("TILE RETRACTABLE_WALL 1 0 1");
        var find = TileTests.Board(wall);
        // Each turn appends TurnsRemaining, then x while the wall is a ghost obstacle (blocking)
        // or o once it is open.
        Func<Switcher, int, string> run = (sw, turns) =>
        {
            string trace = "";
            for (int i = 0; i < turns; i++)
            {
                sw.DoTurn(find);
                trace += sw.TurnsRemaining() + (wall.IsGhostObstacle() ? "x " : "o ");
            }
            return trace;
        };

        // With period 3 the count goes 2 and 1, then fires and resets to 3 as the wall opens, and
        // the sixth turn fires again and closes it. SINGLE with period 2 fires once, then stays at
        // 0 with the wall left open.
        Assert.Equal("2x 1x 3o 2o 1o 3x ", run(Load("SWITCHER MULTI 3 1 0 5 5"), 6));
        Assert.Equal("1x 0o 0o 0o ", run(Load("SWITCHER SINGLE 2 1 0"), 4));
        // Three firings in all, each with one switch sound.
        Assert.Equal(3, Output.FindAll(l => l == "[sound] switch").Count);
    }

    [Fact]
    public void TimedSwitchCountsDownOnScreenAndOpensTheWall()
    {
        Start();
        PlayDaily("TILE START 0 0\nTILE GROUND 0 1\nTILE RETRACTABLE_WALL 1 0 1\nSWITCHER MULTI 2 1 0");
        Assert.Equal("switch in: 2", TextOf("SwitcherText"));

        // A tap toward the closed wall at 1 0 costs no turn. The next two taps are real moves, and
        // the second of them fires the switch, resets the count to 2 and opens the wall, so the
        // last tap reaches x = 1.
        Run("tap 800 400");
        Assert.Equal("switch in: 2", TextOf("SwitcherText"));
        Run("tap 800 1400");
        Assert.Equal("switch in: 1", TextOf("SwitcherText"));
        Run("tap 200 400");
        Assert.Equal("switch in: 2", TextOf("SwitcherText"));
        Run("tap 800 400");
        Assert.Equal(1f, Find("PlayerPfb0(Clone)").transform.position.x, 3);
    }
}
