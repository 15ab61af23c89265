using UnityEngine;

/// <summary> The player's cube. It has no level record: the START tile places it. </summary>
public class PlayerActor : Actor {

	public PlayerActor() : base(){
		type = ActorType.PLAYER;
	}

	//Only the avatar is taken; the data is not read
	public override bool Load(string[] data, GameObject o){
		obj = o;
		spawn = position;
		return true;
	}
}
