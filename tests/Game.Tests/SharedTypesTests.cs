/*
 * Checks two shared helpers inside GameRun.Fresh. Settings reads the shipped file and returns the
 * caller's default for missing or unreadable keys, and SetBool changes a value for later reads.
 * Notify prints to Console.Error with its name in brackets and drops messages below its CurLevel.
 */
using System;
using System.IO;
using Xunit;

public class SharedTypesTests
{
	[Fact]
	public void SettingsReadTheShippedFileWithDefaultsForMissingOrUnreadableKeys()
	{
		GameRun.Fresh(() =>
		{
			Assert.Equal("google", Settings.GetString("android-store", "amazon"));
			Assert.Equal("none", Settings.GetString("no-such-key", "none"));
			Assert.False(Settings.GetBool("skipIAPCheck", true));
			Assert.True(Settings.GetBool("bundle-version", true));
			Settings.SetBool("skipIAPCheck", true);
			Assert.True(Settings.GetBool("skipIAPCheck", false));
		});
	}

	[Fact]
	public void NotifyDropsMessagesBelowItsLevel()
	{
		GameRun.Fresh(() =>
		{
			TextWriter saved = Console.Error;
			StringWriter log = new StringWriter();
			// Console.Error is captured here and restored in finally even if a call throws.
			Console.SetError(log);
			try
			{
				Notify notify = new Notify("Probe");
				// With the level at WARNING, Info is dropped and Warning is printed.
				notify.CurLevel = Notify.LEVEL.WARNING;
				notify.Info("quiet");
				notify.Warning("loud");
			}
			finally
			{
				Console.SetError(saved);
			}
			Assert.DoesNotContain("quiet", log.ToString());
			Assert.Contains("[Probe] loud", log.ToString());
		});
	}
}
