using UnityEngine;
using System;

/// <summary>
/// One-shot: only the first step activates the target, and OnStepEffect goes blank after that.
/// </summary>
public class ButtonTile : Tile {

	//Where the target tile is
	protected VectorInt2 target;
	//Can this button still be used
	protected bool alreadyPressed;

	//String for off step effect
	protected string effectString;

	public ButtonTile() : base(){
		type = TileType.BUTTON;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
		alreadyPressed = false;
		effectString = string.Empty;
	}

	//Load the tile using data
	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.BUTTON.ToString ()) || data.Length != 6) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);
		target.x = Convert.ToInt32 (data [4]);
		target.z = Convert.ToInt32 (data [5]);

		obj = o;
		alreadyPressed = false;
		effectString = "LIGHT " + data [4] + " " + data [5];

		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
		}
		return true;
	}

	//Get the effect as a string
	public override string OnStepEffect(Actor actor){
		if (! alreadyPressed && actor != null) {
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
			//If this button has not already been pressed then press it and activate the target
			if (!alreadyPressed) {
				// Marked as used before the lookup, so a missing target still uses up the button,
				// with no sound and no visual change.
				alreadyPressed = true;
				//Get the tile at the target position
				Tile t = Find(target.x, target.z);
				if (t != null) {
					SoundEffectsScript.instance.PlayButtonSound ();
					t.Activate ();
					//Display the button being pushed
					if (obj != null) {
						Transform[] transforms = obj.GetComponentsInChildren<Transform> ();
						foreach (Transform tran in transforms) {
							if (tran.tag == "tile_active_part") {
								Vector3 p = tran.localPosition;
								// The part sinks 0.05 units just once, since this branch can never
								// run again.
								p.y -= 0.05f;
								tran.localPosition = p;
							}
						}
					}
				}
			}
		}
	}
}
