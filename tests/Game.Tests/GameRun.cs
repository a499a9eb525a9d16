// Test helper: boots the game as the start does (host player, main scene, server stand-in) in a fresh data
// folder and runs input lines through it. Each test body runs in its own copy of the game's assemblies
// (GameRun.Fresh), so the game's static singletons start anew, as in a new process.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
	public readonly string DataDir;
	public readonly StringWriter Output = new StringWriter();
	public HostPlayer Player;

	readonly bool ownsDir;

	public GameRun() : this(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")), Server)
	{
		ownsDir = true;
	}

	// Boots on a data folder the caller keeps (a restart), against the given server (a stopped one: offline).
	public GameRun(string dataDir, ServerStandIn server)
	{
		DataDir = dataDir;
		Player = new HostPlayer(DataDir, Output);
		Player.Boot(server);
	}

	// Drops a stopped shared server; the next use of Server starts a new one.
	public static void RestartServer()
	{
		lock (typeof(ServerStandIn))
		{
			Server.Stop();
			AppDomain.CurrentDomain.SetData("server-stand-in", null);
		}
	}

	// One server stand-in for the whole test run, shared by every fresh copy of the game.
	public static ServerStandIn Server
	{
		get
		{
			lock (typeof(ServerStandIn))
			{
				ServerStandIn server = AppDomain.CurrentDomain.GetData("server-stand-in") as ServerStandIn;
				if (server == null)
				{
					server = ServerStandIn.Start(HostPlayer.ServerPort);
					AppDomain.CurrentDomain.SetData("server-stand-in", server);
				}
				return server;
			}
		}
	}

	public GameRun Run(params string[] lines)
	{
		foreach (string line in lines)
			Player.Execute(line);
		return this;
	}

	public string Look()
	{
		Output.GetStringBuilder().Clear();
		Player.Look();
		return Output.ToString();
	}

	public void Dispose()
	{
		Player.Quit();
		if (ownsDir)
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
	}

	// Runs a test body (a lambda that captures nothing) in a fresh copy of the game's assemblies.
	public static void Fresh(Action body)
	{
		Assembly copy = new FreshCopy().LoadFromAssemblyPath(typeof(GameRun).Assembly.Location);
		MethodBase method = copy.ManifestModule.ResolveMethod(body.Method.MetadataToken);
		object target = method.IsStatic ? null : RuntimeHelpers.GetUninitializedObject(method.DeclaringType);
		try
		{
			method.Invoke(target, null);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}

	sealed class FreshCopy : AssemblyLoadContext
	{
		static readonly string[] own = { "Game", "Plugins", "UnityEngine", "Host", "Game.Tests" };

		protected override Assembly Load(AssemblyName name)
		{
			if (Array.IndexOf(own, name.Name) < 0)
				return null;
			return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
		}
	}
}
