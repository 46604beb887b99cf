using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player for each test: its own prefs file, the loop reset, scene objects built by the test.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string prefsFile;

	protected GameTest()
	{
		prefsFile = Path.Combine(Path.GetTempPath(), "wtd-test-" + Guid.NewGuid().ToString("N") + ".txt");
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefsFile);
		Host.Reset();
	}

	public virtual void Dispose()
	{
		Host.Reset();
		if (File.Exists(prefsFile)) File.Delete(prefsFile);
	}

	/// <summary>Runs frames until the condition holds, failing the test after the given seconds.</summary>
	protected static void Until(Func<bool> condition, float seconds = 30)
	{
		Assert.True(Host.RunUntil(condition, seconds), "timed out");
	}
}
