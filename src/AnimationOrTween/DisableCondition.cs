/*
 * Disable rules valued -1, 0 and 1, with DoDoNotDisable as zero.
 */
namespace AnimationOrTween
{
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable,
		DisableAfterForward
	}
}
