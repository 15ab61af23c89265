using UnityEngine;
using System;

//Gives extra steps for the player, gives more than one extra step to minions because minions
//cannot go for as long as the player
public class BoosterTile : Tile {

	/// <summary>
	/// Steps added on each step onto the tile; the level line sets it and the default is 1.
	/// </summary>
	protected int bonus;

	public BoosterTile() : base(){
		type = TileType.BOOSTER;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
		bonus = 1;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.BOOSTER.ToString ()) || data.Length != 5) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);
		bonus = Convert.ToInt32 (data [4]);

		obj = o;
		if(obj != null){
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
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
			// The bonus is applied on every step onto the tile, not only the first, and it is the
			// same value for every actor type.
			actor.UpdateSteps (bonus);
			SoundEffectsScript.instance.PlayBoosterSound ();
		}
	}
}
