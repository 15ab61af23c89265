using System;
using UnityEngine;

/// <summary> Ghost Enemy Actor Class </summary>
/// $ArtificialIntelligence$ Derived Actor
/// @see Actor
class GhostEnemyActor : Actor
{
    /// <summary> Default constructor. </summary>
    public GhostEnemyActor()
    {
        type = ActorType.GHOST_ENEMY;
        position.x = 0;
        position.z = 0;
        obj = null;
    }

    #region Load
    /// <summary>
    /// Load the state of the Actor from an array of strings.
    /// </summary>
    /// <param name="data"> The data array. </param>
    /// <param name="o"> The gameobject of the Actor. </param>
    public override bool Load(string[] data, GameObject o)
    {
        // A ghost record has exactly 4 entries: tag, type, x and z. It has no waypoints.
        if (!data[0].Equals("ACTOR") ||
            !data[1].Equals(ActorType.GHOST_ENEMY.ToString()) ||
            data.Length != 4)
        {
            return false;
        }

        position.x = Convert.ToInt32(data[2]);
        position.z = Convert.ToInt32(data[3]);

        obj = o;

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
        // It chases the attractor given by the caller, trying x before z. A null tile, off the
        // board, does not block, so a ghost may step where no tile exists.
        if (position.x < attractor.x)
        {
            Tile tile = Find(position, MoveDirection.SOUTH_EAST);

            // Only tiles marked as ghost obstacles stop it; CanEnter and CanLeave are not
            // consulted.
            if (tile == null || !tile.IsGhostObstacle())
            {
                return MoveDirection.SOUTH_EAST;
            }
        }

        if (position.x > attractor.x)
        {
            Tile tile = Find(position, MoveDirection.NORTH_WEST);

            if (tile == null || !tile.IsGhostObstacle())
            {
                return MoveDirection.NORTH_WEST;
            }
        }

        if (position.z < attractor.z)
        {
            Tile tile = Find(position, MoveDirection.NORTH_EAST);

            if (tile == null || !tile.IsGhostObstacle())
            {
                return MoveDirection.NORTH_EAST;
            }
        }

        if (position.z > attractor.z)
        {
            Tile tile = Find(position, MoveDirection.SOUTH_WEST);

            if (tile == null || !tile.IsGhostObstacle())
            {
                return MoveDirection.SOUTH_WEST;
            }
        }

        return MoveDirection.INVALID;
    }
    #endregion

    #region Add
    /// <summary>
    /// Add steps.
    /// </summary>
    public override void AddSteps()
    {
        // Two steps are counted per call even though GetStepsPerTurn is not overridden here.
        steps += 2;
    }
    #endregion
}
