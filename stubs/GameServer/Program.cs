// Stands in for the game's HTTP server: registration, best-time/ghost uploads, fastest-time packs and cairn counters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

////////////////////////////////////////////////////////////////
//
// GameServer
//
// Binds 127.0.0.1 only. The game reaches it through http_proxy, so a request target can be absolute
// ("http://host/dir/cmd_rp.php?...") or a plain path; either way it is routed by the file name of the
// path, whatever the host. Replies are in the exact shapes ServerManager and Cairn parse.

public class StoredPlayer
{
	public int m_ID;
	public string m_PlayerId;
	public string m_DisplayName = "";
	public string m_Stats = "";
	public int[] m_Costume = { -1, -1, -1, -1, -1 };
	public List<string> m_Friends = new List<string>();
}

public class StoredRun
{
	public string m_PlayerId;
	public int m_Stage;
	public int m_TimeMs;
	public int m_DateTime;
	public int[] m_Costume;
	public byte[] m_Ghost;
}

public class GameServer
{
	const int NUM_CAIRN_COUNTS = 12;
	const int NUM_WORLD_ENTRIES = 5;
	const int NUM_PEERS_EACH_SIDE = 2;

	static public GameServer instance;

	Dictionary<string, StoredPlayer> m_Players = new Dictionary<string, StoredPlayer>();
	List<StoredRun> m_Runs = new List<StoredRun>();
	Dictionary<string, byte[]> m_Packs = new Dictionary<string, byte[]>();
	int[] m_CairnCounts = new int[NUM_CAIRN_COUNTS];
	int m_NextPlayerID = 1;
	int m_NextPackID = 1;
	object m_Lock = new object();

	static void Main(string[] args)
	{
		instance = new GameServer();

		TcpListener pListener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		pListener.Start();
		Console.WriteLine("GameServer: listening on 127.0.0.1:" + args[0]);
		while (true)
		{
			TcpClient pClient = pListener.AcceptTcpClient();
			Task.Run(() => instance.HandleConnection(pClient));
		}
	}

	////////////////////////////////////////////////////////////////
	//
	// HTTP/1.1: one request per connection, answered with Connection: close

