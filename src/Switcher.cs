using System;
using System.Collections.Generic;
using UnityEngine;

public class Switcher{

	protected int period;
	protected int turnCount;
	protected bool singlePeriod;
	protected bool periodPassed;
	protected List<VectorInt2> targets;

	//Setup this Switcher with sane defaults
	public Switcher(){
		turnCount = 0;
		period = 1;
		singlePeriod = false;
		periodPassed = false;
		targets = new List<VectorInt2>();
	}

	//Setup the Switcher with the passed data. If the data is bad then return false, otherwise
	//return true.
	//data[0] = should always be SWITCHER--this is used by the level manager to indentify valid rules
	//data[1] = SINGLE means that ths switcher's effect will only take-place once
	//data[1] = MULTI means that ths switcher's effect can take-place once every period
	//data[2] = period, it cannot be less than 1
	//data[3] = target x
	//data[4] = target y
	//data[5] = target x
	//data[6] = target y
	//.......(every time you receive a target its two additional number after)...........
	public bool Load(string[] data){
		// Fields must be TAG, mode, period, then x/z pairs, so a valid line has an odd length of
		// at least 5. data[0] is read before the length test, so an empty array throws rather than
		// returning false.
		if (!data [0].Equals ("SWITCHER") || data.Length < 5 || (data.Length % 2) != 1) {
			return false;
		}
		if(!data[1].Equals("SINGLE") && !data[1].Equals("MULTI")){
			return false;
		}
		singlePeriod = data [1].Equals ("SINGLE");
		// A period below 1 is raised to 1 only after the targets are read; a non-numeric period or
		// coordinate throws from Convert instead of returning false.
		period = Convert.ToInt32 (data [2]);
		for (int i = 3; i < data.Length; i += 2) {
			VectorInt2 target;
			target.x = Convert.ToInt32 (data [i]);
			target.z = Convert.ToInt32 (data [i+1]);
			targets.Add(target);
		}
		if(period < 1){
			period = 1;
		}
		return true;
	}

	//Do a turn in this switcher. A delegate to a create a find tile using a position is expected.
	//This funciton can be called every turn or at a set interval based on period time as configure in Load.
	public void DoTurn(Func<int, int, Tile> Find){
		// A SINGLE switcher stops counting after its first firing; a MULTI one resets turnCount to
		// 0 and starts again. With period 3 it fires on calls 3, 6, 9.
		if (!singlePeriod || !periodPassed) {
			turnCount++;
			if (turnCount >= period) {
				turnCount = 0;
				periodPassed = true;
				foreach (VectorInt2 target in targets) {
					// Targets with no tile at their position are skipped. The switch sound plays
					// even when no target tile was found.
					Tile t = Find.Invoke (target.x, target.z);
					if (t != null) {
						t.Activate ();
					}
				}
				SoundEffectsScript.instance.PlaySwitchSound ();
			}
		}
	}

	//If multi period Switcher is used then how many turns remaining to do until the next period.
	public int TurnsRemaining(){
		// A spent SINGLE switcher reports 0. Otherwise this is period minus turns already counted,
		// so just after firing it equals the full period.
		if (singlePeriod && periodPassed) {
			return 0;
		}
		if(period > turnCount){
			return period - turnCount;
		}
		return 0;
	}

	//Is the type of switcher single period or is it multi period
	public bool HasSinglePeriod(){
		return singlePeriod;
	}

	//Get a list of all targets this switcher will activate
	public List<VectorInt2> GetTargets(){
		return targets;
	}
}
