/*
 * A callback that SteppedUpdateManager runs every so many frames.
 */
namespace Stepped
{
	public delegate void SteppedUpdateFunction();
}
