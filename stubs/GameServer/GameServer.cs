// Stand-in for the game's server: HTTP on 127.0.0.1 serving the /api/v2 endpoints the game calls (login, progress,
// messages, gold, gifts, rewards, tokens), the receipt check (answers not valid) and the DataCubes documents. It keeps
// what it is sent in memory (and in a state file, when given one) and answers from it; with X-Unity-Response: True the
// reply is the JSON envelope {"status","headers","body"} sent as HTTP 200, as NorneRel.WWWData reads it, otherwise
// the plain body and status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

public sealed class GameServer : IDisposable
{
	/// <summary>One account: made by its first login, found again by device id (guest) or Facebook id.</summary>
	public sealed class User
	{
		public int Id, ItemId, Tickets, LastUnlocked;
		public string DeviceId, FacebookId, Name;
		public DateTime LastPlayed, LastTicketAdded = DateTime.UtcNow;
		public readonly SortedDictionary<int, int> Scores = new SortedDictionary<int, int>();
		public readonly SortedDictionary<int, Chapter> Chapters = new SortedDictionary<int, Chapter>();
		public readonly List<string> Charms = new List<string>(), AdvertisingTokens = new List<string>();
		/// <summary>Every gold change with the request that made it: free gold (+), remove_gold and buys (-).</summary>
		public readonly List<(int Change, JToken Sent)> Ledger = new List<(int, JToken)>();
		public readonly List<JObject> Inbox = new List<JObject>(), Rewards = new List<JObject>(), Devices = new List<JObject>();
		public readonly Dictionary<(string Type, int? Level), int> Gifts = new Dictionary<(string, int?), int>();
		public int Gold { get { return Ledger.Sum(l => l.Change); } }
	}

	public sealed class Chapter { public bool Unlocked; public int BoughtMapPieces; public readonly List<string> Friends = new List<string>(); }

	readonly HttpListener listener = new HttpListener();
	readonly object gate = new object();
	readonly List<User> users = new List<User>();
	readonly Dictionary<string, (User User, DateTime Expiry)> sessions = new Dictionary<string, (User, DateTime)>();
	readonly Dictionary<string, (string Id, string Name, string[] Friends)> facebook = new Dictionary<string, (string, string, string[])>();
	readonly Dictionary<string, JObject> cubes = new Dictionary<string, JObject>();

	/// <summary>http://127.0.0.1:PORT, no trailing slash: the Game endpoint address (DataCubes: BaseUrl + "/datacubes").</summary>
	public string BaseUrl { get; private set; }
	/// <summary>Gold price of one item of a "buy" (itemType, item as sent, the buyer); null: unknown item, answered 422.</summary>
	public Func<string, JToken, User, int?> Price = (type, item, user) => null;
	/// <summary>Gold a reward pays, by its eventId; null: unknown reward, answered 422.</summary>
	public Func<string, int?> Reward = eventId => null;
	public TimeSpan TokenLifetime = TimeSpan.FromDays(30);
	/// <summary>Requests answered, as "METHOD path status" (method after the override header).</summary>
	public readonly List<string> Log = new List<string>();
	/// <summary>Receipts sent for verification (all answered not valid).</summary>
	public readonly List<JToken> Receipts = new List<JToken>();

	/// <summary>Port 0 takes a free port.</summary>
	public static GameServer Start(int port = 0)
	{
		for (int attempt = 0; ; attempt++)
		{
			var server = new GameServer();
			int p = port;
			if (p == 0) { var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); p = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
			try { server.Listen(p); return server; }
			catch (HttpListenerException) when (port == 0 && attempt < 5) { }
		}
	}

	void Listen(int port)
	{
		BaseUrl = "http://127.0.0.1:" + port;
		listener.Prefixes.Add(BaseUrl + "/");
		listener.Prefixes.Add("http://localhost:" + port + "/");
		listener.Start();
		new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
		proxy.Start();
		ProxyUrl = "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port;
		new Thread(ServeProxy) { IsBackground = true, Name = "GameServer proxy" }.Start();
	}

