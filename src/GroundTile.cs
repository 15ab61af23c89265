/*
 * Plain walkable tile that keeps the base class rules for entering and stepping; Load only reads a
 * four-token line, TILE GROUND x z, and places the model at ground height.
 */
using UnityEngine;
using System;

public class GroundTile : Tile {
	
	public GroundTile() : base(){
		type = TileType.GROUND;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.GROUND.ToString ()) || data.Length != 4) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		obj = o;
		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
		}
		return true;
	}
}
