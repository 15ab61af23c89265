/*
 * Unit tests of the tile classes, each tile built straight from a level line with Load. Board
 * wires tiles together as a lookup that returns the first tile at a coordinate, or null. A few
 * tests then play a daily level to check the same tiles end to end. Within one test the shared
 * player p and slow enemy e keep their position and pending steps from call to call. Model gives a
 * tile a scene object with one tagged child, Part returns that child, and Steps drains an actor's
 * pending steps to count them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static MoveDirection;

public class TileTests : World
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so these two actors start fresh in every
    /// test.
    /// </summary>
    readonly Actor p = new PlayerActor(), e = new SlowEnemyActor();

    /// <summary>
    /// Hands the space-split line and the optional model to Load, and fails the test with the line
    /// if Load refuses it; SwitcherTests uses it too.
    /// </summary>
    internal static T Load<T>(string line, GameObject model = null) where T : Tile, new()
    {
        T t = new T();
        Assert.True(t.Load(line.Split(' '), model), line);
        return t;
    }

    /// <summary>
    /// Returns null where no tile is listed; if two tiles share a coordinate, the one passed first
    /// wins.
    /// </summary>
    internal static Func<int, int, Tile> Board(params Tile[] tiles) => (x, z) => tiles.FirstOrDefault(t => t.IsAt(x, z));

    static GameObject Model(string tag = "tile_active_part")
    {
        // The child carries tile_active_part by default; the trap test tags it trap_bars instead.
        GameObject model = new GameObject("model"), part = new GameObject("part");
        part.tag = tag;
        part.transform.parent = model.transform;
        return model;
    }

    static GameObject Part(GameObject model) => model.transform.GetChild(0).gameObject;

    /// <summary>
    /// Calls DoStep until it returns false and counts the true results, which uses up the actor's
    /// pending steps.
    /// </summary>
    static int Steps(Actor a)
    {
        int n = 0;
        while (a.DoStep()) n++;
        return n;
    }

    /// <summary>
    /// Same "x z" format as the harness's At for scene objects.
    /// </summary>
    static string At(Actor a) => a.GetPosition().x + " " + a.GetPosition().z;

    [Fact]
    public void GroundTakesThePlayerAlwaysAndOneEnemyAtATime()
    {
        GroundTile g = Load<GroundTile>("TILE GROUND 1 1");
        // A ground line takes exactly two coordinates, and a third number is refused.
        Assert.False(new GroundTile().Load("TILE GROUND 1 1 1".Split(' '), null));

        // The player standing there does not make it a ghost obstacle, and an enemy may still
        // enter.
        g.OnStep(null, p);
        Assert.False(g.IsGhostObstacle());
        Assert.True(g.CanEnter(e, NORTH_EAST));
        // Once an enemy stands there, other enemies are kept out, but the player and a null actor
        // still get in.
        g.OnStep(null, e);
        Assert.True(g.IsGhostObstacle());
        Assert.False(g.CanEnter(new FastEnemyActor(), NORTH_EAST));
        Assert.True(g.CanEnter(p, NORTH_EAST));
        Assert.True(g.CanEnter(null, NORTH_EAST));
        // The player leaving keeps the tile held, and only a leave with a null actor clears the
        // enemy hold.
        g.OnLeave(null, p);
        Assert.True(g.IsGhostObstacle());
        g.OnLeave(null, null);
        Assert.True(g.CanEnter(e, NORTH_EAST));
    }

    [Fact]
    public void BridgesTakeOnlyThePlayerAndRailsOnlyEnemiesAlongTheirAxis()
    {
        // Per direction NE SE SW NW: P player may enter, E enemy may enter, L may leave.
        var rules = new (Tile tile, string rule)[] {
            (new CrossBridgeTile(), "P-L P-L P-L P-L"), (new CrossRailTile(), "-EL -EL -EL -EL"),
            (new NSBridgeTile(), "P-L --- P-L ---"), (new NSRailTile(), "-EL --- -EL ---"),
            (new WEBridgeTile(), "--- P-L --- P-L"), (new WERailTile(), "--- -EL --- -EL") };
        // Each tile loads from its own type name. The test then builds the P, E and L letters for
        // the four diagonal directions and matches them against the table.
        foreach (var (tile, rule) in rules)
        {
            Assert.True(tile.Load(("TILE " + tile.type + " 1 1").Split(' '), null));
            string got = string.Join(" ", new[] { NORTH_EAST, SOUTH_EAST, SOUTH_WEST, NORTH_WEST }.Select(d =>
                (tile.CanEnter(p, d) ? "P" : "-") + (tile.CanEnter(e, d) ? "E" : "-") + (tile.CanLeave(p, d) && tile.CanLeave(e, d) ? "L" : "-")));
            Assert.Equal(rule, got);
            // With one enemy on it, a second enemy is refused along a direction the tile allows
            // (SOUTH_EAST for the WE rail, whose NORTH_EAST is closed).
            tile.OnStep(null, e);
            Assert.False(tile.CanEnter(new SlowEnemyActor(), tile.type == TileType.WE_RAIL ? SOUTH_EAST : NORTH_EAST), tile.type + " holds two");
        }
    }

    [Fact]
    public void WallsBlockAndARetractableWallMovesOnlyWhileEmpty()
    {
        // A plain wall refuses the player and counts as a ghost obstacle.
        WallTile wall = Load<WallTile>("TILE WALL 0 0");
        Assert.False(wall.CanEnter(p, NORTH_EAST));
        Assert.True(wall.IsGhostObstacle());

        GameObject model = new GameObject("wall");
        // Loaded with last number 1, the wall stands raised with its model at y 1; Activate lowers
        // it to 0 and lets both actors in. Loaded with 0, it starts open instead.
        RetractableWall rw = Load<RetractableWall>("TILE RETRACTABLE_WALL 2 0 1", model);
        Assert.False(rw.CanEnter(p, NORTH_EAST));
        Assert.True(rw.IsGhostObstacle());
        Assert.Equal(1f, model.transform.position.y);
        rw.Activate();
        Assert.Equal(0f, model.transform.position.y);
        Assert.True(rw.CanEnter(p, NORTH_EAST) && rw.CanEnter(e, NORTH_EAST));
        Assert.False(rw.IsGhostObstacle());
        // With the player on it, Activate leaves it open; after the player leaves, the next
        // Activate closes it again.
        rw.OnStep(null, p);
        rw.Activate();
        Assert.True(rw.CanEnter(e, NORTH_EAST));
        rw.OnLeave(null, p);
        rw.Activate();
        Assert.False(rw.CanEnter(p, NORTH_EAST));
        Assert.False(Load<RetractableWall>("TILE RETRACTABLE_WALL 2 0 0").IsGhostObstacle());
    }

    [Fact]
    public void TeleportSendsTheActorToItsTargetOrKeepsItWhenTheTargetIsTaken()
    {
        Start();
        TeleportTile pad = Load<TeleportTile>("TILE TELEPORT 0 0 3 0");
        GroundTile target = Load<GroundTile>("TILE GROUND 3 0");
        var find = Board(pad, target);

        // OnStepEffect names the target as LIGHT x z. OnStep then moves the player to 3 0 with a
        // teleport sound, and the pad is left clear.
        Assert.Equal("LIGHT 3 0", pad.OnStepEffect(p));
        pad.OnStep(find, p);
        Assert.Equal("3 0", At(p));
        Assert.Contains("[sound] teleport", Output);
        Assert.False(pad.IsGhostObstacle());

        // Once an enemy holds the target, a teleporting enemy stays on the pad at 0 0, and the pad
        // then refuses the player.
        target.OnStep(find, new SlowEnemyActor());
        pad.OnStep(find, e);
        Assert.Equal("0 0", At(e));
        Assert.False(pad.CanEnter(p, NORTH_EAST));

        // Two teleports that point at each other: the actor stays on the second.
        TeleportTile back = Load<TeleportTile>("TILE TELEPORT 3 0 0 0"), there = Load<TeleportTile>("TILE TELEPORT 0 0 3 0");
        // e lands on back at 3 0 and is not sent on again; back then blocks as an obstacle.
        there.OnStep(Board(there, back), e);
        Assert.Equal("3 0", At(e));
        Assert.True(back.IsGhostObstacle());
    }

    [Fact]
    public void SwitchableTeleportSendsOnlyWhileOn()
    {
        Start();
        GameObject model = Model();
        // Loaded off (last number 0), the pad hides its part and reports no effect, and an enemy
        // stepping on stays and blocks it.
        ActivableTeleportTile pad = Load<ActivableTeleportTile>("TILE ACTIVABLE_TELEPORT 0 0 3 0 0", model);
        var find = Board(pad, Load<GroundTile>("TILE GROUND 3 0"));

        Assert.False(Part(model).activeSelf);
        Assert.Equal("", pad.OnStepEffect(e));
        pad.OnStep(find, e);
        Assert.Equal("0 0", At(e));
        Assert.True(pad.IsGhostObstacle());
        pad.OnLeave(find, e);

        // Activate shows the part and turns sending on.
        pad.Activate();
        Assert.True(Part(model).activeSelf);
        Assert.Equal("LIGHT 3 0", pad.OnStepEffect(e));
        pad.OnStep(find, e);
        Assert.Equal("3 0", At(e));
        Assert.Contains("[sound] teleport", Output);

        // On, it points at a teleport that points back: the actor stays there.
        pad.OnStep(Board(pad, Load<TeleportTile>("TILE TELEPORT 3 0 0 0")), p);
        Assert.Equal("3 0", At(p));
    }

    [Fact]
    public void DisplacerPushesAlongItsArrowAndTurnsClockwiseEvenWhenThePushFails()
    {
        Start();
        // The arrow must be 0 to 3, so 4 is refused.
        Assert.False(new DisplacerTile().Load("TILE DISPLACER 1 1 4".Split(' '), null));
        DisplacerTile d = Load<DisplacerTile>("TILE DISPLACER 1 1 0");
        var find = Board(d, Load<GroundTile>("TILE GROUND 1 2"), Load<GroundTile>("TILE GROUND 2 1"));
        var landed = new List<string>();
        // Each round puts p back on 1 1 and steps. Arrow 0 pushes to 1 2 and arrow 1 pushes to 2
        // 1, and the arrow turns clockwise after every step. Arrows 2 and 3 point at no tile, so p
        // stays put, yet the arrow still turns, and round five pushes to 1 2 again.
        for (int i = 0; i < 5; i++)
        {
            p.MoveTo(1, 1);
            d.OnStep(find, p);
            landed.Add(At(p));
            d.OnLeave(find, p);
        }
        Assert.Equal(new[] { "1 2", "2 1", "1 1", "1 1", "1 2" }, landed);
        // Only the three pushes that land make a displacer sound.
        Assert.Equal(3, Output.Count(l => l == "[sound] displacer"));
    }

    [Fact]
    public void TeleportAndDisplacerCarryThePlayerOnToTheExit()
    {
        Start();
        PlayDaily("TILE START 0 0\nTILE TELEPORT 1 0 3 0\nTILE DISPLACER 3 0 0\nTILE EXIT 3 1");
        // One tap reaches the teleport at 1 0, which sends the player to the displacer at 3 0,
        // whose arrow 0 pushes on to the exit at 3 1.
        Run("tap 800 400");

        Assert.Equal("3 1", At("PlayerPfb0(Clone)"));
        Assert.Contains("[sound] teleport", Output);
        Assert.Contains("[sound] displacer", Output);
        Assert.True(Shown("VictoryPanel"));
    }

    [Fact]
    public void BoosterGivesStepsOnEveryStepAndSingleBoosterOnlyOnce()
    {
        Start();
        // Each step on a booster adds its amount, so two steps on a 2 booster give e four pending
        // steps.
        BoosterTile booster = Load<BoosterTile>("TILE BOOSTER 0 0 2");
        booster.OnStep(null, e);
        booster.OnStep(null, e);
        Assert.Equal(4, Steps(e));

        GameObject model = Model();
        // The single booster gives its 2 steps to the first actor only, then hides its part; three
        // booster sounds in all.
        SingleBoosterTile single = Load<SingleBoosterTile>("TILE SINGLE_BOOSTER 1 0 2", model);
        single.OnStep(null, p);
        single.OnStep(null, e);
        Assert.Equal(2, Steps(p));
        Assert.Equal(0, Steps(e));
        Assert.False(Part(model).activeSelf);
        Assert.Equal(3, Output.Count(l => l == "[sound] booster"));
    }

    [Fact]
    public void TilesLoadedWithoutAModelStillAct()
    {
        Start();
        // No model is passed here, and the same calls still work.
        SingleBoosterTile booster = Load<SingleBoosterTile>("TILE SINGLE_BOOSTER 0 0 2");
        booster.OnStep(null, e);
        Assert.Equal(2, Steps(e));

        // A single upgrader spent by the player reports no effect for an enemy.
        SingleUpgraderTile upgrader = Load<SingleUpgraderTile>("TILE SINGLE_UPGRADER 1 0");
        upgrader.OnStep(null, p);
        Assert.Equal("", upgrader.OnStepEffect(e));

        // An enemy stepping onto the locked exit turns its type into EXIT.
        ActivableExitTile exit = Load<ActivableExitTile>("TILE ACTIVABLE_EXIT 2 0");
        exit.OnStep(null, e);
        Assert.Equal(TileType.EXIT, exit.type);

        // Loaded on (last number 1) and activated once, the pad is off, so it reports no effect.
        ActivableTeleportTile pad = Load<ActivableTeleportTile>("TILE ACTIVABLE_TELEPORT 3 0 0 0 1");
        pad.Activate();
        Assert.Equal("", pad.OnStepEffect(p));
    }

    [Fact]
    public void RewindTileRewindsOnlyOnTheFirstStepAndOnlyForThePlayer()
    {
        Start();
        SingleRewindTile rewind = Load<SingleRewindTile>("TILE SINGLE_REWIND 0 0", Model());
        // Only the player gets REWIND, and only until the first step on the tile; an enemy
        // stepping first spends it too. There is one tick sound across both tiles.
        Assert.Equal("", rewind.OnStepEffect(e));
        Assert.Equal("REWIND", rewind.OnStepEffect(p));
        rewind.OnStep(null, p);
        Assert.Equal("", rewind.OnStepEffect(p));

        SingleRewindTile taken = Load<SingleRewindTile>("TILE SINGLE_REWIND 0 0");
        taken.OnStep(null, e);
        Assert.Equal("", taken.OnStepEffect(p));
        Assert.Single(Output, "[sound] tick");
    }

    [Fact]
    public void PickingUpARewindSendsEnemiesBackToTheirStart()
    {
        Start();
        PlayDaily("TILE START 0 0\nTILE GROUND 0 1\nTILE SINGLE_REWIND 1 0\nTILE GROUND 2 0\nTILE GROUND 3 0\nTILE GROUND 4 0\n" +
            "TILE GROUND 5 0\nTILE GROUND 6 0\nACTOR SLOW_ENEMY 6 0");
        // These two taps move the player without touching the rewind, while the enemy advances
        // from 6 0 to 4 0. The next tap lands on the rewind, sending the enemy back to its start
        // and showing the freeze effect.
        Run("tap 800 1400", "tap 200 400");
        Assert.Equal("4 0", At("EnemyPfb(Clone)"));

        Run("tap 800 400");
        Assert.Equal("6 0", At("EnemyPfb(Clone)"));
        Assert.True(Shown("FreezePfb(Clone)"));
    }

    [Fact]
    public void UpgradersAskToUpgradeEnemiesAndTheSingleOneIsSpentByAnyone()
    {
        Start();
        UpgraderTile up = Load<UpgraderTile>("TILE UPGRADER 1 2");
        // The repeating upgrader keeps asking to upgrade the slow enemy after being stepped on;
        // the player and a fast patrol enemy get no effect.
        up.OnStep(null, e);
        Assert.Equal("UPGRADE 1 2", up.OnStepEffect(e));
        Assert.Equal("UPGRADE 1 2", up.OnStepEffect(e));
        Assert.Equal("", up.OnStepEffect(p));
        Assert.Equal("", up.OnStepEffect(new FastPatrolEnemyActor()));

        SingleUpgraderTile single = Load<SingleUpgraderTile>("TILE SINGLE_UPGRADER 1 2", Model());
        // The single one is spent by its first step, whether by an enemy or the player; three
        // upgrader sounds in all.
        Assert.Equal("UPGRADE 1 2", single.OnStepEffect(e));
        single.OnStep(null, e);
        Assert.Equal("", single.OnStepEffect(e));
        SingleUpgraderTile taken = Load<SingleUpgraderTile>("TILE SINGLE_UPGRADER 1 2", Model());
        taken.OnStep(null, p);
        Assert.Equal("", taken.OnStepEffect(e));
        Assert.Equal(3, Output.Count(l => l == "[sound] upgrader"));
    }

    [Fact]
    public void FallingGroundFallsOnTheFourthActivationUnlessSomeoneStandsOnIt()
    {
        Start();
        GameObject model = new GameObject("floor");
        FallingGroundTile floor = Load<FallingGroundTile>("TILE FALLING_GROUND 1 0", model);
        // Before falling it reports ACTIVABLE at its coordinates; after it is activated and
        // stepped on it reports nothing and plays the falling sound.
        Assert.Equal("ACTIVABLE 1 0", floor.OnStepEffect(p));
        floor.Activate();
        floor.OnStep(null, p);
        Assert.Equal("", floor.OnStepEffect(p));
        Assert.Contains("[sound] falling_ground", Output);
        floor.OnLeave(null, p);
        // After the player leaves, three more activations leave it standing, and the next one
        // drops it, so the tile refuses entry and its model is hidden.
        for (int i = 0; i < 3; i++)
            floor.Activate();
        Assert.True(floor.CanEnter(p, NORTH_EAST));
        floor.Activate();
        Assert.False(floor.CanEnter(p, NORTH_EAST));
        Assert.False(model.activeSelf);

        FallingGroundTile held = Load<FallingGroundTile>("TILE FALLING_GROUND 2 0", new GameObject("held"));
        // An enemy on it blocks other enemies, and eight activations while occupied do not drop
        // it; once the enemy leaves, it can be entered.
        held.OnStep(null, e);
        Assert.False(held.CanEnter(new SlowEnemyActor(), NORTH_EAST));
        for (int i = 0; i < 8; i++)
            held.Activate();
        held.OnLeave(null, e);
        Assert.True(held.CanEnter(e, NORTH_EAST));
    }

    [Fact]
    public void PressureButtonHoldsItsTargetOnlyWhileOccupied()
    {
        Start();
        RetractableWall wall = Load<RetractableWall>("TILE RETRACTABLE_WALL 3 0 1");
        PressureButtonTile plate = Load<PressureButtonTile>("TILE PRESSURE_BUTTON 1 0 3 0", Model());
        var find = Board(wall, plate);

        Assert.Equal(TileType.PRESSURE_BUTTON, plate.type);
        Assert.Equal("LIGHT 3 0", plate.OnStepEffect(e));
        // The plate opens the wall at 3 0 while occupied and closes it when left, with a switch
        // sound each time.
        plate.OnStep(find, e);
        Assert.True(wall.CanEnter(p, NORTH_EAST));
        plate.OnLeave(find, e);
        Assert.False(wall.CanEnter(p, NORTH_EAST));
        Assert.Equal(2, Output.Count(l => l == "[sound] switch"));
    }

    [Fact]
    public void ActivatorTogglesOnEveryStepAndButtonOnlyOnce()
    {
        Start();
        RetractableWall wall = Load<RetractableWall>("TILE RETRACTABLE_WALL 3 0 1");
        ActivatorTile lever = Load<ActivatorTile>("TILE ACTIVATOR 1 0 3 0");
        ButtonTile button = Load<ButtonTile>("TILE BUTTON 2 0 3 0", Model());
        var find = Board(wall, lever, button);

        Assert.Equal(new[] { TileType.ACTIVATOR, TileType.BUTTON }, new[] { lever.type, button.type });
        // The lever toggles the wall on every step, open and then closed, and keeps reporting
        // LIGHT.
        lever.OnStep(find, p);
        Assert.True(wall.CanEnter(p, NORTH_EAST));
        lever.OnLeave(find, p);
        lever.OnStep(find, p);
        Assert.False(wall.CanEnter(p, NORTH_EAST));
        Assert.Equal("LIGHT 3 0", lever.OnStepEffect(p));

        Assert.Equal("LIGHT 3 0", button.OnStepEffect(p));
        // The button opens the wall once and then stops reporting; a second step leaves the wall
        // open and adds no second button sound.
        button.OnStep(find, p);
        Assert.True(wall.CanEnter(p, NORTH_EAST));
        Assert.Equal("", button.OnStepEffect(p));
        button.OnLeave(find, p);
        button.OnStep(find, p);
        Assert.True(wall.CanEnter(p, NORTH_EAST));
        Assert.Single(Output, "[sound] button");
    }

    [Fact]
    public void TrapTakesItsPenaltyAndRaisesItsBarsWhileOccupied()
    {
        Start();
        GameObject model = Model("trap_bars");
        TrapTile trap = Load<TrapTile>("TILE TRAP 0 0 1", model);
        p.UpdateSteps(2);

        // With penalty 1, stepping on the trap takes one of p's two steps and raises the bars part
        // to 0.5; leaving lowers the bars to 0.
        trap.OnStep(null, p);
        Assert.Equal(0.5f, Part(model).transform.localPosition.y);
        Assert.Equal(1, Steps(p));
        trap.OnLeave(null, p);
        Assert.Equal(0f, Part(model).transform.localPosition.y);
    }

    [Fact]
    public void LockedExitWinsOnlyAfterAnEnemyOpenedIt()
    {
        Start();
        PlayDaily("TILE START 0 0\nTILE GROUND 0 1\nTILE ACTIVABLE_EXIT 1 0\nTILE GROUND 2 0\nTILE GROUND 3 0\nTILE GROUND 4 0\n" +
            "ACTOR PATROL_ENEMY 4 0 1 0 4 0");
        // The first tap puts the player on the locked exit at 1 0 without a win.
        Run("tap 800 400");
        Assert.Equal("1 0", At("PlayerPfb0(Clone)"));
        Assert.False(Shown("VictoryPanel"));

        // During these taps the patrol enemy from 4 0 reaches the exit and opens it, so the last
        // tap back onto it wins.
        Run("tap 200 1400", "tap 800 1400", "tap 200 400", "tap 800 400");
        Assert.True(Shown("VictoryPanel"));
    }
}
