/*
 * The frame pass a stepped callback runs in.
 */
namespace Stepped
{
	public enum UpdateType
	{
		Update,
		LateUpdate
	}
}
