// A plain stand-in for the game's online server (scores, shared mazes, version file), not the real one.
// This part holds the data folder and computes every answer from it:
//   wtd.txt     the version file, served as it is ("[version,download address]message")
//   mazes.txt   the shared mazes, one "name<TAB>map<TAB>colour" line each; the id is the line's place (1, 2, ...)
//   scores.txt  the posted scores, one "map<TAB>wave<TAB>name" line each, appended in posting order
//   stats.txt   the stats last sent per map, one "map<TAB>recordCount<TAB>leader<TAB>highWave" line each
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

public class GameData
{
	public const string VersionFileName = "wtd.txt";
	public const string MazesFileName = "mazes.txt";
	public const string ScoresFileName = "scores.txt";
	public const string StatsFileName = "stats.txt";

	static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

	readonly string dataDir;
	readonly object fileLock = new object();

	public GameData(string dataDir)
	{
		this.dataDir = dataDir;
	}

	/// <summary>The version file's text, or null when there is none.</summary>
	public string VersionFile()
	{
		lock (fileLock)
		{
			string path = Path.Combine(dataDir, VersionFileName);
			return File.Exists(path) ? File.ReadAllText(path, Utf8) : null;
		}
	}

	/// <summary>The body answering one request of the score script, by its "action" field.</summary>
	public string Answer(Dictionary<string, string> fields)
	{
		string action = Field(fields, "action");
		lock (fileLock)
		{
			switch (action)
			{
				case "postscore": return PostScore(fields);
				case "highwaves": return HighWaves(fields);
				case "maps": return Maps(fields);
				case "updatestats": return UpdateStats(fields);
				case "": return "missing action";
				default: return "unknown action: " + action;
			}
		}
	}

	// Empty body when the score is taken, else the reason.
	string PostScore(Dictionary<string, string> fields)
	{
		string missing = Missing(fields, "name", "map", "wave", "key");
		if (missing != null) return missing;
		int wave;
		if (!TryInt(Field(fields, "wave"), out wave) || wave < 0) return "bad wave";
		string line = Clean(Field(fields, "map")) + "\t" + wave.ToString(CultureInfo.InvariantCulture) + "\t" + Clean(Field(fields, "name")) + "\n";
		Directory.CreateDirectory(dataDir);
		File.AppendAllText(Path.Combine(dataDir, ScoresFileName), line, Utf8);
		return "";
	}

	// Line 0 the map's score count, then "name<TAB>wave" per score of the page, highest wave first
	// (equal waves in posting order).
	string HighWaves(Dictionary<string, string> fields)
	{
		string missing = Missing(fields, "page", "perpage", "map");
		if (missing != null) return missing;
		int page, perPage;
		if (!TryInt(Field(fields, "page"), out page) || !TryInt(Field(fields, "perpage"), out perPage) || page < 1 || perPage < 1)
			return "bad page";
		string map = Clean(Field(fields, "map"));
		List<string> lines = ReadScores().Where(s => s.map == map).OrderByDescending(s => s.wave)
			.Select(s => s.name + "\t" + s.wave.ToString(CultureInfo.InvariantCulture)).ToList();
		return Paged(lines, page, perPage);
	}

	// Line 0 the maze count, then "name<TAB>map<TAB>colour<TAB>recordCount<TAB>leader<TAB>highWave"
	// per maze of the page, in the order asked; unknown orders sort by id.
	string Maps(Dictionary<string, string> fields)
	{
		string missing = Missing(fields, "page", "perpage");
		if (missing != null) return missing;
		int page, perPage;
		if (!TryInt(Field(fields, "page"), out page) || !TryInt(Field(fields, "perpage"), out perPage) || page < 1 || perPage < 1)
			return "bad page";
		List<Maze> mazes = ReadMazes();
		Dictionary<string, Stats> stats = ReadStats();
		foreach (Maze m in mazes)
		{
			Stats st;
			if (stats.TryGetValue(m.map, out st)) m.stats = st;
		}
		IEnumerable<Maze> ordered;
		switch (Field(fields, "order"))
		{
			case "total": ordered = mazes.OrderByDescending(m => m.stats.total).ThenBy(m => m.id); break;
			case "wave": ordered = mazes.OrderByDescending(m => m.stats.wave).ThenBy(m => m.id); break;
			case "name": ordered = mazes.OrderBy(m => m.name, StringComparer.OrdinalIgnoreCase).ThenBy(m => m.id); break;
			default: ordered = mazes.OrderBy(m => m.id); break;
		}
		List<string> lines = ordered.Select(m => m.name + "\t" + m.map + "\t" + m.colour + "\t"
			+ m.stats.total.ToString(CultureInfo.InvariantCulture) + "\t" + m.stats.leader + "\t"
			+ m.stats.wave.ToString(CultureInfo.InvariantCulture)).ToList();
		return Paged(lines, page, perPage);
	}

