/*
 * Keeps the tutorial manager's PlayerInTurn flag true while a player's collider is inside this
 * trigger and false after it leaves.
 */
using UnityEngine;

public class TutorialTurnTrigger : MonoBehaviour {
    // Use this for initialization
    void Start () {
        
    }

    private void OnTriggerEnter(Collider other) {
        LogicPlayer logicPlayer = null;
        // Only colliders whose parent carries LogicPlayer count, so other objects passing through
        // leave the flag untouched.
        if (other.transform.parent != null)
            logicPlayer = other.transform.parent.GetComponent<LogicPlayer>();

        if (logicPlayer == null)
            return;

        InGameTutorialManager tm = FindObjectOfType(typeof(InGameTutorialManager)) as InGameTutorialManager;
        tm.PlayerInTurn = true;
    }

    private void OnTriggerExit(Collider other) {
        LogicPlayer logicPlayer = null;
        if (other.transform.parent != null)
            logicPlayer = other.transform.parent.GetComponent<LogicPlayer>();

        if (logicPlayer == null)
            return;

        // The manager is looked up again on each exit rather than stored.
        InGameTutorialManager tm = FindObjectOfType(typeof(InGameTutorialManager)) as InGameTutorialManager;
        tm.PlayerInTurn = false;
    }
}
