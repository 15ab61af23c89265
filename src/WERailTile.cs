/*
 * Rail tile for non-player actors moving along the NORTH_WEST to SOUTH_EAST axis, one actor at a
 * time; the player can never enter it.
 */
using UnityEngine;
using System;

public class WERailTile : Tile {

	public WERailTile() : base(){
		type = TileType.WE_RAIL;
		position.x = 0;
		position.z = 0;
		obj = null;
	}

	public override bool CanEnter(Actor a, MoveDirection dir){
		if (a.type != ActorType.PLAYER) {
			if (dir == MoveDirection.NORTH_WEST || dir == MoveDirection.SOUTH_EAST) {
				return !actorPresent;
			}
		}
		return false;
	}

	/// <summary>
	/// Leaving is held to the same axis for every actor, so an actor cannot turn off the rail.
	/// </summary>
	public override bool CanLeave(Actor a, MoveDirection dir){
		if (dir == MoveDirection.NORTH_WEST || dir == MoveDirection.SOUTH_EAST) {
			return true;
		}
		return false;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.WE_RAIL.ToString ()) || data.Length != 4) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		obj = o;
		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION + 0.45f, position.z + 0.3f);
		}
		return true;
	}
}
