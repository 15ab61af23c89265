/*
 * Checks how each enemy kind moves against the player on small daily boards. Each test builds its
 * level from text lines through Board.Play and Ground, then sends tap inputs with Run. After each
 * turn it asserts where the cloned enemy or player stands as an "x z" string, and whether objects
 * or panels are shown.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public abstract class Board : World
{
    /// <summary>
    /// Tap inputs used as moves. The assertions show PlusX taking the player one tile toward larger
    /// x, and PlusZ and MinusX taking the mirror enemy toward larger z and the patrol back toward
    /// smaller x.
    /// </summary>
    protected const string PlusX = "tap 800 400", PlusZ = "tap 800 1400", MinusX = "tap 200 1400";
    /// <summary>
    /// Name of the player object in the scene, with the "(Clone)" suffix that Instantiate adds.
    /// </summary>
    protected const string Player = "PlayerPfb0(Clone)";

    /// <summary> Starts the host and plays the lines as a free daily level. </summary>
    protected void Play(params string[] lines)
    {
        Start();
        PlayDaily(string.Join("\n", lines));
    }

    /// <summary>
    /// Reads the arguments as x z pairs and builds one ground line per pair. Ground(1, 0, 2, 0)
    /// gives "TILE GROUND 1 0\nTILE GROUND 2 0". With an odd count, xz.Length / 2 rounds down, so
    /// the last value is dropped.
    /// </summary>
    protected static string Ground(params int[] xz)
    {
        return string.Join("\n", Enumerable.Range(0, xz.Length / 2).Select(i => "TILE GROUND " + xz[2 * i] + " " + xz[2 * i + 1]));
    }
}

public class ActorTests : Board
{
    [Fact]
    public void SlowEnemyTriesXBeforeZAndABlockedOneStaysButSpendsItsStep()
    {
        Play("TILE START 0 0", Ground(1, 0, 2, 0, 3, 0, 4, 0, 4, 3, 3, 3, 3, 2, 4, 2, 4, 1), "ACTOR SLOW_ENEMY 4 3");

        // The player walks along z = 0. On this first turn, x moving from 4 to 3 is open, so the
        // enemy takes the x step.
        Run(PlusX);
        Assert.Equal("3 3", At("EnemyPfb(Clone)"));
        Run(PlusX);
        Assert.Equal("3 2", At("EnemyPfb(Clone)"));
        // Player at 3 0: x already matches and z 1 has no tile, so the enemy stays put and the
        // turn still counts.
        Run(PlusX);
        Assert.Equal("3 2", At("EnemyPfb(Clone)"));
        Run(PlusX);
        Assert.Equal("4 2", At("EnemyPfb(Clone)"));
        Assert.False(Shown("DefeatPanel"));
    }

    [Fact]
    public void FastEnemyMovesTwiceATurnAndLosesTwoStepsOnATrap()
    {
        // Two steps take the fast enemy from 0 4 through 0 3 onto the trap at 0 2. The next turn
        // it stays there.
        Play("TILE START 0 0", Ground(1, 0, 2, 0, 0, 1, 0, 3, 0, 4), "TILE TRAP 0 2 1", "ACTOR FAST_ENEMY 0 4");

        Run(PlusX);
        Assert.Equal("0 2", At("FastEnemyPfb(Clone)"));
        Run(PlusX);
        Assert.Equal("0 2", At("FastEnemyPfb(Clone)"));
    }

    [Fact]
    public void FastPatrolMovesTwiceATurnAlongItsWaypointsAndWraps()
    {
        // The first pair is the start tile. Moving two tiles a turn, the patrol goes 0 2 → 2 2 →
        // back to 0 2, then starts the route over.
        Play("TILE START 0 0", Ground(1, 0, 0, 2, 1, 2, 2, 2), "ACTOR FAST_PATROL_ENEMY 0 2 2 2 0 2");

        Run(PlusX);
        Assert.Equal("2 2", At("FastPatrolEnemyPfb(Clone)"));
        Run(MinusX);
        Assert.Equal("0 2", At("FastPatrolEnemyPfb(Clone)"));
        Run(PlusX);
        Assert.Equal("2 2", At("FastPatrolEnemyPfb(Clone)"));
    }

    [Fact]
    public void FastPatrolCatchesThePlayerOnItsFirstOfTwoSteps()
    {
        // The first of the fast patrol's steps, from 0 0 to 1 0, ends the game, so it never takes
        // the second step.
        Play("TILE START 1 1", Ground(0, 0, 1, 0, 2, 0, 3, 0), "ACTOR FAST_PATROL_ENEMY 0 0 3 0");

        Run("tap 200 400");

        Assert.True(Shown("DefeatPanel"));
        Assert.Contains("[sound] lost", Output);
        Assert.Equal("1 0", At("FastPatrolEnemyPfb(Clone)"));
    }

    [Fact]
    public void PlayerWalkingOntoAPatrolIsCaughtBeforeItMovesOn()
    {
        Play("TILE START 0 0", Ground(1, 0, 2, 0), "ACTOR PATROL_ENEMY 1 0 2 0");

        Run(PlusX);

        Assert.True(Shown("DefeatPanel"));
        Assert.Equal("1 0", At("PatrolEnemyPfb(Clone)"));
    }

    [Fact]
    public void GhostCrossesMissingTilesButNotWalls()
    {
        // Tile 1 3 has no tile at all, yet the ghost moves onto it.
        Play("TILE START 0 0", Ground(1, 0), "TILE WALL 1 2", "ACTOR GHOST_ENEMY 0 3");

        Run(PlusX);

        Assert.Equal("1 3", At("GhostEnemyPfb(Clone)"));
    }

    [Fact]
    public void MirrorEnemyCopiesThePlayersDirection()
    {
        Play("TILE START 0 0", Ground(1, 0, 1, 1, 3, 3, 4, 3, 4, 4), "ACTOR MIRROR_ENEMY 3 3");

        Run(PlusX);
        Assert.Equal("4 3", At("MirrorEnemyPfb(Clone)"));
        Run(PlusZ);
        Assert.Equal("4 4", At("MirrorEnemyPfb(Clone)"));
    }

    [Fact]
    public void PlayerOnATrapSitsOutATurnWhileEnemiesMoveTwice()
    {
        // The player lands on the trap at 1 0. The enemy moves 0 5 → 0 4 → 0 3 before the player's
        // next move is taken.
        Play("TILE START 0 0", "TILE TRAP 1 0 1", Ground(2, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 5), "ACTOR SLOW_ENEMY 0 5");

        Run(PlusX);
        Assert.Equal("0 3", At("EnemyPfb(Clone)"));
        Run(PlusX);
        Assert.Equal("2 0", At(Player));
        Assert.Equal("0 2", At("EnemyPfb(Clone)"));
    }

    [Fact]
    public void BoosterGivesThePlayerAnotherMoveBeforeEnemiesMove()
    {
        // The player lands on the booster and moves again before the enemy has moved from 0 3.
        Play("TILE START 0 0", "TILE BOOSTER 1 0 1", Ground(2, 0, 0, 1, 0, 2, 0, 3), "ACTOR SLOW_ENEMY 0 3");

        Run(PlusX);
        Assert.Equal("0 3", At("EnemyPfb(Clone)"));
        Run(PlusX);
        Assert.Equal("2 0", At(Player));
        Assert.Equal("0 2", At("EnemyPfb(Clone)"));
    }

    [Fact]
    public void UpgraderMakesASlowEnemyFastAndAFastOneAGhostOnDailyLevels()
    {
        // The slow enemy steps onto the upgrader at 0 3 and is replaced by a fast one. Its two
        // steps the next turn end on the upgrader at 0 1, which makes it a ghost.
        Play("TILE START 0 0", Ground(1, 0, 2, 0, 0, 2, 0, 4), "TILE UPGRADER 0 3", "TILE UPGRADER 0 1", "ACTOR SLOW_ENEMY 0 4");

        Run(PlusX);
        Assert.False(Shown("EnemyPfb(Clone)"));
        Assert.Equal("0 3", At("FastEnemyPfb(Clone)"));
        Run(PlusX);
        Assert.False(Shown("FastEnemyPfb(Clone)"));
        Assert.Equal("0 1", At("GhostEnemyPfb(Clone)"));
    }

    [Fact]
    public void SingleUpgraderMakesAPatrolAFastPatrolOnTheSameRoute()
    {
        // The patrol starts at 1 2 and heads for 0 2 first, then for 5 2. It reaches the upgrader
        // at 2 2 on the third turn, and from there covers two tiles a turn.
        Play("TILE START 0 0", Ground(1, 0, 2, 0, 3, 0, 4, 0, 0, 2, 1, 2, 3, 2, 4, 2, 5, 2), "TILE SINGLE_UPGRADER 2 2",
            "ACTOR PATROL_ENEMY 1 2 0 2 5 2");

        Run(PlusX);
        Assert.Equal("0 2", At("PatrolEnemyPfb(Clone)"));
        Run(PlusX, PlusX);
        Assert.False(Shown("PatrolEnemyPfb(Clone)"));
        Assert.Equal("2 2", At("FastPatrolEnemyPfb(Clone)"));
        Run(PlusX);
        Assert.Equal("4 2", At("FastPatrolEnemyPfb(Clone)"));
    }
}
