using UnityEngine;
using System;

//If a player steps on this tile it completes the level
//sort of like a teleporter but the teleporter has to know
//what level to go to where this just needs to know how to infrom
//the level manager to wrap things up.
public class ExitTile : Tile {

	/// <summary>
	/// Same placement as ground; completing the level is left to whatever checks for the EXIT type.
	/// </summary>
	public ExitTile() : base(){
		type = TileType.EXIT;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.EXIT.ToString ()) || data.Length != 4) {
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
