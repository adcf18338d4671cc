// Stand-in for the Unity engine: the frame's work of animation, sound and particles, and of drawing
// (cameras, then the GUI), which Engine.Step calls at Unity's points of the frame, and the reset of
// their state.
namespace UnityEngine
{
	internal static class Media
	{
		internal static void Tick()
		{
			Animation.Tick(Time.deltaTime);
			AudioSource.Tick(Time.unscaledDeltaTime);
			ParticleSystem.Tick(Time.deltaTime);
		}

		internal static void Render()
		{
			Camera.RenderAll();
			GUI.BeginFrame();
		}

		internal static void Reset()
		{
			Camera.Reset();
			GUI.Reset();
			QualitySettings.Reset();
			Shader.Reset();
			LightmapSettings.Reset();
			RenderSettings.Reset();
			AudioListener.Reset();
		}
	}
}
