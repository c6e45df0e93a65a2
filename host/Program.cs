// The start: plays Unity's part and no more. It builds the main scene in code, runs frames at a fixed
// step and reads the player's presses as text commands, one a line, from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public const float FrameTime = 1f / 60f;

	public static int Main(string[] args)
	{
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

		string dataDir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "save");
		Directory.CreateDirectory(dataDir);
		EngineHost.SetPersistentDataPath(dataDir);

		SceneBuilder.Build(Path.Combine(AppContext.BaseDirectory, "Data"));
		EngineHost.RunFrame(FrameTime);

		var commands = new Commands();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (!commands.Run(line.Trim()))
			{
				return 0;
			}
		}
		commands.Run("quit");
		return 0;
	}
}
