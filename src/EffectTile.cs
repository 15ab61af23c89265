using UnityEngine;
using System;

//This tile causes effects to display on strike without any consequence. This is very useful
//for tutorial levels to give instructions.
public class EffectTile : Tile {

	//The data string to use
	private string effectString;

	public EffectTile() : base(){
		type = TileType.EFFECT;
		position.x = 0;
		position.z = 0;
		actorPresent = false;
		playerPresent = false;
		obj = null;
		effectString = string.Empty;
	}

	public override bool Load(string[] data, GameObject o){
		if (!data [0].Equals ("TILE") || !data [1].Equals (TileType.EFFECT.ToString ()) || data.Length < 5) {
			return false;
		}
		position.x = Convert.ToInt32 (data [2]);
		position.z = Convert.ToInt32 (data [3]);

		obj = o;
		//Data can contain spaces, this is why it spereates strings by ' ' characters instead of
		//treating them as terminators like the normal functions nice
		effectString = data [4];
		for (int i = 5; i < data.Length; ++i) {
			effectString += " " + data [i];
		}

		if (obj != null) {
			obj.transform.position = new Vector3 (position.x, GROUND_POSITION, position.z);
		}
		return true;
	}

	public override string OnStepEffect(Actor actor){
		// Only the player sees the message. A null actor throws here, unlike the other tiles,
		// which return empty.
		if (actor.type == ActorType.PLAYER) {
			return effectString;
		}
		return string.Empty;
	}
}