	void HandleConnection(TcpClient pClient)
	{
		using (pClient)
		{
			try
			{
				Stream pStream = new BufferedStream(pClient.GetStream());
				string[] pRequestLine = ReadLine(pStream).Split(' ');
				int ContentLength = 0;
				bool bExpectContinue = false;
				for (string Line = ReadLine(pStream); Line.Length > 0; Line = ReadLine(pStream))
				{
					int Colon = Line.IndexOf(':');
					string Name = Line.Substring(0, Colon).Trim().ToLowerInvariant();
					string Value = Line.Substring(Colon + 1).Trim();
					if (Name == "content-length")
					{
						ContentLength = int.Parse(Value);
					}
					else if (Name == "expect" && Value.ToLowerInvariant() == "100-continue")
					{
						bExpectContinue = true;
					}
				}
				if (bExpectContinue)
				{
					WriteAll(pStream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
				}
				byte[] pBody = new byte[ContentLength];
				int Read = 0;
				while (Read < ContentLength)
				{
					int n = pStream.Read(pBody, Read, ContentLength - Read);
					if (n <= 0)
					{
						throw new EndOfStreamException();
					}
					Read += n;
				}

				// Absolute form (through a proxy) or origin form: keep only the path and query
				string Target = pRequestLine[1];
				int Scheme = Target.IndexOf("://");
				if (Scheme >= 0)
				{
					int PathStart = Target.IndexOf('/', Scheme + 3);
					Target = PathStart >= 0 ? Target.Substring(PathStart) : "/";
				}
				int QueryStart = Target.IndexOf('?');
				string Path = QueryStart >= 0 ? Target.Substring(0, QueryStart) : Target;
				string Query = QueryStart >= 0 ? Target.Substring(QueryStart + 1) : "";
				string FileName = Path.Substring(Path.LastIndexOf('/') + 1);

				int Status = 200;
				string ContentType = "text/plain";
				byte[] pReply;
				string Log;
				lock (m_Lock)
				{
					pReply = Route(FileName, ParseQuery(Query), pBody, out Log);
				}
				if (pReply == null)
				{
					Status = 404;
					pReply = Encoding.ASCII.GetBytes("Not found");
					Log = "404";
				}
				else if (FileName.EndsWith(".BIN"))
				{
					ContentType = "application/octet-stream";
				}
				Console.WriteLine(pRequestLine[0] + " " + FileName + (Query.Length > 0 ? "?" + Query : "") + (ContentLength > 0 ? " [" + ContentLength + " bytes]" : "") + " -> " + Log);

				string Header = "HTTP/1.1 " + Status + (Status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + ContentType +
				                "\r\nContent-Length: " + pReply.Length + "\r\nConnection: close\r\n\r\n";
				WriteAll(pStream, Encoding.ASCII.GetBytes(Header));
				WriteAll(pStream, pReply);
			}
			catch (Exception e)
			{
				Console.WriteLine("GameServer: bad request: " + e.Message);
			}
		}
	}

	static string ReadLine(Stream pStream)
	{
		StringBuilder Line = new StringBuilder();
		for (int c = pStream.ReadByte(); c != '\n'; c = pStream.ReadByte())
		{
			if (c < 0)
			{
				throw new EndOfStreamException();
			}
			if (c != '\r')
			{
				Line.Append((char)c);
			}
		}
		return Line.ToString();
	}

	static void WriteAll(Stream pStream, byte[] pBytes)
	{
		pStream.Write(pBytes, 0, pBytes.Length);
		pStream.Flush();
	}

	static Dictionary<string, string> ParseQuery(string Query)
	{
		Dictionary<string, string> pParams = new Dictionary<string, string>();
		foreach (string Pair in Query.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int Equals = Pair.IndexOf('=');
			string Key = Equals >= 0 ? Pair.Substring(0, Equals) : Pair;
			pParams[WebUtility.UrlDecode(Key)] = WebUtility.UrlDecode(Equals >= 0 ? Pair.Substring(Equals + 1) : "");
		}
		return pParams;
	}

	// Values are base64 of UTF-8; ss/ci come unescaped, so a '+' read as a space is put back first
	static string FromBase64(string Value)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(Value.Replace(' ', '+')));
	}

