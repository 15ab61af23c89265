using System;
using UnityEngine;

/// <summary> Mirror Enemy Actor Class </summary>
/// $ArtificialIntelligence$ Derived Actor
/// @see Actor
public class MirrorEnemyActor : Actor
{
    /// <summary> Default constructor. </summary>
    public MirrorEnemyActor()
    {
        type = ActorType.MIRROR_ENEMY;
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
        // A mirror record has exactly 4 entries: tag, type, x and z.
        if (!data[0].Equals("ACTOR") ||
            !data[1].Equals(ActorType.MIRROR_ENEMY.ToString()) ||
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
        // It never chooses a move of its own, so any change of position must come from outside
        // this method.
        return MoveDirection.INVALID;
    }
    #endregion

    #region Add
    /// <summary>
    /// Add steps.
    /// </summary>
    public override void AddSteps()
    {
        // One step is counted per call even though the mirror never moves by itself.
        steps++;
    }
    #endregion
}
