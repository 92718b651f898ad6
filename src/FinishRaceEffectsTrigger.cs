/*
 * Plays the start grid's finish-race effects when a player whose collider is a direct child of a
 * LogicPlayer enters this trigger with one lap left to finish.
 */
using UnityEngine;

public class FinishRaceEffectsTrigger : MonoBehaviour {
	public StartGrid startGrid;

	void OnTriggerEnter(Collider other){
		LogicPlayer logicPlayer = null;

		if (other.transform.parent != null) {
			logicPlayer = other.transform.parent.GetComponent<LogicPlayer>();
		}

		if (logicPlayer == null) return;

		// With NumLaps 3 this fires when LapsFinished is 2, so the effects play at the start of
		// the final lap.
		if (logicPlayer.LapsFinished == GameSetupInfo.Instance.NumLaps - 1) {
			//Play start grid "finish race" effects
			startGrid.PlayFinishRaceEffects();
		}
	}
}
