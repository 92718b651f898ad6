/*
 * Reports a player reaching this checkpoint to the scene's InGameTutorialManager once, then
 * deactivates itself.
 */
using UnityEngine;

public class TutorialCheckpoint : MonoBehaviour {
    public InGameTutorialState tutorialState;

    // Use this for initialization
    void Start () {

    }

    private void OnTriggerEnter(Collider other) {
        LogicPlayer logicPlayer = null;
        // Only colliders whose parent carries LogicPlayer count.
        if (other.transform.parent != null)
            logicPlayer = other.transform.parent.GetComponent<LogicPlayer>();

        if (logicPlayer == null)
            return;
        
        InGameTutorialManager tm = FindObjectOfType(typeof(InGameTutorialManager)) as InGameTutorialManager;
        tm.PlayerReachedCheckpoint(this);

        // Disable
        gameObject.SetActive(false);
    }

}
