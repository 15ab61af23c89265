using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base tile holds the grid position, the placed model and separate occupancy flags for the player
/// and for other actors.
/// </summary>
public class Tile {	
	
	//The current type of tile this is
	public TileType type { get; set; }
	protected GameObject obj;
	public static float GROUND_POSITION = 0f;

	protected VectorInt2 position;

	public Tile(){
		type = TileType.EMPTY;
		position.x = 0;
		position.z = 0;
		obj = null;
		actorPresent = false;
		playerPresent = false;
	}

	public GameObject GetMaterial(){
		return obj;
	}

	//Is this tile located at the correct position
	public bool IsAt(int x, int z){
		if (position.x == x && position.z == z) {
			return true;
		}
		return false;
	}

	//Get the position of this tile
	public VectorInt2 GetPosition(){
		return position;
	}

	//Can we enter this tile
	public virtual bool CanEnter(Actor a, MoveDirection dir){
		// The player is never blocked by another actor here; any other actor is blocked only when
		// a non-player already stands on the tile. A null actor may always enter.
		if (a != null) {
			//The player can always enter
			if (a.type == ActorType.PLAYER) {
				return true;
			}
			return !actorPresent;
		}
		return true;
	}

	//Can we leave this tile
	public virtual bool CanLeave(Actor a, MoveDirection dir){
		return true;
	}

	//Load a tile of this type from the passed data information and the passed game object
	//This returns false on failure
	public virtual bool Load(string[] data, GameObject o){
		return false;
	}

	//This is implemented in child classes
	public virtual void Activate(){ }

	//Gets called when a unit second steps on this tile. This is always good
	//For things that need to happen while an actor is one RIGHT-NOW, such as
	//traps.
	public virtual void OnStep(Func<int, int, Tile> Find, Actor actor){
		if (actor != null) {
			if (actor.type == ActorType.PLAYER) {
				playerPresent = true;
			} else {
				actorPresent = true;
			}
		}
	}

	//Gets called when an actor first steps onto the tile. Do not use this for things
	//that need to happen WHILE the actor is on the tile.
	//This is important for things that must happen ONCE, like activation of a switcher
	public virtual void OnStepOnly(Func<int, int, Tile> Find, Actor actor){
		if (actor != null) {
			if (actor.type == ActorType.PLAYER) {
				playerPresent = true;
			} else {
				actorPresent = true;
			}
		}
	}

	//Get the current effect on stepping on this tile as a string
	public virtual string OnStepEffect(Actor actor){
		return string.Empty;
	}		

	//used to track if an actor is present on this tile or not
	protected bool actorPresent;
	//used to track if the player actor is present on this tile or not
	protected bool playerPresent;
	//The teleports sending an actor on right now: none sends it back to one of them, so an actor
	//stepping on one of two teleports that point at each other stays on the other.
	protected static readonly HashSet<Tile> teleportsSending = new HashSet<Tile>();

	//Gets called when an unit leaves the tile. This is always good for general housekeeping.
	//Specifically this is what tracks if an actor is on the tile or not.
	public virtual void OnLeave(Func<int, int, Tile> Find, Actor actor){
		// A null actor clears both flags, which gives a way to reset the tile whatever stood on
		// it.
		if (actor != null) {
			if (actor.type == ActorType.PLAYER) {
				playerPresent = false;
			} else {
				actorPresent = false;
			}
		} else {
			actorPresent = false;
			playerPresent = false;
		}
	}

	//Gets called when an unit leaves the tile. This is always good for general housekeeping.
	//The only activity this should be used for is updating what tile the actor is or isn't on
	public virtual void OnLeaveOnly(Func<int, int, Tile> Find, Actor actor){
		if (actor != null) {
			if (actor.type == ActorType.PLAYER) {
				playerPresent = false;
			} else {
				actorPresent = false;
			}
		} else {
			actorPresent = false;
			playerPresent = false;
		}
	}

	//Does this tile count as a ghost obstacle. This mostly
	//just means if any object is on the tile or not.
	public virtual bool IsGhostObstacle(){
		// Only non-player actors count here; a tile holding just the player is not an obstacle.
		return actorPresent;
	}

	//This allows this tile to be set to active or inactive
	public void SetActive(bool state){
		if (obj != null) {
			obj.SetActive (state);
		}
	}
}
