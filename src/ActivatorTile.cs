/*
 * Floor switch that, on every actor step, finds one target tile through the Find delegate and
 * calls its Activate, with no limit on repeats. Load sets the position and target; OnStepEffect
 * reports that target as a LIGHT string.
 */
using UnityEngine;
using System;

public class ActivatorTile : Tile {

	//Where the target tile is
	protected VectorInt2 target;

	//String for off step effect
	protected string effectString;

	public ActivatorTile() : base(){
		type = TileType.ACTIVATOR;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
		effectString = string.Empty;
	}

	//Load the tile using data
	public override bool Load(string[] data, GameObject o){
		// Expects exactly six tokens: TILE ACTIVATOR x z targetX targetZ.
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.ACTIVATOR.ToString ()) || data.Length != 6) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);
		target.x = Convert.ToInt32 (data [4]);
		target.z = Convert.ToInt32 (data [5]);

		obj = o;
		// Built from the raw tokens, so target 3 7 gives "LIGHT 3 7".
		effectString = "LIGHT " + data [4] + " " + data [5];

		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
		}
		return true;
	}

	//Get the effect as a string
	public override string OnStepEffect(Actor actor){
		if (actor != null) {
			return effectString;
		}
		return string.Empty;
	}

	public override void OnStep(Func<int, int, Tile> Find, Actor actor){
		if (actor != null) {
			if (actor.type == ActorType.PLAYER) {
				playerPresent = true;
			} else {
				actorPresent = true;
			}
			//Get the tile at the target position
			Tile t = Find(target.x, target.z);
			// A missing target leaves only the presence flag set, with no sound or activation.
			if (t != null) {
				SoundEffectsScript.instance.PlaySwitchSound ();
				t.Activate ();
				if (obj != null) {
					//Flip the tiles rotation
					Transform[] transforms = obj.GetComponentsInChildren<Transform> ();
					foreach (Transform tran in transforms) {
						if (tran.tag == "tile_active_part") {
							Vector3 p = tran.localEulerAngles;
							// Negating z toggles the part between two tilts on each step, for
							// example 30 to -30 and back.
							p.z = -p.z;
							tran.localEulerAngles = p;
						}
					}
				}
			}
		}
	}
}
