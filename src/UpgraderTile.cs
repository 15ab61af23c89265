/*
 * A reusable upgrader. Every OnStepEffect call for an actor that is neither a player nor a fast
 * patrol enemy plays the upgrader sound and returns an UPGRADE effect naming this tile's
 * coordinates. OnStep only records presence.
 */
using System;
using UnityEngine;

public class UpgraderTile : Tile
{
	public UpgraderTile()
	{
		this.type = TileType.UPGRADER;
		this.position.x = 0; this.position.z = 0;
		this.actorPresent = false; this.playerPresent = false;
		this.obj = null;
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.UPGRADER.ToString()) || data.Length != 4)
		{
			return false;
		}

		this.position.x = Convert.ToInt32(data[2]);
		this.position.z = Convert.ToInt32(data[3]);
		this.obj = o;

		if (this.obj != null)
		{
			this.obj.transform.position = new Vector3(this.position.x, Tile.GROUND_POSITION, this.position.z);
		}

		return true;
	}

	public override void OnStep(Func<int, int, Tile> Find, Actor actor)
	{
		if (actor == null)
		{
			return;
		}

		if (actor.type == ActorType.PLAYER)
		{
			this.playerPresent = true;
		}
		else
		{
			this.actorPresent = true;
		}
	}

	public override string OnStepEffect(Actor actor)
	{
		if (actor != null && actor.type != ActorType.PLAYER && actor.type != ActorType.FAST_PATROL_ENEMY)
		{
			SoundEffectsScript.instance.PlayUpgraderSound();
			// Coordinates use int.ToString, so a tile at (4, -2) gives "UPGRADE 4 -2".
			return ("UPGRADE " + this.position.x.ToString() + " " + this.position.z.ToString());
		}

		return string.Empty;
	}
}
