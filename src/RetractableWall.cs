using UnityEngine;
using System;

/// <summary>
/// Wall that Activate raises or lowers; while raised it blocks entry and counts as an obstacle.
/// </summary>
public class RetractableWall : Tile {

	//True, wall false no wall
	protected bool iswall;

	public RetractableWall() : base(){
		type = TileType.RETRACTABLE_WALL;
		position.x = 0;
		position.z = 0;
		iswall = true;
		actorPresent = false;
		playerPresent = false;
		obj = null;
	}

	//If it is a wall it cannot be entered. If it is not a wall then it
	//can be entered the usual way
	public override bool CanEnter(Actor a, MoveDirection dir){
		if (iswall) {
			return false;
		} else if (a != null) {
			//The player can always enter
			if (a.type == ActorType.PLAYER) {
				return true;
			}
			return !actorPresent;
		}
		// A lowered wall still refuses a null actor, unlike the base rule.
		return false;
	}

	public override bool Load(string[] data, GameObject o){
		//Load the postion
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.RETRACTABLE_WALL.ToString ()) || data.Length != 5) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		//Get if this is a wall or not
		// Only the value 1 starts the wall raised; any other number starts it lowered.
		iswall = (Convert.ToInt32(data [4]) == 1);

		obj = o;
		if (iswall) {
			if (obj) {
				obj.transform.position = new Vector3 (position.x, GROUND_POSITION + 1, position.z);
			}
		} else {
			if (obj) {
				obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
			}
		}
		return true;
	}

	//Retract the wall or add the wall
	//Nothing happens while an actor is present on this tile
	public override void Activate(){
		// An occupied tile ignores activation, so a wall can never rise under a player or actor,
		// and that trigger is simply lost.
		if (!actorPresent && !playerPresent) {
			if (iswall) {
				//Is a wall retract it
				iswall = false;
				if (obj) {
					obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
				}
			} else {
				//Is not a wall expand it
				iswall = true;
				if (obj) {
					obj.transform.position = new Vector3 (position.x, GROUND_POSITION + 1, position.z);
				}
			}
		}
	}

	public override bool IsGhostObstacle(){
		return iswall;
	}
}
