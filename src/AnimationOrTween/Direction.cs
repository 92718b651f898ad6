/*
 * Play directions valued -1, 0 and 1, with Toggle as zero.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle,
		Forward
	}
}
