/*
 * Base of the tests: a fresh engine with the example's scenes and a temporary data folder for each
 * test. Engine state is static, so tests run one at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		Engine.Reset();
		Scenes.Register();
	}

	// Steps until the condition holds, at most max frames.
	protected static bool RunUntil(Func<bool> condition, int max = 600)
	{
		for (int i = 0; i < max && !condition(); i++)
			Engine.Step();
		return condition();
	}

	// Taps each key in turn: held for one frame, then ten frames for the menus to answer.
	protected static void Tap(params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			Engine.SetKey(key, true);
			Engine.Step();
			Engine.SetKey(key, false);
			Engine.Run(10);
		}
	}

	// A TCP port that nothing listens on now.
	protected static int FreePort()
	{
		TcpListener socket = new TcpListener(IPAddress.Loopback, 0);
		socket.Start();
		int port = ((IPEndPoint)socket.LocalEndpoint).Port;
		socket.Stop();
		return port;
	}

	// What the engine and the game log to standard output while act runs.
	protected static string Output(Action act)
	{
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { act(); }
		finally { Console.SetOut(old); }
		return log.ToString();
	}

	// Presses the pointer on the first control on screen labelled label, drags it by (dx, dy)
	// pixels, holds it there for the frames and releases it.
	protected static void Press(string label, float dx = 0f, float dy = 0f, int frames = 1)
	{
		Vector3 at = UIManager.ScreenPointOf(label).Value;
		Engine.SetMousePosition(at);
		Engine.SetMouseButton(0, true);
		Engine.Step();
		Engine.SetMousePosition(at + new Vector3(dx, dy, 0f));
		Engine.Run(frames);
		Engine.SetMouseButton(0, false);
		Engine.Step();
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(dataDir))
			Directory.Delete(dataDir, true);
	}
}
