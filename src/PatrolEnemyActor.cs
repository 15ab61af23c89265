using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary> Patrol Enemy Actor Class </summary>
/// $ArtificialIntelligence$ Derived Actor
/// @see Actor
public class PatrolEnemyActor : Actor
{
    /// <summary> Default constructor. </summary>
    public PatrolEnemyActor()
    {
        type = ActorType.PATROL_ENEMY;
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
        // The array needs at least 6 entries and an even count: tag, type, start x and z, then x,z
        // pairs for at least one waypoint. A record with 8 entries gives two waypoints. data[0]
        // and data[1] are read before the length test, so an array shorter than 2 throws instead
        // of returning false.
        if (!data[0].Equals("ACTOR") ||
            !data[1].Equals(ActorType.PATROL_ENEMY.ToString()) ||
            data.Length < 6 ||
            data.Length % 2 != 0)
        {
            return false;
        }

        position.x = Convert.ToInt32(data[2]);
        position.z = Convert.ToInt32(data[3]);

        waypoints = new List<VectorInt2>();

        // i steps by 2 and the length is even, so data[i + 1] always exists.
        for (int i = 4; i < data.Length; i += 2)
        {
            VectorInt2 waypoint;
            waypoint.x = Convert.ToInt32(data[i]);
            waypoint.z = Convert.ToInt32(data[i + 1]);

            waypoints.Add(waypoint);
        }

        curWaypoint = 0;

        obj = o;

        // The spawn point is the loaded start tile, kept separate from position so the actor can
        // be put back there.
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
        // Whatever attractor the caller passes is ignored; the next waypoint replaces it.
        attractor = waypoints[curWaypoint];

        // On reaching the waypoint, aim at the next one and wrap to 0 after the last. This happens
        // only once per call, so a route with two identical waypoints in a row pauses for a turn.
        if (position.x == attractor.x && position.z == attractor.z)
        {
            curWaypoint++;
            if (curWaypoint >= waypoints.Count)
                curWaypoint = 0;
        }

        attractor = waypoints[curWaypoint];

        Tile thisTile = Find(position, MoveDirection.INVALID);
        // Axes are tried in a fixed order: x before z, and increasing before decreasing. The first
        // move that is allowed wins, so a blocked x move falls through to z.
        if (position.x < attractor.x)
        {
            Tile tile = Find(position, MoveDirection.SOUTH_EAST);

            // The checks pass the opposite of the move direction, the side of each tile being
            // crossed. A missing current or target tile blocks the move.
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

        // INVALID means no allowed move closes the distance, or the actor is already on the next
        // waypoint.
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
        // The index is not range checked. A value outside the list throws on the next
        // GetDesiredMoveDirection.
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
        steps++;
    }
    #endregion

    /// <summary> The current waypoint index. </summary>
    private int curWaypoint;
    /// <summary> The waypoint list. </summary>
    private List<VectorInt2> waypoints;
}
