/*
 * Marks a trigger volume with reverb fade times, and checks at Start that its collider is a
 * trigger.
 */
using UnityEngine;

public class ReverbZone : MonoBehaviour
{
	public float fadeInTime = 0.25f;
	public float fadeOutTime = 0.5f;

	void Start () {
		DebugUtils.Assert(collider != null && collider.isTrigger,
						  "Reverb zones can only be associated with triggers, not normal collision volumes");	
	}
}
