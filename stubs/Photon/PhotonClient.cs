// Stand-in for PUN's networking core: all of PhotonNetwork's state, talking to the relay (PhotonRelay) at
// PHOTON_HOST:PHOTON_PORT (default localhost:5055, loopback only). Sockets are served by background threads;
// what arrives is queued and handled by a pump object on a later engine frame, with PUN's callbacks sent by name
// to every live MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public static class PhotonClient {
	public static bool connected;
	public static bool inRoom;
	public static bool autoJoinLobby = true;
	public static PhotonPlayer player = new PhotonPlayer(-1, "");
	public static List<PhotonPlayer> others = new List<PhotonPlayer>();

	static readonly object gate = new object();
	static readonly ConcurrentQueue<KeyValuePair<int, Action>> inbox = new ConcurrentQueue<KeyValuePair<int, Action>>();
	static readonly Stopwatch clock = Stopwatch.StartNew();
	static PhotonLink link;
	static int generation;
	static bool connecting, busy;
	static double offset;
	static PhotonPump pump;

	public static bool IsMaster(PhotonPlayer p) {
		if (!inRoom) return false;
		foreach (PhotonPlayer o in others) if (o.ID < p.ID) return false;
		return true;
	}

	// The relay's clock in wall-clock seconds (offset measured at connect), GAME_SPEED times faster when the host
	// runs the game so (default 1).
	public static double Time() { return Clock(clock) + offset; }
	static readonly double speed = Speed();
	static double Speed() { double s; return double.TryParse(Environment.GetEnvironmentVariable("GAME_SPEED"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out s) && s > 0 ? s : 1; }
	internal static double Clock(Stopwatch w) { return w.Elapsed.TotalSeconds * speed; }

	public static bool Connect(string gameVersion) {
		if (connected || connecting) { Debug.LogWarning("PhotonNetwork: ConnectUsingSettings: already connected"); return false; }
		string host = Environment.GetEnvironmentVariable("PHOTON_HOST");
		if (string.IsNullOrEmpty(host)) host = "localhost";
		int port;
		if (!int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), out port)) port = 5055;
		IPAddress address = Loopback(host);
		if (address == null) { Debug.LogError("PhotonNetwork: PHOTON_HOST " + host + " is not a loopback address; staying offline"); return false; }
		EnsurePump();
		connecting = true;
		int gen = ++generation;
		Debug.Log("PhotonNetwork: ConnectUsingSettings(" + gameVersion + "): connecting to " + address + ":" + port);
		PhotonLink.Background(() => Dial(address, port, gen));
		return true;
	}

	// Bounded retries; the first client that finds nobody listening starts the relay in this process.
	static void Dial(IPAddress address, int port, int gen) {
		TcpClient tcp = null;
		for (int i = 0; i < 30 && tcp == null && gen == generation; i++) {
			tcp = new TcpClient(address.AddressFamily);
			try { tcp.Connect(address, port); } catch (SocketException) {
				tcp.Close();
				tcp = null;
				if (!PhotonRelay.Start(address, port)) System.Threading.Thread.Sleep(100);
			}
		}
		lock (gate) {
			if (gen != generation) { if (tcp != null) tcp.Close(); return; }
			if (tcp == null) {
				Post(() => { if (gen == generation) { connecting = false; Debug.LogWarning("PhotonNetwork: no relay at " + address + ":" + port); } });
				return;
			}
			link = new PhotonLink(tcp, null);
			link.Start(OnMessage, l => Post(() => { if (l == link) Lost(); }));
			link.Send("hello", Clock(clock));
		}
	}

	static void OnMessage(PhotonLink l, object[] m) {
		if ((string)m[0] == "welcome") {
			double now = Clock(clock);
			m[1] = (double)m[2] + (now - (double)m[1]) / 2 - now;
		}
		Post(() => { if (l == link) Handle(m); });
	}

	public static void Disconnect() {
		if (!connected && !connecting) return;
		Drop();
		Debug.Log("PhotonNetwork: disconnected");
	}

	static void Drop() {
		lock (gate) {
			generation++;
			if (link != null) link.Close();
			link = null;
		}
		connected = connecting = busy = false;
		ClearRoom();
	}

	static void ClearRoom() {
		busy = inRoom = false;
		others.Clear();
		player.ID = -1;
	}

	public static bool EnterRoom(string name, RoomOptions options, bool create, bool join) {
		if (!connected || inRoom || busy) { Debug.LogWarning("PhotonNetwork: cannot enter room " + name + (connected ? ": already in a room or on the way" : ": not connected")); return false; }
		if (options == null) options = new RoomOptions();
		link.Send("join", name, create, join, options.isOpen, options.maxPlayers, player.name, player.customProperties);
		busy = true;
		return true;
	}

	public static bool LeaveRoom() {
		if (!inRoom || busy) { Debug.LogWarning("PhotonNetwork: LeaveRoom: not in a room"); return false; }
		link.Send("leave");
		busy = true;
		return true;
	}

	// Merged into the local player's properties (a null value removes the key); the relay passes them on.
	public static void SetPlayerProperties(Hashtable props) {
		Merge(player.customProperties, props);
		if (connected) link.Send("props", props);
	}

	// target is used when toPlayer is null.
	public static void SendRpc(PhotonView view, string method, PhotonTargets target, PhotonPlayer toPlayer, object[] args) {
		if (!connected || !inRoom) {
			Debug.Log("PhotonView " + view.viewID + ": RPC " + method + " to " + (toPlayer != null ? toPlayer.ToString() : target.ToString()) + " not sent (not in a room)");
			return;
		}
		link.Send("rpc", view.viewID, method, toPlayer != null ? toPlayer.ID : 0, args ?? new object[0]);
	}

	static void Handle(object[] m) {
		PhotonPlayer p;
		PhotonView v;
		switch ((string)m[0]) {
		case "welcome":
			offset = (double)m[1];
			connecting = !(connected = true);
			Debug.Log("PhotonNetwork: connected");
			Say("OnConnectedToMaster");
			if (autoJoinLobby) Say("OnJoinedLobby");
			break;
		case "joined":
			busy = !(inRoom = true);
			player.ID = (int)m[2];
			others.Clear();
			foreach (object[] o in (object[])m[3]) others.Add(NewPlayer(o));
			Debug.Log("PhotonNetwork: joined room " + m[1] + " as actor " + player.ID + " with " + others.Count + " other(s)");
			Say("OnJoinedRoom");
			break;
		case "fail":
			busy = false;
			Debug.Log("PhotonNetwork: " + ((bool)m[1] ? "create" : "join") + " room failed: " + m[3]);
			if (!(bool)m[1]) Say("OnPhotonJoinRoomFailed", new object[] { (short)(int)m[2], m[3] });
			break;
		case "left":
			ClearRoom();
			Say("OnLeftRoom");
			Say("OnConnectedToMaster");
			if (autoJoinLobby) Say("OnJoinedLobby");
			break;
		case "enter":
			p = NewPlayer(new object[] { m[1], m[2], m[3] });
			others.Add(p);
			Say("OnPhotonPlayerConnected", p);
			break;
		case "exit":
			p = Find((int)m[1]);
			if (p == null || p == player) break;
			others.Remove(p);
			Say("OnPhotonPlayerDisconnected", p);
			break;
		case "props":
			if ((p = Find((int)m[1])) != null) Merge(p.customProperties, (Hashtable)m[2]);
			break;
		case "rpc":
			if ((v = View((int)m[2])) == null) { Debug.LogWarning("PhotonNetwork: RPC " + m[3] + " for missing PhotonView " + m[2]); break; }
			Debug.Log("PhotonNetwork: RPC " + m[3] + "(" + string.Join(", ", (object[])m[4]) + ") from actor " + m[1]);
			v.ExecuteRpc((string)m[3], (object[])m[4]);
			break;
		case "ser":
			if ((v = View((int)m[2])) != null && !v.isMine && v.synchronization != ViewSynchronization.Off) v.Serialize(new PhotonStream(false, (object[])m[3]));
			break;
		}
	}

	// The relay went away: the others are gone, then the connection.
	static void Lost() {
		link = null;
		Debug.LogWarning("PhotonNetwork: lost the connection to the relay");
		foreach (PhotonPlayer o in others.ToArray()) { others.Remove(o); Say("OnPhotonPlayerDisconnected", o); }
		connected = connecting = false;
		ClearRoom();
	}

	// Owned views with observed components, about ten times a second (called by the pump).
	internal static void SendObserved() {
		if (!connected || !inRoom || others.Count == 0) return;
		foreach (PhotonView v in Object.FindObjectsOfType<PhotonView>()) {
			if (v.synchronization == ViewSynchronization.Off || v.ownerId != player.ID || v.ObservedComponents == null || v.ObservedComponents.Count == 0) continue;
			PhotonStream s = new PhotonStream(true, null);
			v.Serialize(s);
			link.Send("ser", v.viewID, s.ToArray());
		}
	}

	// Runs what arrived before this frame began (called by the pump each frame).
	internal static void Drain() {
		KeyValuePair<int, Action> item;
		while (inbox.TryPeek(out item) && item.Key != UnityEngine.Time.frameCount && inbox.TryDequeue(out item)) {
			try { item.Value(); } catch (Exception e) { Debug.LogException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}
	}

	static void Post(Action a) { inbox.Enqueue(new KeyValuePair<int, Action>(UnityEngine.Time.frameCount, a)); }

	// A PUN callback, sent by name to every live MonoBehaviour.
	static void Say(string message, object arg = null) {
		foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
			if (o != null) Engine.Message((Component)o, message, arg, arg != null);
	}

	static PhotonPlayer NewPlayer(object[] o) { return new PhotonPlayer((int)o[0], (string)o[1]) { customProperties = (Hashtable)o[2] }; }

	static PhotonPlayer Find(int actor) {
		if (actor == player.ID) return player;
		foreach (PhotonPlayer o in others) if (o.ID == actor) return o;
		return null;
	}

	static PhotonView View(int id) {
		foreach (PhotonView v in Object.FindObjectsOfType<PhotonView>()) if (v.viewID == id) return v;
		return null;
	}

	internal static void Merge(Hashtable into, Hashtable props) {
		foreach (DictionaryEntry e in props) if (e.Value == null) into.Remove(e.Key); else into[e.Key] = e.Value;
	}

	// host as a loopback address (IPv4 preferred), else null.
	static IPAddress Loopback(string host) {
		IPAddress a = null;
		try {
			foreach (IPAddress x in Dns.GetHostAddresses(host))
				if (IPAddress.IsLoopback(x) && (a == null || x.AddressFamily == AddressFamily.InterNetwork)) a = x;
		} catch (SocketException) { }
		return a;
	}

	static void EnsurePump() {
		if (pump != null) return;
		GameObject go = new GameObject("~PhotonPump");
		Object.DontDestroyOnLoad(go);
		pump = go.AddComponent<PhotonPump>();
	}

	// Closes the connection and this process's relay (engine quit, StandIns.Reset).
	internal static void Shutdown() { Drop(); PhotonRelay.Stop(); }

	internal static void Reset() {
		Shutdown();
		KeyValuePair<int, Action> item;
		while (inbox.TryDequeue(out item)) { }
		autoJoinLobby = true;
		offset = 0;
		player = new PhotonPlayer(-1, "");
	}
}

// Drains the incoming queue and sends observed views on the engine's frames; closes sockets at quit.
internal class PhotonPump : UnityEngine.MonoBehaviour {
	float lastSent;

	void Update() {
		PhotonClient.Drain();
		float now = UnityEngine.Time.realtimeSinceStartup;
		if (now - lastSent >= 0.099f || now < lastSent) {
			lastSent = now;
			PhotonClient.SendObserved();
		}
	}

	void OnApplicationQuit() { PhotonClient.Shutdown(); }
}
