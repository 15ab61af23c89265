/*
 * Rail crossing for non-player actors that can be left in any direction; its model sits raised and
 * shifted 0.3 along x.
 */
using UnityEngine;
using System;

public class CrossRailTile : Tile {

	public CrossRailTile() : base(){
		type = TileType.CROSS_RAIL;
		position.x = 0;
		position.z = 0;
		obj = null;
	}

	/// <summary>
	/// The player is always refused; other actors enter from any direction only while no other
	/// non-player actor occupies it.
	/// </summary>
	public override bool CanEnter(Actor a, MoveDirection dir){
		if (a.type == ActorType.PLAYER) {
			return false;
		}
		return !actorPresent;
	}

	public override bool CanLeave(Actor a, MoveDirection dir){
		return true;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.CROSS_RAIL.ToString ()) || data.Length != 4) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		obj = o;
		if (obj != null) {
			obj.transform.position = new Vector3 (position.x + 0.3f, GROUND_POSITION + 0.45f, position.z);
		}
		return true;
	}
}
