using System;
using UnityEngine;

/// <summary> Slow Enemy Actor Class: chases the attractor, one step a turn. </summary>
/// $ArtificialIntelligence$ Derived Actor
/// @see Actor
public class SlowEnemyActor : Actor
{
    /// <summary> Default constructor. </summary>
    public SlowEnemyActor()
    {
        type = ActorType.SLOW_ENEMY;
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
        // A record has exactly 4 entries: tag, this actor's type, x and z.
        if (!data[0].Equals("ACTOR") ||
            !data[1].Equals(type.ToString()) ||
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
    /// <param name="attractor"> The attractor position, the player. </param>
    /// <returns> The desired direction. </returns>
    public override MoveDirection GetDesiredMoveDirection(Func<VectorInt2, MoveDirection, Tile> Find, VectorInt2 attractor)
    {
        Tile thisTile = Find(position, MoveDirection.INVALID);
        // Same priority as the patroller: x before z, increasing before decreasing, the first
        // allowed move wins. CanLeave and CanEnter get the side being crossed.
        if (position.x < attractor.x)
        {
            Tile tile = Find(position, MoveDirection.SOUTH_EAST);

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
}
