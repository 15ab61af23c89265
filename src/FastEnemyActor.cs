/// <summary> Fast Enemy Actor Class: chases like the slow enemy, two steps a turn. </summary>
/// $ArtificialIntelligence$ Derived SlowEnemyActor
/// @see SlowEnemyActor
public class FastEnemyActor : SlowEnemyActor
{
    /// <summary> Default constructor. </summary>
    public FastEnemyActor()
    {
        type = ActorType.FAST_ENEMY;
    }

    #region Get Steps Per Turn
    /// <summary>
    /// Get the number of steps per turn.
    /// </summary>
    /// <returns> The step per turn. </returns>
    public override int GetStepsPerTurn()
    {
        return 2;
    }
    #endregion
}