	// Empty body when the stats are kept, else the reason.
	string UpdateStats(Dictionary<string, string> fields)
	{
		string missing = Missing(fields, "total", "leader", "wave", "map");
		if (missing != null) return missing;
		int total, wave;
		if (!TryInt(Field(fields, "total"), out total) || total < 0) return "bad total";
		if (!TryInt(Field(fields, "wave"), out wave) || wave < 0) return "bad wave";
		Dictionary<string, Stats> stats = ReadStats();
		stats[Clean(Field(fields, "map"))] = new Stats { total = total, leader = Clean(Field(fields, "leader")), wave = wave };
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string, Stats> kv in stats)
			sb.Append(kv.Key).Append('\t').Append(kv.Value.total.ToString(CultureInfo.InvariantCulture)).Append('\t')
				.Append(kv.Value.leader).Append('\t').Append(kv.Value.wave.ToString(CultureInfo.InvariantCulture)).Append('\n');
		Directory.CreateDirectory(dataDir);
		File.WriteAllText(Path.Combine(dataDir, StatsFileName), sb.ToString(), Utf8);
		return "";
	}

	static string Paged(List<string> lines, int page, int perPage)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(lines.Count.ToString(CultureInfo.InvariantCulture));
		long first = (long)(page - 1) * perPage;
		if (first < lines.Count)
			foreach (string line in lines.Skip((int)first).Take(perPage))
				sb.Append('\n').Append(line);
		return sb.ToString();
	}

	class Score { public string map; public int wave; public string name; }
	class Stats { public int total; public string leader = ""; public int wave; }
	class Maze { public int id; public string name; public string map; public string colour; public Stats stats = new Stats(); }

	List<Score> ReadScores()
	{
		List<Score> list = new List<Score>();
		foreach (string[] f in ReadRows(ScoresFileName))
		{
			int wave;
			if (f.Length == 3 && TryInt(f[1], out wave))
				list.Add(new Score { map = f[0], wave = wave, name = f[2] });
		}
		return list;
	}

	List<Maze> ReadMazes()
	{
		List<Maze> list = new List<Maze>();
		foreach (string[] f in ReadRows(MazesFileName))
			if (f.Length == 3)
				list.Add(new Maze { id = list.Count + 1, name = f[0], map = f[1], colour = f[2] });
		return list;
	}

	Dictionary<string, Stats> ReadStats()
	{
		Dictionary<string, Stats> dict = new Dictionary<string, Stats>();
		foreach (string[] f in ReadRows(StatsFileName))
		{
			int total, wave;
			if (f.Length == 4 && TryInt(f[1], out total) && TryInt(f[3], out wave))
				dict[f[0]] = new Stats { total = total, leader = f[2], wave = wave };
		}
		return dict;
	}

	IEnumerable<string[]> ReadRows(string fileName)
	{
		string path = Path.Combine(dataDir, fileName);
		if (!File.Exists(path)) return new string[0][];
		return File.ReadAllLines(path, Utf8).Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
	}

	static string Field(Dictionary<string, string> fields, string key)
	{
		string value;
		return fields.TryGetValue(key, out value) && value != null ? value : "";
	}

	// The reason for the first field that is absent or empty, or null when all are there.
	static string Missing(Dictionary<string, string> fields, params string[] keys)
	{
		foreach (string key in keys)
			if (Field(fields, key).Length == 0) return "missing " + key;
		return null;
	}

	static bool TryInt(string s, out int value)
	{
		return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
	}

	// Tabs and line breaks would break the line formats of the files and of the answers.
	static string Clean(string s)
	{
		return s.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
	}
}
