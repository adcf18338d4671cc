/*
 * Base of the tests: a fresh engine with the example's scenes and a temporary data folder for each
 * test. Engine state is static, so tests run one at a time.
 */
using System;
using System.IO;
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

	// What the game logs while act runs.
	protected static string Output(Action act)
	{
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { act(); }
		finally { Console.SetOut(old); }
		return log.ToString();
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(dataDir))
			Directory.Delete(dataDir, true);
	}
}
