/*
 * A floor tile that collapses after being stepped on. The first step moves it from FG_NORMAL to
 * FG_FALLING. While it is still FG_NORMAL, OnStepEffect returns an ACTIVABLE effect naming its own
 * position. Each later Activate while falling shrinks the object, and on the fourth call the tile
 * either vanishes and becomes impassable, or stays whole for good if anyone stands on it.
 */
using System;
using UnityEngine;

public class FallingGroundTile : Tile
{
	private int iActivationsToFall;

	private State innerState;

	private enum State
	{
		FG_NORMAL,
		FG_FALLING,
		FG_NOT_FALLEN,
		FG_FALLEN
	}

	public FallingGroundTile()
	{
		this.type = TileType.FALLING_GROUND;
		this.position.x = 0; this.position.z = 0;
		this.actorPresent = false; this.playerPresent = false;

		// Decremented by each Activate while falling. Values 4, 3 and 2 shrink the object and 1
		// decides the outcome; nothing lower occurs because the state then leaves FG_FALLING.
		this.iActivationsToFall = 5;
		this.innerState = State.FG_NORMAL;
		this.obj = null;
	}

	public override bool CanEnter(Actor a, MoveDirection dir)
	{
		if (a != null)
		{
			if (this.innerState == State.FG_FALLEN)
			{
				return false;
			}

			// Only one non-player actor at a time may stand here. Players are never blocked by
			// this, and a null actor is always allowed.
			if (a.type != ActorType.PLAYER && this.actorPresent == true)
			{
				return false;
			}
		}

		return true;
	}

	public override bool Load(string[] data, GameObject o)
	{
		if (!data[0].Equals("TILE") || !data[1].Equals(TileType.FALLING_GROUND.ToString()) || data.Length != 4)
		{
			return false;
		}

		this.position.x = Convert.ToInt32(data[2]);
		this.position.z = Convert.ToInt32(data[3]);
		this.obj = o;
		if (this.obj != null)
		{
			// Sits 0.45 above the ground height the other tiles use.
			this.obj.transform.position = new Vector3(this.position.x, 0.45f + Tile.GROUND_POSITION, this.position.z);
		}

		return true;
	}

	public override void Activate()
	{
		if (this.innerState == State.FG_FALLING)
		{
			this.iActivationsToFall--;
			switch (this.iActivationsToFall)
			{
				case 4:
					this.obj.transform.localScale = new Vector3(0.95f, 0.05f, 0.95f);
					break;
				case 3:
					this.obj.transform.localScale = new Vector3(0.8f, 0.05f, 0.8f);
					break;
				case 2:
					this.obj.transform.localScale = new Vector3(0.6f, 0.05f, 0.6f);
					break;
				case 1:
					// The floor only disappears when empty; otherwise it is restored to full
					// width, and FG_NOT_FALLEN stops any further Activate from changing it.
					if (this.actorPresent == false && this.playerPresent == false)
					{
						this.obj.SetActive(false);
						this.innerState = State.FG_FALLEN;
					}
					else
					{
						this.obj.transform.localScale = new Vector3(1.0f, 0.05f, 1.0f);
						this.innerState = State.FG_NOT_FALLEN;
					}
					break;
			}
		}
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

		if (this.innerState == State.FG_NORMAL)
		{
			this.innerState = State.FG_FALLING;
			SoundEffectsScript.instance.PlayFallingGroundSound();
		}
	}

	public override string OnStepEffect(Actor actor)
	{
		if (actor != null && this.innerState == State.FG_NORMAL)
		{
			return ("ACTIVABLE " + this.position.x.ToString() + " " + this.position.z.ToString());
		}

		return string.Empty;
	}
}
