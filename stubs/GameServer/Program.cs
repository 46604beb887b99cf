// A plain stand-in for the game's online server (scores, shared mazes, version file), not the real one.
// Start: dotnet run --project stubs/GameServer -- PORT [DATA_FOLDER]
// The data folder defaults to the data/ folder beside GameServer.csproj.
using System;
using System.IO;
using System.Threading;

static class GameServerMain
{
	static int Main(string[] args)
	{
		int port;
		if (args.Length < 1 || args.Length > 2 || !int.TryParse(args[0], out port) || port < 0 || port > 65535)
		{
			Console.Error.WriteLine("usage: GameServer PORT [DATA_FOLDER]");
			return 2;
		}
		string dataDir = args.Length > 1 ? Path.GetFullPath(args[1]) : DefaultDataDir();

		GameServer server = new GameServer(dataDir);
		port = server.Start(port);
		Console.WriteLine("GameServer listening on 127.0.0.1:" + port + ", data folder " + dataDir);

		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
		stop.WaitOne();
		server.Stop();
		return 0;
	}

	// The data/ folder beside GameServer.csproj, found upward from the build output; else data/ beside the program.
	static string DefaultDataDir()
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (dir != null)
		{
			if (File.Exists(Path.Combine(dir.FullName, "GameServer.csproj")))
				return Path.Combine(dir.FullName, "data");
			dir = dir.Parent;
		}
		return Path.Combine(AppContext.BaseDirectory, "data");
	}
}
