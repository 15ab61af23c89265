using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary> Fast Patrol Enemy Actor Class </summary>
/// $ArtificialIntelligence$ Derived Actor
/// @see Actor
public class FastPatrolEnemyActor : Actor
{
    /// <summary> Default constructor. </summary>
    public FastPatrolEnemyActor()
    {
        type = ActorType.FAST_PATROL_ENEMY;
        position.x = 0;
        position.z = 0;
        obj = null;

        curWaypoint = 0;
        waypoints = new List<VectorInt2>();
    }

    #region Load
    /// <summary>
    /// Load the state of the Actor from an array of strings.
    /// </summary>
    /// <param name="data"> The data array. </param>
    /// <param name="o"> The gameobject of the Actor. </param>
    public override bool Load(string[] data, GameObject o)
    {
        // Same record layout as the normal patroller: tag, type, start x and z, then at least one
        // x,z waypoint pair, with an even total count.
        if (!data[0].Equals("ACTOR") ||
            !data[1].Equals(ActorType.FAST_PATROL_ENEMY.ToString()) ||
            data.Length < 6 ||
            data.Length % 2 != 0)
        {
            return false;
        }

        position.x = Convert.ToInt32(data[2]);
        position.z = Convert.ToInt32(data[3]);

        waypoints = new List<VectorInt2>();

        // The even count check makes data[i + 1] always valid.
        for (int i = 4; i < data.Length; i += 2)
        {
            VectorInt2 waypoint;
            waypoint.x = Convert.ToInt32(data[i]);
            waypoint.z = Convert.ToInt32(data[i + 1]);

            waypoints.Add(waypoint);
        }

        curWaypoint = 0;

        obj = o;

        // The spawn point keeps the loaded start tile apart from the current position.
        spawn = position;

        if (obj != null)
            obj.transform.position = new Vector3(position.x + POSITION_OFFSET_X, GROUND_POSITION,
                position.z + POSITION_OFFSET_Z);

        return true;
    }
    #endregion

    #region AI
    /// <summary>
    /// Get the desired move direction.
    /// </summary>
    /// <param name="Find"> The function that finds the tiles. </param>
    /// <param name="attractor"> The attractor position. </param>
    /// <returns> The desired direction. </returns>
    public override MoveDirection GetDesiredMoveDirection(Func<VectorInt2, MoveDirection, Tile> Find, VectorInt2 attractor)
    {
        // The passed attractor is overwritten, so only the route decides where this actor goes.
        attractor = waypoints[curWaypoint];

        // It advances at most one waypoint per call and wraps past the end. Each of the two steps
        // per turn picks its direction again.
        if (position.x == attractor.x && position.z == attractor.z)
        {
            curWaypoint++;
            if (curWaypoint >= waypoints.Count)
                curWaypoint = 0;
        }

        attractor = waypoints[curWaypoint];

        Tile thisTile = Find(position, MoveDirection.INVALID);
        // Same priority as the normal patroller: x before z, increasing before decreasing. The
        // first allowed move is returned.
        if (position.x < attractor.x)
        {
            Tile tile = Find(position, MoveDirection.SOUTH_EAST);

            // CanLeave and CanEnter get the side being crossed, which is the reverse of the move
            // direction.
            if (thisTile != null && thisTile.CanLeave(this, MoveDirection.NORTH_WEST) &&
                tile != null && tile.CanEnter(this, MoveDirection.NORTH_WEST))
            {
                return MoveDirection.SOUTH_EAST;
            }
        }

        if (position.x > attractor.x)
        {
            Tile tile = Find(position, MoveDirection.NORTH_WEST);

            if (thisTile != null && thisTile.CanLeave(this, MoveDirection.SOUTH_EAST) &&
                tile != null && tile.CanEnter(this, MoveDirection.SOUTH_EAST))
            {
                return MoveDirection.NORTH_WEST;
            }
        }

        if (position.z < attractor.z)
        {
            Tile tile = Find(position, MoveDirection.NORTH_EAST);

            if (thisTile != null && thisTile.CanLeave(this, MoveDirection.SOUTH_WEST) &&
                tile != null && tile.CanEnter(this, MoveDirection.SOUTH_WEST))
            {
                return MoveDirection.NORTH_EAST;
            }
        }

        if (position.z > attractor.z)
        {
            Tile tile = Find(position, MoveDirection.SOUTH_WEST);

            if (thisTile != null && thisTile.CanLeave(this, MoveDirection.NORTH_EAST) &&
                tile != null && tile.CanEnter(this, MoveDirection.NORTH_EAST))
            {
                return MoveDirection.SOUTH_WEST;
            }
        }

        return MoveDirection.INVALID;
    }
    #endregion

    #region Get and Set
    /// <summary>
    /// Get the current waypoint index.
    /// </summary>
    /// <returns> The index. </returns>
    public int GetCurrentWaypointIndex()
    {
        return curWaypoint;
    }

    /// <summary>
    /// Set the current waypoint index.
    /// </summary>
    /// <param name="index"></param>
    public void SetCurrentWaypointIndex(int index)
    {
        curWaypoint = index;
    }

    /// <summary>
    /// Get the waypoint list.
    /// </summary>
    /// <returns> The waypoint list. </returns>
    public List<VectorInt2> GetWaypoints()
    {
        return waypoints;
    }
    #endregion

    #region Add
    /// <summary>
    /// Add steps.
    /// </summary>
    public override void AddSteps()
    {
        // Two steps are counted per turn, matching GetStepsPerTurn.
        steps += 2;
    }
    #endregion

    #region Get Steps Per Turn
    /// <summary>
    /// Get the number of steps per turn.
    /// </summary>
    /// <returns> The step per turn. </returns>
    public override int GetStepsPerTurn()
    {
        // This actor moves twice per turn. AddSteps must stay in step with this value.
        return 2;
    }
    #endregion

    /// <summary> The current waypoint index. </summary>
    private int curWaypoint;
    /// <summary> The waypoint list. </summary>
    private List<VectorInt2> waypoints;
}
