/*
 * A one-time upgrader. While unused, OnStepEffect returns an UPGRADE effect with the tile's own
 * coordinates and plays the upgrader sound, but only for actors that are neither players nor fast
 * patrol enemies. The first OnStep by any actor, a player included, uses it up and hides its
 * tagged parts, so a player arriving first leaves nothing to upgrade.
 */
using System;
using UnityEngine;

public class SingleUpgraderTile : Tile
{
	protected bool alreadyPressed;

	public SingleUpgraderTile()
	{
		this.type = TileType.SINGLE_UPGRADER;
		this.position.x = 0; this.position.z = 0;
		this.actorPresent = false; this.playerPresent = false;
		this.obj = null;

		this.alreadyPressed = false;
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.SINGLE_UPGRADER.ToString()) || data.Length != 4)
		{
			return false;
		}

		this.position.x = Convert.ToInt32(data[2]);
		this.position.z = Convert.ToInt32(data[3]);
		this.obj = o;
		this.alreadyPressed = false;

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

		if (this.alreadyPressed == false)
		{
			this.alreadyPressed = true;

			//hide the deactivated hull
			for (int i = 0; this.obj != null && i < this.obj.transform.childCount; i++)
			{
				Transform child = this.obj.transform.GetChild(i);
				if (child.tag == "tile_active_part")
				{
					child.gameObject.SetActive(false);
				}
			}
		}
	}

	public override string OnStepEffect(Actor actor)
	{
		// The sound plays here rather than in OnStep, so it plays on every call made while these
		// conditions hold, including repeated calls before the tile is used.
		if (this.alreadyPressed == false && actor != null && actor.type != ActorType.PLAYER && actor.type != ActorType.FAST_PATROL_ENEMY)
		{
			SoundEffectsScript.instance.PlayUpgraderSound();
			return ("UPGRADE " + this.position.x.ToString() + " " + this.position.z.ToString());
		}

		return string.Empty;
	}
}
