/*
 * Raised bridge the player can cross only along the NORTH_EAST to SOUTH_WEST axis; all other
 * actors are kept off.
 */
using UnityEngine;
using System;

//Bridge that can be walked along North to South direction.
public class NSBridgeTile : Tile {

	public NSBridgeTile() : base(){
		type = TileType.NS_BRIDGE;
		position.x = 0;
		position.z = 0;
		obj = null;
	}

	/// <summary>
	/// The direction is the move being made, so a player arriving sideways, for example NORTH_WEST,
	/// is refused.
	/// </summary>
	public override bool CanEnter(Actor a, MoveDirection dir){
		if (a.type != ActorType.PLAYER) {
			return false;
		}
		if (dir != MoveDirection.NORTH_EAST && dir != MoveDirection.SOUTH_WEST) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Leaving is held to the same axis, so the player cannot turn while on the bridge.
	/// </summary>
	public override bool CanLeave(Actor a, MoveDirection dir){
		if (dir != MoveDirection.NORTH_EAST && dir != MoveDirection.SOUTH_WEST) {
			return false;
		}
		return true;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.NS_BRIDGE.ToString ()) || data.Length != 4) {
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
