/*
 * A one-time booster. The first actor to step on it, player or not, receives UpdateSteps with the
 * loaded bonus, and the tile's tagged parts are hidden. Later steps only record presence.
 */
using System;
using UnityEngine;

public class SingleBoosterTile : Tile
{
	protected bool alreadyPressed;
	protected int bonus;

	public SingleBoosterTile()
	{
		this.type = TileType.SINGLE_BOOSTER;
		this.position.x = 0; this.position.z = 0;
		this.actorPresent = false; this.playerPresent = false;
		this.obj = null;

		this.bonus = 1;
		this.alreadyPressed = false;
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.SINGLE_BOOSTER.ToString()) || data.Length != 5)
		{
			return false;
		}

		this.position.x = Convert.ToInt32(data[2]);
		this.position.z = Convert.ToInt32(data[3]);
		// The fifth field is the bonus. The constructor's default of 1 remains only if Load is not
		// called or rejects the data.
		this.bonus = Convert.ToInt32(data[4]);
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
			actor.UpdateSteps(this.bonus);
			SoundEffectsScript.instance.PlayBoosterSound();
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
}
