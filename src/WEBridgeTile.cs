/*
 * Raised bridge the player can cross only along the NORTH_WEST to SOUTH_EAST axis; other actors
 * are never allowed on.
 */
using UnityEngine;
using System;

public class WEBridgeTile : Tile {
	
	public WEBridgeTile() : base(){
		type = TileType.WE_BRIDGE;
		position.x = 0;
		position.z = 0;
		obj = null;
	}

	/// <summary>
	/// A non-player actor or any other direction falls through to false, for example a player
	/// moving NORTH_EAST.
	/// </summary>
	public override bool CanEnter(Actor a, MoveDirection dir){
		if (a.type == ActorType.PLAYER) {
			if (dir == MoveDirection.NORTH_WEST || dir == MoveDirection.SOUTH_EAST) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Leaving is held to the same axis, so the player cannot turn while on the bridge.
	/// </summary>
	public override bool CanLeave(Actor a, MoveDirection dir){
		if (dir == MoveDirection.NORTH_WEST || dir == MoveDirection.SOUTH_EAST) {
			return true;
		}
		return false;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.WE_BRIDGE.ToString ()) || data.Length != 4) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		obj = o;
		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION + 0.45f, position.z);
		}
		return true;
	}
}