	static string ToBase64(string Text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(Text));
	}

	static byte[] Text(string Reply)
	{
		return Encoding.UTF8.GetBytes(Reply);
	}

	////////////////////////////////////////////////////////////////
	//
	// ROUTES

	byte[] Route(string FileName, Dictionary<string, string> pParams, byte[] pBody, out string Log)
	{
		string Reply;
		switch (FileName)
		{
			case "cmd_rp.php":
				Reply = RegisterPlayer(pParams);
				break;
			case "cmd_rbt.php":
				Reply = StoreBestTime(pParams, pBody);
				break;
			case "cmd_ggd.php":
				Reply = BuildPack(pParams);
				break;
			case "cmd_gcd.php":
				Reply = CairnCountsReply();
				break;
			case "cmd_icd.php":
			{
				int Area = int.Parse(pParams["area"]);
				if (Area >= 0 && Area < NUM_CAIRN_COUNTS)
				{
					m_CairnCounts[Area]++;
				}
				Reply = CairnCountsReply();
				break;
			}
			default:
			{
				byte[] pPack;
				if (FileName.EndsWith(".BIN") && m_Packs.TryGetValue(FileName, out pPack))
				{
					Log = "pack " + FileName + ", " + BitConverter.ToInt32(pPack, 0) + " entries, " + pPack.Length + " bytes";
					return pPack;
				}
				Log = null;
				return null;
			}
		}
		Log = Reply;
		return Text(Reply);
	}

	StoredPlayer GetPlayer(string PlayerId)
	{
		StoredPlayer pPlayer;
		if (!m_Players.TryGetValue(PlayerId, out pPlayer))
		{
			pPlayer = new StoredPlayer();
			pPlayer.m_ID = m_NextPlayerID++;
			pPlayer.m_PlayerId = PlayerId;
			m_Players[PlayerId] = pPlayer;
		}
		return pPlayer;
	}

	// cmd_rp.php?ne=&de=&ss=&ci=[&fs=a!b!...] -> TRUE#TRUE#id,id,... (friends known here) or TRUE#FALSE#
	string RegisterPlayer(Dictionary<string, string> pParams)
	{
		StoredPlayer pPlayer = GetPlayer(FromBase64(pParams["ne"]));
		pPlayer.m_DisplayName = FromBase64(pParams["de"]);
		pPlayer.m_Stats = FromBase64(pParams["ss"]);
		string[] pCostume = FromBase64(pParams["ci"]).Split(',');
		for (int i = 0; i < pPlayer.m_Costume.Length && i < pCostume.Length; ++i)
		{
			pPlayer.m_Costume[i] = int.Parse(pCostume[i]);
		}

		pPlayer.m_Friends.Clear();
		string Friends;
		if (pParams.TryGetValue("fs", out Friends))
		{
			foreach (string Friend in Friends.Split('!', StringSplitOptions.RemoveEmptyEntries))
			{
				pPlayer.m_Friends.Add(FromBase64(Friend));
			}
		}
		List<string> pKnownIDs = new List<string>();
		foreach (string FriendId in pPlayer.m_Friends)
		{
			StoredPlayer pFriend;
			if (m_Players.TryGetValue(FriendId, out pFriend))
			{
				pKnownIDs.Add(pFriend.m_ID.ToString());
			}
		}
		Console.WriteLine("  player " + pPlayer.m_ID + " '" + pPlayer.m_DisplayName + "' stats " + pPlayer.m_Stats + " costume " + string.Join(",", pPlayer.m_Costume));
		return pKnownIDs.Count > 0 ? "TRUE#TRUE#" + string.Join(",", pKnownIDs) : "TRUE#FALSE#";
	}

	// POST cmd_rbt.php?ne=&stage=&besttime=&filesize= with the ghost file as body -> TRUE#<player id>
	string StoreBestTime(Dictionary<string, string> pParams, byte[] pBody)
	{
		StoredPlayer pPlayer = GetPlayer(FromBase64(pParams["ne"]));
		int Stage = int.Parse(pParams["stage"]);
		int TimeMs = (int)Math.Round(double.Parse(pParams["besttime"].Replace(',', '.'), CultureInfo.InvariantCulture) * 1000.0);

		StoredRun pRun = m_Runs.Find(r => r.m_PlayerId == pPlayer.m_PlayerId && r.m_Stage == Stage);
		if (pRun == null)
		{
			pRun = new StoredRun();
			pRun.m_PlayerId = pPlayer.m_PlayerId;
			pRun.m_Stage = Stage;
			m_Runs.Add(pRun);
		}
		else if (pRun.m_TimeMs <= TimeMs)
		{
			return "TRUE#" + pPlayer.m_ID;
		}
		pRun.m_TimeMs = TimeMs;
		pRun.m_DateTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		pRun.m_Costume = (int[])pPlayer.m_Costume.Clone();
		pRun.m_Ghost = pBody;
		Console.WriteLine("  stored stage " + Stage + " time " + TimeMs + " ms, ghost " + pBody.Length + " bytes (filesize " + pParams["filesize"] + ")");
		return "TRUE#" + pPlayer.m_ID;
	}

	// cmd_ggd.php?ne=&stage=&ov=2&gtm=<1 friends|2 best|4 peers> -> TRUE#<pack id>; the pack is then
	// served as packfiles/<stage:000>_<pack id>.BIN
	string BuildPack(Dictionary<string, string> pParams)
	{
		StoredPlayer pPlayer = GetPlayer(FromBase64(pParams["ne"]));
		int Stage = int.Parse(pParams["stage"]);
		int Mask = int.Parse(pParams["gtm"]);

		List<StoredRun> pRanked = m_Runs.FindAll(r => r.m_Stage == Stage);
		pRanked.Sort((a, b) => a.m_TimeMs != b.m_TimeMs ? a.m_TimeMs.CompareTo(b.m_TimeMs) : a.m_DateTime.CompareTo(b.m_DateTime));
		int MyRank = pRanked.FindIndex(r => r.m_PlayerId == pPlayer.m_PlayerId);

		// Relationship per rank index: 2 me, 1 friend, 0 world, 3 peer
		SortedDictionary<int, int> pChosen = new SortedDictionary<int, int>();
		if (MyRank >= 0)
		{
			pChosen[MyRank] = 2;
		}
		for (int i = 0; i < pRanked.Count; ++i)
		{
			if ((Mask & 1) != 0 && !pChosen.ContainsKey(i) && pPlayer.m_Friends.Contains(pRanked[i].m_PlayerId))
			{
				pChosen[i] = 1;
			}
		}
		for (int i = 0; (Mask & 2) != 0 && i < pRanked.Count && i < NUM_WORLD_ENTRIES; ++i)
		{
			pChosen.TryAdd(i, 0);
		}
		int Centre = MyRank >= 0 ? MyRank : pRanked.Count;
		for (int i = Math.Max(0, Centre - NUM_PEERS_EACH_SIDE); (Mask & 4) != 0 && i < pRanked.Count && i <= Centre + NUM_PEERS_EACH_SIDE; ++i)
		{
			pChosen.TryAdd(i, 3);
		}

		MemoryStream pStream = new MemoryStream();
		BinaryWriter pWriter = new BinaryWriter(pStream);
		pWriter.Write(pChosen.Count);
		foreach (KeyValuePair<int, int> Chosen in pChosen)
		{
			StoredRun pRun = pRanked[Chosen.Key];
			StoredPlayer pOwner = m_Players[pRun.m_PlayerId];
			pWriter.Write(pRun.m_DateTime);
			foreach (int Item in pRun.m_Costume)
			{
				pWriter.Write(Item);
			}
			pWriter.Write(Chosen.Value);
			pWriter.Write(pRun.m_Ghost.Length > 0 ? 1 : 0);
			pWriter.Write(Chosen.Key + 1);
			pWriter.Write(pOwner.m_ID);
			pWriter.Write(pRun.m_TimeMs);
			WriteBlock(pWriter, Encoding.UTF8.GetBytes(ToBase64(pOwner.m_PlayerId)));
			WriteBlock(pWriter, Encoding.UTF8.GetBytes(ToBase64(pOwner.m_DisplayName)));
			WriteBlock(pWriter, pRun.m_Ghost);
		}
		// The client wants more than the 4-byte count, so an empty pack gets one padding byte
		if (pChosen.Count == 0)
		{
			pWriter.Write((byte)0);
		}
		pWriter.Flush();

		int PackID = m_NextPackID++;
		m_Packs[string.Format("{0:000}_{1}.BIN", Stage, PackID)] = pStream.ToArray();
		return "TRUE#" + PackID;
	}

	static void WriteBlock(BinaryWriter pWriter, byte[] pBytes)
	{
		pWriter.Write(pBytes.Length);
		pWriter.Write(pBytes);
	}

	// cmd_gcd.php and cmd_icd.php?area=n -> TRUE#c0,...,c11
	string CairnCountsReply()
	{
		return "TRUE#" + string.Join(",", m_CairnCounts);
	}
}
