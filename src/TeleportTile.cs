using UnityEngine;
using System;

public class TeleportTile : Tile {

	//Where the actor will be transported to
	protected VectorInt2 target;
	//String for off step effect
	protected string effectString;

	public TeleportTile() : base(){
		type = TileType.TELEPORT;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
		effectString = string.Empty;
	}

	/// <summary>
	/// Unlike the base rule, the player is blocked too when another actor is on the pad; player
	/// presence alone never blocks.
	/// </summary>
	public override bool CanEnter(Actor a, MoveDirection dir){
		//If an actor is present you cannot move onto the target
		if (actorPresent) {
			return false;
		}
		return true;
	}

	public override bool CanLeave(Actor a, MoveDirection dir){
		//Can always leave a tile you are on
		return true;
	}

	public override bool Load(string[] data, GameObject o){
		//Check if the data is valid for this tile type
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.TELEPORT.ToString ()) || data.Length != 6) {
			return false;
		}
		//Get the position from data
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		//Get the target position from data
		target.x = Convert.ToInt32 (data [4]);
		target.z = Convert.ToInt32 (data [5]);

		//Use the passed object
		obj = o;

		//Construct the string the player will see when the player is on this tile to tell
		//them about wehere this will teleport them to
		effectString = "LIGHT " + data [4] + " " + data [5];

		//Place this material in the correct position in the world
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
		if(actor != null){
			//If the target tile exists then we can atempt a teleport
			Tile t = Find(target.x, target.z);
			// This tile's flags are not set when the teleport succeeds, since the actor lands
			// elsewhere and the target's OnStep records it there. A target that is itself a
			// teleporter can send the actor on again, but not back to a teleport sending it now.
			if(t != null && !teleportsSending.Contains(t) && t.CanEnter(actor, MoveDirection.INVALID)){
				SoundEffectsScript.instance.PlayTeleportSound ();
				//Move
				actor.MoveTo (t.GetPosition ().x, t.GetPosition ().z);
				//Once we have moved we can actually setup this OnStep
				teleportsSending.Add (this);
				t.OnStep (Find, actor);
				teleportsSending.Remove (this);
			} else {
				//If the target tile cannot be used then we stay like we stepped on ground
				if (actor.type == ActorType.PLAYER) {
					playerPresent = true;
				} else {
					actorPresent = true;
				}
			}
		}
	}	
}
