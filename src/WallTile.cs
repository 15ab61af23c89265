/*
 * Solid tile that no actor can enter from any direction and that always counts as a ghost
 * obstacle; Load places its model one unit above ground.
 */
using UnityEngine;
using System;

public class WallTile : Tile {

	public WallTile() : base(){
		type = TileType.WALL;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
	}

	//Is there a wall, no so false can never be entered
	public override bool CanEnter(Actor a, MoveDirection dir){
		return false;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.WALL.ToString ()) || data.Length != 4) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		obj = o;
		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION + 1, position.z);
		}
		return true;
	}

	/// <summary>
	/// Returns true whether or not anything is present, unlike the base, which reports only
	/// actorPresent.
	/// </summary>
	public override bool IsGhostObstacle(){
		return true;
	}												   
}
