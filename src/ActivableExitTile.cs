/*
 * A ground tile that starts as an activable exit and becomes a plain exit the first time a
 * non-player actor steps on it, tinting its object green. Players who step on it only mark
 * themselves present.
 */
using System;
using UnityEngine;

public class ActivableExitTile : Tile
{
	protected bool alreadyPressed;

	public ActivableExitTile()
	{
		this.type = TileType.ACTIVABLE_EXIT;
		this.position.x = 0; this.position.z = 0;

		this.actorPresent = false;
		this.playerPresent = false;
		this.obj = null;

		this.alreadyPressed = false;
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.ACTIVABLE_EXIT.ToString()) || data.Length != 4)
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

			if (this.alreadyPressed == false)
			{
				this.alreadyPressed = true;
				// Changing type to EXIT is the whole conversion. alreadyPressed limits this and
				// the recolour to a single time, so later non-player actors only set actorPresent.
				this.type = TileType.EXIT;
				Renderer renderer = this.obj != null ? this.obj.GetComponent<Renderer>() : null;
				if (renderer != null)
				{
					renderer.material.color = new Color(0.109f, 0.462f, 0f);
				}
			}
		}
	}
}
