/*
 * A one-time rewind tile. OnStepEffect returns REWIND only to a player while the tile is unused,
 * and the first step by any actor uses it up and hides its tagged parts. So a non-player stepping
 * on it first consumes it with no rewind, and the tick sound plays only when a player uses it.
 */
using System;
using UnityEngine;

public class SingleRewindTile : Tile
{
	protected bool alreadyPressed;

	public SingleRewindTile()
	{
		this.type = TileType.SINGLE_REWIND;
		this.position.x = 0; this.position.z = 0;
		this.actorPresent = false; this.playerPresent = false;
		this.obj = null;

		this.alreadyPressed = false;
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.SINGLE_REWIND.ToString()) || data.Length != 4)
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

	public override string OnStepEffect(Actor actor)
	{
		if (this.alreadyPressed == false && actor != null && actor.type == ActorType.PLAYER)
		{
			return "REWIND";
		}

		return string.Empty;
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

		// Any actor type consumes the tile, unlike the effect, which is offered only to players.
		if (this.alreadyPressed == false)
		{
			this.alreadyPressed = true;

			if (actor.type == ActorType.PLAYER)
			{
				SoundEffectsScript.instance.PlayTickSound();
			}

			//hide the deactivated hull
			if (this.obj != null)
			{
				// Only direct children are checked, not deeper descendants.
				for (int i = 0; i < this.obj.transform.childCount; i++)
				{
					Transform child = this.obj.transform.GetChild(i);
					if (child.tag == "tile_active_part")
					{
						child.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
