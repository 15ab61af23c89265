using UnityEngine;
using System;

/// <summary>
/// Base actor holds the grid position, the spawn point, the placed avatar and the steps left in
/// the current turn. The player and every enemy derive from it.
/// </summary>
public class Actor {

	//The current type of actor this is
	public ActorType type;
	protected GameObject obj;
	protected VectorInt2 position;
	//Where the actor was loaded, the place a rewind puts it back to
	protected VectorInt2 spawn;
	//Steps left in this turn; a trap may take it below zero, so the actor sits out turns
	protected int steps;

	//Height of the actors over the tiles and the offset of an avatar from its grid square
	public static float GROUND_POSITION = 0.5f;
	public static float POSITION_OFFSET_X = 0f;
	public static float POSITION_OFFSET_Z = 0f;

	public Actor(){
		type = ActorType.INVALID;
		position.x = 0;
		position.z = 0;
		spawn = position;
		obj = null;
		steps = 0;
	}

	//Load an actor of this type from the passed data information and the passed game object
	//This returns false on failure
	public virtual bool Load(string[] data, GameObject o){
		return false;
	}

	//The direction the actor wants to go this step, INVALID to stay
	public virtual MoveDirection GetDesiredMoveDirection(Func<VectorInt2, MoveDirection, Tile> Find, VectorInt2 attractor){
		return MoveDirection.INVALID;
	}

	//Give the actor the steps of a new turn
	public virtual void AddSteps(){
		steps += GetStepsPerTurn();
	}

	public virtual int GetStepsPerTurn(){
		return 1;
	}

	//Spend one step, false when none is left
	public bool DoStep(){
		if (steps > 0) {
			steps--;
			return true;
		}
		return false;
	}

	public bool CanMove(){
		return steps > 0;
	}

	public void ResetSteps(){
		steps = 0;
	}

	//Boosters add steps, traps take them away
	public void UpdateSteps(int count){
		steps += count;
	}

	//Moves the grid position only; the caller animates the avatar
	public void Move(MoveDirection dir){
		switch (dir) {
		case MoveDirection.NORTH_EAST:
			position.z++;
			break;
		case MoveDirection.SOUTH_EAST:
			position.x++;
			break;
		case MoveDirection.SOUTH_WEST:
			position.z--;
			break;
		case MoveDirection.NORTH_WEST:
			position.x--;
			break;
		}
	}

	//Puts the actor and its avatar on the square at once
	public void MoveTo(int x, int z){
		position.x = x;
		position.z = z;
		if (obj != null) {
			obj.transform.position = new Vector3(x + POSITION_OFFSET_X, GROUND_POSITION, z + POSITION_OFFSET_Z);
		}
	}

	public void Respawn(){
		MoveTo(spawn.x, spawn.z);
	}

	public VectorInt2 GetPosition(){
		return position;
	}

	public GameObject GetAvatar(){
		return obj;
	}

	public Vector3 GetAvatarPosition(){
		if (obj != null) {
			return obj.transform.position;
		}
		return new Vector3(position.x + POSITION_OFFSET_X, GROUND_POSITION, position.z + POSITION_OFFSET_Z);
	}

	public void SetActive(bool state){
		if (obj != null) {
			obj.SetActive(state);
		}
	}
}
