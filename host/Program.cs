// The start: plays the engine player's part (data folder, main scene, frame loop, device input from stdin).
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		string dataDir = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, ".gamedata");
		HostPlayer player = new HostPlayer(dataDir, Console.Out);
		player.Boot();
		if (args.Length > 1 && args[1] == "editor")
			player.OpenEditor();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (!player.Execute(line))
				break;
		}
		player.Quit();
		return 0;
	}
}
