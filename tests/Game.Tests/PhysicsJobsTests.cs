/*
 * Jobs that rest on the engine's physics: a prop clamped up to the ceiling by a ray, and a trigger
 * zone that tracks what walks into it.
 */
using UnityEngine;
using Xunit;

public class PhysicsJobsTests : EngineTest
{
	/// <summary>
	/// Builds a named object with a BoxCollider of the given size on the given layer, and returns
	/// it so a test can set more on it, such as making the collider a trigger.
	/// </summary>
	static GameObject Box(string name, Vector3 position, Vector3 size, int layer)
	{
		GameObject box = new GameObject(name, typeof(BoxCollider));
		box.layer = layer;
		box.transform.position = position;
		box.GetComponent<BoxCollider>().size = size;
		return box;
	}

	/// <summary>
	/// Passes when the two vectors lie within 1e-3 of each other. On failure the message shows both
	/// vectors.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void ClampToCeilingMovesUpToTheNearestWorldColliderAbove()
	{
		Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f), LayerPresets.World);
		// The ceiling's box spans y 3.5 to 4.5 and x and z from -2 to 2. The lamp at (0.5, 1, -1)
		// lies under it, so its nearest world collider above is the ceiling's underside at 3.5,
		// not the roof's at 8.5. The expected 3.5 also shows that the Prop-layer crate at y 2 does
		// not stop it.
		Box("Ceiling", new Vector3(0f, 4f, 0f), new Vector3(4f, 1f, 4f), LayerPresets.World);
		Box("Roof", new Vector3(0f, 9f, 0f), new Vector3(20f, 1f, 20f), LayerPresets.World);
		Box("Crate", new Vector3(0f, 2f, 0f), Vector3.one, LayerPresets.Prop);
		GameObject lamp = new GameObject("Lamp", typeof(ClampToCeiling));
		lamp.transform.position = new Vector3(0.5f, 1f, -1f);
		GameObject outside = new GameObject("Outside", typeof(ClampToCeiling));
		// At x 30 the object is beyond the 20-wide roof and floor, which span x -10 to 10, so
		// nothing is above it and it must stay where it is.
		outside.transform.position = new Vector3(30f, 1f, 0f);

		Engine.Run(1);

		Near(new Vector3(0.5f, 3.5f, -1f), lamp.transform.position);
		Near(new Vector3(30f, 1f, 0f), outside.transform.position);
	}

	[Fact]
	public void TriggerTrackerTracksWhatWalksInAndOut()
	{
		GameObject zone = Box("Zone", new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f), LayerPresets.World);
		// The zone spans x -1 to 1 and y 0 to 2, and only a trigger collider reports enter and
		// exit instead of blocking the body.
		zone.GetComponent<BoxCollider>().isTrigger = true;
		TriggerTracker tracker = zone.AddComponent<TriggerTracker>();
		int entered = 0, left = 0;
		tracker.onTriggerEnter = c => entered++;
		tracker.onTriggerExit = c => left++;
		GameObject player = new GameObject("Player", typeof(CharacterController));
		player.transform.position = new Vector3(5f, 1f, 0f);
		CharacterController body = player.GetComponent<CharacterController>();
		// The player starts at x 5, outside the zone, so after two frames nothing is touching it.
		Engine.Run(2);
		Assert.Empty(tracker.touchingColliders);

		// Moving 5 to the left puts the body at x 0, inside the zone.
		body.Move(new Vector3(-5f, 0f, 0f));
		Engine.Run(3);
		Near(new Vector3(0f, 1f, 0f), player.transform.position);
		// Assert.Single returns the one collider, and Assert.Same checks that it is the
		// CharacterController itself.
		Assert.Same(body, Assert.Single(tracker.touchingColliders));
		Assert.Equal(1, entered);

		body.Move(new Vector3(5f, 0f, 0f));
		Engine.Run(1);
		Assert.Empty(tracker.touchingColliders);
		Assert.Equal(1, left);

		// as in Unity 4, one that is switched off inside never leaves; a level restart clears it
		body.Move(new Vector3(-5f, 0f, 0f));
		Engine.Run(1);
		// The body is switched off while inside, and the exit count stays at 1.
		player.SetActive(false);
		Engine.Run(1);
		Assert.Equal(1, left);
		Assert.Single(tracker.touchingColliders);
		// The restart message is sent straight to the zone's object, and afterwards the list is
		// empty.
		zone.SendMessage("OnRestartLevel");
		Assert.Empty(tracker.touchingColliders);
	}
}
