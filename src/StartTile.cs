using UnityEngine;
using System;

//This tile is basically a ground tile. Some levels have their start tile by one where the
//player starting spot is current located as they load things in. This allows them to load the game tiles
//first then show the player as being on this tile.
public class StartTile : Tile {

	/// <summary>
	/// Laid out like ground at floor level; only its type marks it as the start.
	/// </summary>
	public StartTile() : base(){
		type = TileType.START;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.START.ToString ()) || data.Length != 4) {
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
