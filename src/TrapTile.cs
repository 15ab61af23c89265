using UnityEngine;
using System;

//Stepping on a trap causes some number of steps to be lost.
//Right now the value normaly put in this file should be 1
//because doing anything more than that is extremeley punishing.
public class TrapTile : Tile {

	/// <summary>
	/// Steps taken away per step onto the trap; the level line sets it and the default is 1.
	/// </summary>
	protected int penalty;

	public TrapTile() : base(){
		type = TileType.TRAP;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
		penalty = 1;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.TRAP.ToString ()) || data.Length != 5) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);
		penalty = Convert.ToInt32 (data [4]);

		obj = o;
		if(obj != null){
			obj.transform.position = new Vector3(position.x, GROUND_POSITION, position.z);
		}
		return true;
	}

	public override void OnStep(Func<int, int, Tile> Find, Actor actor){
		if(actor != null){
			if (actor.type == ActorType.PLAYER) {
				playerPresent = true;
			} else {
				actorPresent = true;
			}
			// Traps reuse the teleport sound.
			SoundEffectsScript.instance.PlayTeleportSound ();
			//Ghosts are actually punished more severly by traps.
			if (actor.type == ActorType.FAST_ENEMY || actor.type == ActorType.FAST_PATROL_ENEMY) {
				// Both fast enemy types lose double, so with a penalty of 1 they lose 2 steps.
				actor.UpdateSteps (-penalty * 2);
			} else {
				actor.UpdateSteps (-penalty);
			}
			//Do animations like get the cage up out of the ground so it can be falling down
			if (obj != null) {
				//Make the bars visible and active shift down 0.5 so that placed on top of 0 is directly on top of the floor
				Transform[] transforms = obj.GetComponentsInChildren<Transform> ();
				foreach(Transform t in transforms){
					if (t.tag == "trap_bars") {
						Vector3 p = t.localPosition;
						// Only children tagged trap_bars move: raised to half a unit while
						// occupied, lowered back to ground level in OnLeave.
						p.y = GROUND_POSITION + 0.5f;
						t.localPosition = p;
					}
				}
			}
		}
	}

	public override void OnLeave(Func<int, int, Tile> Find, Actor actor){
		if (actor != null) {
			if (actor.type == ActorType.PLAYER) {
				playerPresent = false;
			} else {
				actorPresent = false;
			}
		}
		// The bars are reset on every leave, even when another actor is still on the trap.
		if(obj != null){
			//Hide, reset, the trap bars
			Transform[] transforms = obj.GetComponentsInChildren<Transform> ();
			foreach(Transform t in transforms){
				if (t.tag == "trap_bars") {
					Vector3 p = t.localPosition;
					p.y = GROUND_POSITION;
					t.localPosition = p;
				}
			}
		}
	}
}
