using System;
using UnityEngine;

/// <summary>
/// Teleport that can be switched on and off. When on, it moves the actor to the target tile and
/// does not record the actor as present here.
/// </summary>
public class ActivableTeleportTile : Tile
{
	protected VectorInt2 target;
	protected string effectString;
	protected bool isActivated;

	public ActivableTeleportTile()
	{
		this.type = TileType.ACTIVABLE_TELEPORT;
		this.position.x = 0; this.position.z = 0;

		this.actorPresent = false;
		this.playerPresent = false;
		this.obj = null;

		this.effectString = string.Empty;
		// Starts on until Load reads the saved state from field 6, where only the value 1 means
		// on.
		this.isActivated = true;
	}

	public override bool CanEnter(Actor a, MoveDirection dir)
	{
		return true;
	}

	public override bool CanLeave(Actor a, MoveDirection dir)
	{
		return true;
	}

	private void SetTeleportState(bool bState)
	{
		this.isActivated = bState;

		for (int i = 0; this.obj != null && i < this.obj.transform.childCount; i++)
		{
			Transform child = this.obj.transform.GetChild(i);
			if (child.tag == "tile_active_part")
			{
				child.gameObject.SetActive(bState);
			}
		}
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.ACTIVABLE_TELEPORT.ToString()) || data.Length != 7)
		{
			return false;
		}

		this.position.x = Convert.ToInt32(data[2]);
		this.position.z = Convert.ToInt32(data[3]);
		this.target.x = Convert.ToInt32(data[4]);
		this.target.z = Convert.ToInt32(data[5]);
		this.isActivated = (Convert.ToInt32(data[6]) == 1);
		this.obj = o;
		// Built from the raw target text, so the effect names the target exactly as the level file
		// wrote it, e.g. "LIGHT 3 7".
		this.effectString = ("LIGHT " + data[4] + " " + data[5]);

		if (this.obj != null)
		{
			this.obj.transform.position = new Vector3(this.position.x, Tile.GROUND_POSITION, this.position.z);
		}

		this.SetTeleportState(this.isActivated);

		return true;
	}

	public override string OnStepEffect(Actor actor)
	{
		if (actor != null && this.isActivated)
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

		// Presence is only tracked while the teleport is off; while it is on, the actor leaves at
		// once.
		if (this.isActivated == false)
		{
			if (actor.type == ActorType.PLAYER)
			{
				this.playerPresent = true;
			}
			else
			{
				this.actorPresent = true;
			}
		}

		Tile tile = Find.Invoke(this.target.x, this.target.z);
		// MoveDirection.INVALID asks whether the target accepts an arrival that is not a walk. If
		// the target refuses, or is a teleport sending the actor now, the actor stays here and is
		// not marked present.
		if (this.isActivated && tile != null && !teleportsSending.Contains(tile) && tile.CanEnter(actor, MoveDirection.INVALID))
		{
			SoundEffectsScript.instance.PlayTeleportSound();
			actor.MoveTo(tile.GetPosition().x, tile.GetPosition().z);
			// OnStep on the target runs its own effects; while it runs, this teleport counts as
			// sending, so a target pointing back here keeps the actor.
			teleportsSending.Add(this);
			tile.OnStep(Find, actor);
			teleportsSending.Remove(this);
		}
	}

	public override void OnLeave(Func<int, int, Tile> Find, Actor actor)
	{
		// Cleared whatever the state, since the actor may have arrived while the teleport was off.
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
	}

	public override void Activate()
	{
		// Each call flips the state, so two activations in the same turn cancel out.
		this.SetTeleportState(!this.isActivated);
	}
}