	public void Dispose() { listener.Close(); proxy.Stop(); }

	readonly TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
	/// <summary>http://127.0.0.1:PORT: a web proxy that reaches no other host. It answers a plain GET of a probe site
	/// (a connectivity check: ProbeSites) with an empty page and refuses everything else (403), tunnels too.</summary>
	public string ProxyUrl { get; private set; }
	public readonly List<string> ProbeSites = new List<string>();

	void ServeProxy()
	{
		while (true)
		{
			TcpClient client;
			try { client = proxy.AcceptTcpClient(); } catch (Exception) { return; }
			new Thread(() => Proxy(client)) { IsBackground = true, Name = "GameServer proxy" }.Start();
		}
	}

	void Proxy(TcpClient client)
	{
		using (client)
		using (var stream = client.GetStream())
		{
			var reader = new StreamReader(stream, Encoding.ASCII);
			string[] request = (reader.ReadLine() ?? "").Split(' ');
			while (!string.IsNullOrEmpty(reader.ReadLine())) { }
			bool probe = request.Length == 3 && request[0] == "GET" && Uri.TryCreate(request[1], UriKind.Absolute, out Uri url)
				&& url.Scheme == "http" && url.AbsolutePath == "/" && ProbeSites.Contains(url.Host);
			lock (gate) Log.Add("PROXY " + string.Join(" ", request.Take(2)) + (probe ? " 200" : " 403"));
			byte[] reply = Encoding.ASCII.GetBytes((probe ? "HTTP/1.1 200 OK" : "HTTP/1.1 403 Forbidden") + "\r\nContent-Type: text/html\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
			stream.Write(reply, 0, reply.Length);
		}
	}

	/// <summary>Where the users, sessions and DataCubes documents are kept; null: in memory only.</summary>
	string stateFile;

	/// <summary>Keeps the state in this file from now on, starting from what it holds (none: a new server's state).</summary>
	public void KeepStateIn(string file)
	{
		lock (gate)
		{
			stateFile = file;
			users.Clear(); sessions.Clear(); cubes.Clear();
			if (!File.Exists(file)) return;
			var state = JObject.Parse(File.ReadAllText(file));
			foreach (JObject j in state["users"])
			{
				var u = new User { Id = (int)j["id"], ItemId = (int)j["itemId"], Tickets = (int)j["tickets"], LastUnlocked = (int)j["lastUnlocked"], DeviceId = (string)j["deviceId"],
					FacebookId = (string)j["facebookId"], Name = (string)j["name"], LastPlayed = (DateTime)j["lastPlayed"], LastTicketAdded = (DateTime)j["lastTicketAdded"] };
				foreach (var x in (JObject)j["scores"]) u.Scores[int.Parse(x.Key)] = (int)x.Value;
				foreach (JObject c in j["chapters"])
				{
					var chapter = u.Chapters[(int)c["id"]] = new Chapter { Unlocked = (bool)c["unlocked"], BoughtMapPieces = (int)c["boughtMapPieces"] };
					chapter.Friends.AddRange(c["friends"].Select(f => (string)f));
				}
				u.Charms.AddRange(j["charms"].Select(x => (string)x));
				u.AdvertisingTokens.AddRange(j["advertisingTokens"].Select(x => (string)x));
				u.Ledger.AddRange(j["ledger"].Select(l => ((int)l["change"], l["sent"])));
				u.Inbox.AddRange(j["inbox"].OfType<JObject>()); u.Rewards.AddRange(j["rewards"].OfType<JObject>()); u.Devices.AddRange(j["devices"].OfType<JObject>());
				foreach (JObject g in j["gifts"]) u.Gifts[((string)g["giftType"], (int?)g["levelNumber"])] = (int)g["count"];
				users.Add(u);
			}
			foreach (JObject s in state["sessions"]) sessions[(string)s["token"]] = (users.First(u => u.Id == (int)s["user"]), (DateTime)s["expiry"]);
			foreach (var c in (JObject)state["cubes"]) cubes[c.Key] = (JObject)c.Value;
		}
	}

	void SaveState()
	{
		if (stateFile == null) return;
		var state = new JObject
		{
			["users"] = new JArray(users.Select(u => new JObject
			{
				["id"] = u.Id, ["itemId"] = u.ItemId, ["tickets"] = u.Tickets, ["lastUnlocked"] = u.LastUnlocked, ["deviceId"] = u.DeviceId, ["facebookId"] = u.FacebookId,
				["name"] = u.Name, ["lastPlayed"] = u.LastPlayed, ["lastTicketAdded"] = u.LastTicketAdded,
				["scores"] = new JObject(u.Scores.Select(x => new JProperty(x.Key.ToString(), x.Value))),
				["chapters"] = new JArray(u.Chapters.Select(c => new JObject { ["id"] = c.Key, ["unlocked"] = c.Value.Unlocked, ["boughtMapPieces"] = c.Value.BoughtMapPieces, ["friends"] = new JArray(c.Value.Friends) })),
				["charms"] = new JArray(u.Charms), ["advertisingTokens"] = new JArray(u.AdvertisingTokens),
				["ledger"] = new JArray(u.Ledger.Select(l => new JObject { ["change"] = l.Change, ["sent"] = l.Sent })),
				["inbox"] = new JArray(u.Inbox), ["rewards"] = new JArray(u.Rewards), ["devices"] = new JArray(u.Devices),
				["gifts"] = new JArray(u.Gifts.Select(g => new JObject { ["giftType"] = g.Key.Type, ["levelNumber"] = g.Key.Level, ["count"] = g.Value })),
			})),
			["sessions"] = new JArray(sessions.Select(s => new JObject { ["token"] = s.Key, ["user"] = s.Value.User.Id, ["expiry"] = s.Value.Expiry })),
			["cubes"] = new JObject(cubes.Select(c => new JProperty(c.Key, c.Value))),
		};
		Directory.CreateDirectory(Path.GetDirectoryName(stateFile));
		File.WriteAllText(stateFile, state.ToString());
	}

	public IReadOnlyList<User> Users { get { lock (gate) return users.ToList(); } }

	/// <summary>What Facebook would say of this access token; the friends count both ways. Unknown tokens are refused.</summary>
	public void AddFacebookUser(string accessToken, string facebookId, string name, params string[] friendIds)
	{
		lock (gate) facebook[accessToken] = (facebookId, name, friendIds ?? new string[0]);
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = listener.GetContext(); } catch (Exception) { return; }
			try { Handle(ctx); } catch (Exception e) { Console.Error.WriteLine("[GameServer] " + e); try { ctx.Response.Abort(); } catch (Exception) { } }
		}
	}

	void Handle(HttpListenerContext ctx)
	{
		var req = ctx.Request;
		string method = (req.Headers["X-HTTP-Method-Override"] ?? req.HttpMethod).ToUpperInvariant();
		string text = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
		int status; JToken reply;
		lock (gate)
		{
			JToken body;
			try { body = string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text); }
			catch (Newtonsoft.Json.JsonException) { body = null; }
			string[] path = req.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			(status, reply) = body == null ? Error(400, "body is not JSON") : Route(method, path, body, req.Headers["Authorization"]);
			Log.Add(method + " " + req.Url.AbsolutePath + " " + status);
			if (method != "GET") SaveState();
		}
		bool envelope = string.Equals(req.Headers["X-Unity-Response"], "True", StringComparison.OrdinalIgnoreCase);
		JToken output = envelope ? new JObject { ["status"] = status, ["headers"] = new JObject { ["Content-Type"] = "application/json" }, ["body"] = reply } : reply;
		byte[] bytes = Encoding.UTF8.GetBytes(output.ToString(Newtonsoft.Json.Formatting.None));
		ctx.Response.StatusCode = envelope ? 200 : status;
		ctx.Response.ContentType = "application/json";
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		ctx.Response.Close();
	}

	static (int, JToken) Error(int status, string message) { return (status, new JObject { ["error"] = message }); }
	static (int, JToken) Ok() { return (200, new JObject()); }
	static JArray List(JToken body, string name) { return body[name] as JArray ?? new JArray(); }

	(int, JToken) Route(string method, string[] p, JToken body, string authorization)
	{
		// The receipt host (BackendURL.PurchaseVerify: POST, or PUT for Facebook) ends in the store name.
		if (p.Length == 1 && p[0] == "google") { Receipts.Add(body); return (200, new JObject { ["valid"] = false }); }
		// DataCubes: /datacubes/v2/games/{game}/users/{uid} (staging) or /datacubes/v2/users/{uid}/{game} (production).
		if (p.Length >= 5 && p[0] == "datacubes" && p[1] == "v2")
			return DataCube(method, p[2] == "games" ? p[3] + "/" + (p.Length > 5 ? p[5] : "") : p[4] + "/" + p[3], body);
		if (p.Length < 4 || p[0] != "api" || p[1] != "v2") return Error(404, "not found");
		if (p[2] == "login" && p.Length == 4 && method == "POST")
			return p[3] == "mobile_device" ? LoginDevice(body) : p[3] == "facebook" ? LoginFacebook(body) : Error(404, "not found");
		if (!int.TryParse(p[3], out int id)) return Error(404, "not found");
		User u = p[2] == "users" ? users.FirstOrDefault(x => x.Id == id) : p[2] == "user_items" ? users.FirstOrDefault(x => x.ItemId == id) : null;
		// BackendHandler sends "Authorization: token <accessToken>" from the login reply. An account this server does
		// not hold (a token kept from an earlier run) is 401 too, so the game logs in again.
		string token = authorization != null && authorization.StartsWith("token ") ? authorization.Substring(6) : null;
		if (u == null || token == null || !sessions.TryGetValue(token, out var s) || s.User != u || s.Expiry < DateTime.UtcNow) return Error(401, "unauthorized");
		switch (method + " " + p[2] + "/" + string.Join("/", p.Skip(4)))
		{
			case "GET users/game_progress": return (200, Progress(u));
			case "POST users/game_progress": return ProgressEvents(u, body);
			case "GET users/messages": return (200, new JObject { ["messages"] = new JArray(u.Inbox) });
			case "POST users/messages": return Messages(u, body);
			case "GET users/message_count": return (200, new JObject { ["messageCount"] = u.Inbox.Count });
			case "GET users/facebook_friends/level_progress":
				return (200, new JObject { ["friends"] = new JArray(Friends(u).Select(f => new JObject { ["facebookId"] = f.FacebookId, ["levelID"] = f.LastUnlocked, ["lastPlayedAt"] = f.LastPlayed.ToString("s") + "Z" })) });
			case "GET users/facebook_friends/game_score":
				return (200, new JObject { ["scores"] = new JArray(Friends(u).SelectMany(f => f.Scores.Select(x => new JObject { ["facebookId"] = f.FacebookId, ["levelID"] = x.Key, ["score"] = x.Value }))) });
			case "POST users/devices": u.Devices.Add((JObject)body); return Ok();
			case "GET user_items/": return (200, Items(u));
			case "POST user_items/buy": return Buy(u, body);
			case "POST user_items/gold":
				foreach (JObject g in List(body, "golds")) u.Ledger.Add(((int)g["amount"], g));
				return (200, Items(u));
			case "POST user_items/remove_gold":
				int amount = (int)body["amount"];
				if (amount > u.Gold) return Error(422, "not enough gold");
				u.Ledger.Add((-amount, body));
				return (200, Items(u));
			case "GET user_items/gifts":
				return (200, new JObject { ["gifts"] = new JArray(u.Gifts.Where(g => g.Value > 0).Select(g => new JObject { ["levelNumber"] = g.Key.Level, ["giftType"] = g.Key.Type, ["giftAmount"] = g.Value })) });
			case "POST user_items/gifts": return GiftTransactions(u, body);
			case "POST user_items/redeem_rewards": return RedeemRewards(u, body);
			case "GET user_items/rewards":
				return (200, new JObject { ["rewards"] = new JArray(u.Rewards.Select(r => new JObject { ["eventId"] = r["eventId"], ["level"] = r["level"]?.Type == JTokenType.Integer ? r["level"] : 0, ["redeemedAt"] = r["redeemedAt"] })) });
			case "POST user_items/advertising_tokens": u.AdvertisingTokens.Add((string)body["advertisingToken"]); return Ok();
		}
		return Error(404, "not found");
	}

	JObject Session(User u)
	{
		string token = Guid.NewGuid().ToString("N");
		DateTime expiry = DateTime.UtcNow + TokenLifetime;
		sessions[token] = (u, expiry);
		return new JObject
		{
			["userId"] = u.Id, ["userItemId"] = u.ItemId, ["firstName"] = u.Name ?? "", ["lastName"] = "", ["gender"] = "", ["locale"] = "",
			["link"] = "", ["timeZone"] = "", ["device"] = u.DeviceId ?? "", ["email"] = "", ["location"] = new JObject(),
			["totalFriends"] = Friends(u).Count(), ["facebookId"] = u.FacebookId, ["accessToken"] = token, ["accessTokenExpiry"] = expiry.ToString("s") + "Z"
		};
	}

	User NewUser()
	{
		var u = new User { Id = users.Count + 1, ItemId = 1001 + users.Count };
		users.Add(u);
		return u;
	}

	(int, JToken) LoginDevice(JToken body)
	{
		string device = (string)body["deviceId"];
		if (string.IsNullOrEmpty(device)) return Error(422, "deviceId missing");
		User u = users.FirstOrDefault(x => x.DeviceId == device && x.FacebookId == null) ?? NewUser();
		u.DeviceId = device;
		return (200, Session(u));
	}

	/// <summary>A Facebook id seen before finds its account; a new one takes over this device's guest account, if any.</summary>
	(int, JToken) LoginFacebook(JToken body)
	{
		string device = (string)body["deviceId"];
		if (!facebook.TryGetValue((string)body["accessToken"] ?? "", out var fb)) return Error(403, "invalid facebook token");
		User u = users.FirstOrDefault(x => x.FacebookId == fb.Id) ?? users.FirstOrDefault(x => x.DeviceId == device && device != null && x.FacebookId == null) ?? NewUser();
		u.FacebookId = fb.Id;
		u.Name = fb.Name;
		u.DeviceId = device;
		return (200, Session(u));
	}

	IEnumerable<User> Friends(User u)
	{
		if (u.FacebookId == null) return Enumerable.Empty<User>();
		var listed = facebook.Values.Where(f => f.Id == u.FacebookId).SelectMany(f => f.Friends)
			.Concat(facebook.Values.Where(f => f.Friends.Contains(u.FacebookId)).Select(f => f.Id));
		return users.Where(x => x != u && x.FacebookId != null && listed.Contains(x.FacebookId));
	}

	/// <summary>levelData holds the scores and the last unlocked level (the loader takes the highest id as unlocked).</summary>
	JObject Progress(User u)
	{
		var levels = new SortedDictionary<int, int>(u.Scores);
		if (u.LastUnlocked > 0 && !levels.ContainsKey(u.LastUnlocked)) levels[u.LastUnlocked] = 0;
		return new JObject
		{
			["charms"] = new JArray(u.Charms),
			["levelData"] = new JArray(levels.Select(l => new JObject { ["levelID"] = l.Key, ["score"] = l.Value })),
			["chapterData"] = new JArray(u.Chapters.Select(c => new JObject
				{ ["levelID"] = c.Key, ["status"] = c.Value.Unlocked ? "unlocked" : "locked", ["friends"] = new JArray(c.Value.Friends), ["boughtMapPieces"] = c.Value.BoughtMapPieces }))
		};
	}

	Chapter ChapterOf(User u, string gateId)
	{
		int id = int.Parse(gateId);
		if (!u.Chapters.TryGetValue(id, out var c)) u.Chapters[id] = c = new Chapter();
		return c;
	}

	/// <summary>The events are what changed since the last sync (PlayerProgressQueue); each is applied once.</summary>
	(int, JToken) ProgressEvents(User u, JToken body)
	{
		var events = List(body, "events").OfType<JObject>().ToList();
		var known = new[] { "finishLevel", "unlockLevel", "unlockChapter", "unlockGate", "buyMapPiece", "addFriendMapPiece", "buyCharm" };
		var bad = events.FirstOrDefault(e => !known.Contains((string)e["eventType"]) || !(e["attr"] is JArray a) || a.Count < ((string)e["eventType"] == "finishLevel" || (string)e["eventType"] == "addFriendMapPiece" ? 2 : 1));
		if (bad != null) return Error(422, "bad event " + bad.ToString(Newtonsoft.Json.Formatting.None));
		u.LastPlayed = DateTime.UtcNow;
		foreach (JObject e in events)
		{
			string[] a = e["attr"].Select(x => (string)x).ToArray();
			switch ((string)e["eventType"])
			{
				case "finishLevel":
					int level = int.Parse(a[0]), score = int.Parse(a[1]);
					u.Scores[level] = Math.Max(score, u.Scores.TryGetValue(level, out int old) ? old : 0);
					u.LastUnlocked = Math.Max(u.LastUnlocked, level);
					break;
				case "unlockLevel": u.LastUnlocked = Math.Max(u.LastUnlocked, int.Parse(a[0])); break;
				case "unlockGate": case "unlockChapter": ChapterOf(u, a[0]).Unlocked = true; break;
				case "buyMapPiece": ChapterOf(u, a[0]).BoughtMapPieces++; break;
				case "addFriendMapPiece": var c = ChapterOf(u, a[0]); if (!c.Friends.Contains(a[1])) c.Friends.Add(a[1]); break;
				case "buyCharm": if (!u.Charms.Contains(a[0])) u.Charms.Add(a[0]); break;
			}
		}
		return Ok();
	}

	/// <summary>Each request goes to the inbox of the player with that Facebook id; acknowledged ids leave the sender's inbox.</summary>
	(int, JToken) Messages(User u, JToken body)
	{
		foreach (JObject r in List(body, "requests"))
		{
			User to = users.FirstOrDefault(x => x.FacebookId != null && x.FacebookId == (string)r["to"]);
			to?.Inbox.Add(new JObject { ["fbRequestID"] = r["fbRequestID"], ["from"] = u.FacebookId, ["type"] = r["type"], ["levelID"] = r["levelID"] ?? 0, ["extra"] = r["extra"] });
		}
		var acks = new HashSet<string>(List(body, "acknowledgements").Select(x => (string)x));
		u.Inbox.RemoveAll(m => acks.Contains((string)m["fbRequestID"]));
		return Ok();
	}

	JObject Items(User u)
	{
		return new JObject { ["gold"] = u.Gold, ["ticket"] = u.Tickets, ["lastTicketAdded"] = u.LastTicketAdded.ToString("s") + "Z", ["currentTime"] = DateTime.UtcNow.ToString("s") + "Z", ["systemMessage"] = "" };
	}

	/// <summary>Charges the items at Price; 422 (the game then drops the transaction) for an unknown item or too little gold.</summary>
	(int, JToken) Buy(User u, JToken body)
	{
		string type = (string)body["itemType"];
		var items = List(body, "items");
		int cost = 0;
		foreach (JToken item in items)
		{
			int? price = Price(type, item, u);
			if (price == null) return Error(422, "no price for " + type + " " + item);
			cost += price.Value;
		}
		if (cost > u.Gold) return Error(422, "not enough gold");
		u.Ledger.Add((-cost, body));
		foreach (JToken item in items)
		{
			if (type == "charm" && !u.Charms.Contains((string)item)) u.Charms.Add((string)item);
			if (type == "unlock_chapter") ChapterOf(u, (string)item).Unlocked = true;
			if (type == "ticket_slot" && item.Type == JTokenType.Integer) { u.Tickets += (int)item; u.LastTicketAdded = DateTime.UtcNow; }
		}
		return (200, Items(u));
	}

	/// <summary>Keeps the redeemed rewards and credits the gold each pays; 422 (nothing kept) for an unknown reward.</summary>
	(int, JToken) RedeemRewards(User u, JToken body)
	{
		var rewards = List(body, "rewards").OfType<JObject>().ToList();
		var unknown = rewards.FirstOrDefault(r => Reward((string)r["eventId"]) == null);
		if (unknown != null) return Error(422, "no reward " + unknown["eventId"]);
		foreach (JObject r in rewards) { u.Rewards.Add(r); u.Ledger.Add((Reward((string)r["eventId"]).Value, r)); }
		return Ok();
	}

	/// <summary>Adds one of each added gift and takes one of each used gift; a gift the player lacks comes back in useFailed.</summary>
	(int, JToken) GiftTransactions(User u, JToken body)
	{
		foreach (JObject g in List(body, "addGifts"))
		{
			var key = ((string)g["giftType"], (int?)g["levelNumber"]);
			u.Gifts[key] = (u.Gifts.TryGetValue(key, out int n) ? n : 0) + 1;
		}
		var useFailed = new JArray();
		foreach (JObject g in List(body, "useGifts"))
		{
			var key = ((string)g["giftType"], (int?)g["levelNumber"]);
			if (u.Gifts.TryGetValue(key, out int n) && n > 0) u.Gifts[key] = n - 1;
			else useFailed.Add(g);
		}
		return (200, new JObject { ["addFailed"] = new JObject { ["addGifts"] = new JArray(), ["useGifts"] = new JArray() }, ["useFailed"] = new JObject { ["addGifts"] = new JArray(), ["useGifts"] = useFailed } });
	}

	/// <summary>GET answers the document; PUT (override) applies {"operations":[{key,value,scope}],"revision"} at the current revision.</summary>
	(int, JToken) DataCube(string method, string id, JToken body)
	{
		if (!cubes.TryGetValue(id, out JObject cube))
			cubes[id] = cube = new JObject { ["id"] = id.Split('/')[1], ["game"] = id.Split('/')[0], ["revision"] = 0,
				["data"] = new JObject { ["public_data"] = new JObject(), ["private_data"] = new JObject() } };
		if (method == "GET") return (200, cube);
		if (method != "PUT") return Error(405, "method not allowed");
		if (!(body["operations"] is JArray ops)) return (422, new JObject(cube) { ["error"] = "MissingOperations" });
		if (body["revision"]?.Type != JTokenType.Integer) return (422, new JObject(cube) { ["error"] = "MissingRevision" });
		if ((int)body["revision"] != (int)cube["revision"]) return (409, new JObject(cube) { ["error"] = "StaleRevision" });
		foreach (JObject op in ops)
		{
			string key = (string)op["key"];
			var pub = (JObject)cube["data"]["public_data"]; var priv = (JObject)cube["data"]["private_data"];
			pub.Remove(key); priv.Remove(key);
			if (op["value"] != null && op["value"].Type != JTokenType.Null) ((string)op["scope"] == "public" ? pub : priv)[key] = op["value"];
		}
		cube["revision"] = (int)cube["revision"] + 1;
		return (200, cube);
	}
}
