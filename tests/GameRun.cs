// Runs the built start as its own process, as a player would: a fresh save folder unless one is
// given, the commands typed on standard input, and what it prints and saves handed back.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public sealed class GameRun
{
	public string Output;
	public string Log;
	public int ExitCode;
	public string SaveDir;

	public static string NewSaveDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Starts the game, types the lines (a line "sleep N" waits until the game has taken every
	/// line before it, then N real seconds), and waits for it to end.</summary>
	public static GameRun StartIn(string saveDir, params string[] lines)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
		};
		info.Environment["GAME_DATA_DIR"] = saveDir;
		using (var process = Process.Start(info))
		{
			var output = new StringBuilder();
			process.OutputDataReceived += (sender, e) =>
			{
				lock (output)
				{
					output.Append(e.Data == null || e.Data.StartsWith("unknown command: sync") ? "" : e.Data + "\n");
					if (e.Data != null && e.Data.StartsWith("unknown command: sync"))
					{
						Monitor.PulseAll(output);
					}
				}
			};
			process.BeginOutputReadLine();
			Task<string> log = process.StandardError.ReadToEndAsync();
			int syncs = 0;
			foreach (string line in lines)
			{
				if (line.StartsWith("sleep "))
				{
					// An unknown command comes back as a line once the game has reached it.
					lock (output)
					{
						process.StandardInput.WriteLine("sync" + ++syncs);
						process.StandardInput.Flush();
						Monitor.Wait(output, 60000);
					}
					Thread.Sleep((int)(double.Parse(line.Substring(6)) * 1000));
					continue;
				}
				process.StandardInput.WriteLine(line);
			}
			process.StandardInput.Close();
			if (!process.WaitForExit(120000))
			{
				process.Kill();
			}
			process.WaitForExit();
			return new GameRun { Output = output.ToString(), Log = log.Result, ExitCode = process.ExitCode, SaveDir = saveDir };
		}
	}

	/// <summary>A save folder holding a new game with the tutorial skipped and some of its saved values
	/// ("KEY=VALUE") as a game played that far would have saved them.</summary>
	public static string SavedGame(params string[] values)
	{
		string dir = NewSaveDir();
		StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", "quit");
		foreach (string value in values)
		{
			EditSave(dir, value.Split('=')[0], old => value.Split('=')[1]);
		}
		return dir;
	}

	/// <summary>Changes one saved value of the save in the folder.</summary>
	public static void EditSave(string dir, string key, Func<string, string> edit)
	{
		string file = Path.Combine(dir, "last_state.txt");
		var state = JsonNode.Parse(File.ReadAllText(file));
		int index = state["_keys"].AsArray().Select(k => (string)k).ToList().IndexOf(key);
		state["_values"][index] = edit((string)state["_values"][index]);
		File.WriteAllText(file, state.ToJsonString());
	}

	public static GameRun Start(params string[] lines)
	{
		return StartIn(NewSaveDir(), lines);
	}

	public string SaveFile
	{
		get { return File.ReadAllText(Path.Combine(SaveDir, "last_state.txt")); }
	}
}
