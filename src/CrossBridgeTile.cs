/*
 * Raised crossing tile that only the player may walk onto, from any direction, and that any actor
 * may leave in any direction.
 */
using UnityEngine;
using System;

public class CrossBridgeTile : Tile {

	public CrossBridgeTile() : base(){
		type = TileType.CROSS_BRIDGE;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
	}

	/// <summary>
	/// There is no presence check here, so the player can always enter, and every other actor is
	/// refused.
	/// </summary>
	public override bool CanEnter(Actor a, MoveDirection dir){
		if (a.type == ActorType.PLAYER) {
			return true;
		}
		return false;
	}

	public override bool CanLeave(Actor a, MoveDirection dir){
		return true;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.CROSS_BRIDGE.ToString ()) || data.Length != 4) {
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
