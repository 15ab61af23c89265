using UnityEngine;
using System;

//Displacers when stepped on move an actor their next step is taken along the diration of the arrow
//on the tile. It then flips the arrow 90 degrees clockwise.
public class DisplacerTile : Tile {

	//This tells us direction the arrow points
	protected MoveDirection direction;

	public DisplacerTile() : base(){
		type = TileType.DISPLACER;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
	}

	public override bool CanLeave(Actor a, MoveDirection dir){
		//Always can leave a tile
		return true;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.DISPLACER.ToString ()) || data.Length != 5) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		obj = o;
		// Codes 0 to 3 give NORTH_EAST, SOUTH_EAST, SOUTH_WEST and NORTH_WEST, the same clockwise
		// order the tile turns in. Any other code fails the load.
		switch (Convert.ToInt32 (data [4])) {
		case 0:
			SetDirection (MoveDirection.NORTH_EAST);
			break;
		case 1:
			SetDirection (MoveDirection.SOUTH_EAST);
			break;
		case 2:
			SetDirection (MoveDirection.SOUTH_WEST);
			break;
		case 3:
			SetDirection (MoveDirection.NORTH_WEST);
			break;
		default:
			return false;
		}

		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
		}
		return true;
	}

	private void SetDirection(MoveDirection dir){
		direction = dir;
		// The direction is stored even when there is no model, so the tile still works without
		// one.
		if (obj == null) {
			return;
		}
		//Search for and flip the arrow
		Transform[] transforms = obj.GetComponentsInChildren<Transform> ();
		foreach (Transform t in transforms) {
			if (t.tag == "tile_active_part") {
				Vector3 p = t.localPosition;
				Vector3 r = t.localEulerAngles;
				// NORTH_EAST/SOUTH_WEST shift the arrow along z and face it 90;
				// SOUTH_EAST/NORTH_WEST shift it along x and face it 0.
				switch (dir) {
				case MoveDirection.NORTH_EAST:
					p.x = 0;
					p.z = 0.25f;
					r.y = 90;
					break;
				case MoveDirection.SOUTH_EAST:
					p.x = 0.25f;
					p.z = 0;
					r.y = 0;
					break;
				case MoveDirection.SOUTH_WEST:
					p.x = 0;
					p.z = -0.25f;
					r.y = 90;
					break;
				case MoveDirection.NORTH_WEST:
					p.x = -0.25f;
					p.z = 0;
					r.y = 0;
					break;
				}
				t.localPosition = p;
				t.localEulerAngles = r;
			}
		}
	}

	public override void OnStep(Func<int, int, Tile> Find, Actor actor){
		if (actor != null) {
			VectorInt2 nextPosition = position;
			// The old direction is kept because the push uses it while the arrow is already turned
			// for the next actor.
			MoveDirection dir = direction;
			//flip the tile
			switch (direction) {
			case MoveDirection.NORTH_EAST:
				SetDirection (MoveDirection.SOUTH_EAST);
				nextPosition.x = position.x;
				nextPosition.z = position.z + 1;
				break;
			case MoveDirection.SOUTH_EAST:
				SetDirection (MoveDirection.SOUTH_WEST);
				nextPosition.x = position.x + 1;
				nextPosition.z = position.z;
				break;
			case MoveDirection.SOUTH_WEST:
				SetDirection (MoveDirection.NORTH_WEST);
				nextPosition.x = position.x;
				nextPosition.z = position.z - 1;
				break;
			case MoveDirection.NORTH_WEST:
				SetDirection (MoveDirection.NORTH_EAST);
				nextPosition.x = position.x - 1;
				nextPosition.z = position.z;
				break;
			default:
				return;
			}
			//Get the tile at the next position
			Tile t = Find(nextPosition.x, nextPosition.z);
			// The arrow turns even when the push is refused; the actor then stays here and is
			// recorded on this tile.
			if(t != null && t.CanEnter(actor, dir)){
				SoundEffectsScript.instance.PlayDisplacerSound ();
				//Move
				actor.MoveTo (t.GetPosition ().x, t.GetPosition ().z);
				//Once we have moved we can actually setup this OnStep
				t.OnStep (Find, actor);
			} else {
				if (actor.type == ActorType.PLAYER) {
					playerPresent = true;
				} else {
					actorPresent = true;
				}
			}
		}
	}
}
