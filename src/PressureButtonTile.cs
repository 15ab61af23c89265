/*
 * A button that calls Activate on one target tile each time something steps on it and again each
 * time something leaves it. It lowers its tagged parts on press and raises them on release.
 * OnStepEffect reports a LIGHT effect with the target's coordinates for any actor. Because both
 * edges activate the target, a toggling target such as an activable teleport flips on press and
 * flips back on release.
 */
using System;
using UnityEngine;

public class PressureButtonTile : Tile
{
	protected VectorInt2 target;
	protected string effectString;

	public PressureButtonTile()
	{
		this.type = TileType.PRESSURE_BUTTON;
		this.position.x = 0; this.position.z = 0;

		this.actorPresent = false;
		this.playerPresent = false;
		this.obj = null;

		this.effectString = string.Empty;
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.PRESSURE_BUTTON.ToString()) || data.Length != 6)
		{
			return false;
		}

		this.position.x = Convert.ToInt32(data[2]);
		this.position.z = Convert.ToInt32(data[3]);
		this.target.x = Convert.ToInt32(data[4]);
		this.target.z = Convert.ToInt32(data[5]);
		this.obj = o;
		// Built from the raw text fields, so the coordinates appear exactly as written; for
		// example, "TILE PRESSURE_BUTTON 2 3 7 1" gives "LIGHT 7 1".
		this.effectString = ("LIGHT " + data[4] + " " + data[5]);

		if (this.obj != null)
		{
			this.obj.transform.position = new Vector3(this.position.x, Tile.GROUND_POSITION, this.position.z);
		}

		return true;
	}

	public override string OnStepEffect(Actor actor)
	{
		if (actor != null)
		{
			return this.effectString;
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

		// If no tile is found, the press is skipped entirely: no sound, no Activate, and the
		// button is not drawn lowered.
		Tile tile = Find.Invoke(this.target.x, this.target.z);
		if (tile != null)
		{
			SoundEffectsScript.instance.PlaySwitchSound();
			tile.Activate();

			//render the button deactivated
			if (this.obj != null)
			{
				// GetComponentsInChildren includes the root's own Transform and every descendant,
				// so a tagged part at any depth is moved.
				Transform[] childTrans = this.obj.GetComponentsInChildren<Transform>();
				foreach (var t in childTrans)
				{
					if (t.tag == "tile_active_part")
					{
						Vector3 localPos = t.localPosition;
						localPos.y = 0.02f;
						t.localPosition = localPos;
					}
				}
			}
		}
	}

	public override void OnLeave(Func<int, int, Tile> Find, Actor actor)
	{
		if (actor != null)
		{
			if (actor.type == ActorType.PLAYER)
			{
				this.playerPresent = false;
			}
			else
			{
				this.actorPresent = false;
			}
		}
		else
		{
			this.actorPresent = false;
			this.playerPresent = false;
		}

		// Runs on every leave whether or not another actor remains, so each step-and-leave pair
		// activates the target twice.
		Tile tile = Find.Invoke(this.target.x, this.target.z);
		if (tile != null)
		{
			SoundEffectsScript.instance.PlaySwitchSound();
			tile.Activate();

			//render the button activated
			if (this.obj != null)
			{
				Transform[] childTrans = this.obj.GetComponentsInChildren<Transform>();
				foreach (var t in childTrans)
				{
					if (t.tag == "tile_active_part")
					{
						Vector3 localPos = t.localPosition;
						localPos.y = 0.06f;
						t.localPosition = localPos;
					}
				}
			}
		}
	}
}
