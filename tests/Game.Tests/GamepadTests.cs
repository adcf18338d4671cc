/*
 * Gamepad helpers: the stick dead zone and the OUYA filter for stepped axis readings.
 */
using Xunit;

public class GamepadTests
{
	[Fact]
	public void DeadZoneZeroesSmallInputAndRescalesTheRest()
	{
		Assert.Equal(0f, GamepadUtils.ApplyDeadZone(0.19f));
		Assert.Equal(0.5f, GamepadUtils.ApplyDeadZone(0.6f), 5);
		Assert.Equal(-0.5f, GamepadUtils.ApplyDeadZone(-0.6f), 5);
		Assert.Equal(1f, GamepadUtils.ApplyDeadZone(1f), 5);
	}

	[Fact]
	public void OuyaFilterStretchesASteppedRangeUpToTheNextStep()
	{
		OuyaControllerFilter filter = new OuyaControllerFilter();
		Assert.Equal(0.2f, filter.getFilteredAxisValue(0, 0, 0.2f), 5);
		Assert.Equal(0.5f, filter.getFilteredAxisValue(0, 0, 0.5f), 5);
		// 0.21 joins the 0.2 step, whose top now maps onto the next step.
		Assert.Equal(0.5f, filter.getFilteredAxisValue(0, 0, 0.21f), 4);
		// The negative half and another controller keep their own histories.
		Assert.Equal(-0.21f, filter.getFilteredAxisValue(0, 0, -0.21f), 5);
		Assert.Equal(0.21f, filter.getFilteredAxisValue(1, 0, 0.21f), 5);
	}
}
