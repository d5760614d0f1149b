// Stand-in for the Photon server: a relay on loopback, started in-process by the first client that finds none.
// Rooms hold actors numbered from 1 in join order; it keeps player names and properties, routes RPCs and view state,
// and its clock (wall-clock seconds since it started, times GAME_SPEED) is PhotonNetwork.time.
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Hashtable = ExitGames.Client.Photon.Hashtable;

internal static class PhotonRelay {
	class Peer { public PhotonLink link; public int actor; public Room room; public string name; public Hashtable props = new Hashtable(); }
	class Room { public string name; public bool open; public int max, next = 1; public List<Peer> actors = new List<Peer>(); }

	static readonly object gate = new object();
	static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
	static readonly List<Peer> peers = new List<Peer>();
	static readonly Stopwatch clock = new Stopwatch();
	static TcpListener listener;

	// False when the port is taken (another copy's relay, or something else).
	public static bool Start(IPAddress address, int port) {
		lock (gate) {
			if (listener != null) return true;
			TcpListener l = new TcpListener(address, port);
			try { l.Start(); } catch (SocketException) { return false; }
			listener = l;
			clock.Restart();
			PhotonLink.Background(() => Accept(l));
			UnityEngine.Debug.Log("Photon relay: listening on " + address + ":" + port);
			return true;
		}
	}

	public static void Stop() {
		lock (gate) {
			if (listener == null) return;
			listener.Stop();
			listener = null;
			foreach (Peer p in peers) p.link.Close();
			peers.Clear();
			rooms.Clear();
		}
	}

	static void Accept(TcpListener l) {
		while (true) {
			TcpClient c;
			try { c = l.AcceptTcpClient(); } catch (System.Exception) { return; }
			lock (gate) {
				if (listener != l) { c.Close(); return; }
				Peer p = new Peer();
				p.link = new PhotonLink(c, p);
				peers.Add(p);
				p.link.Start(OnMessage, OnClosed);
			}
		}
	}

	static void OnClosed(PhotonLink link) {
		lock (gate) {
			Peer p = (Peer)link.owner;
			Leave(p);
			peers.Remove(p);
		}
	}

	static void OnMessage(PhotonLink link, object[] m) {
		lock (gate) {
			Peer p = (Peer)link.owner;
			if (!peers.Contains(p)) return;
			switch ((string)m[0]) {
			case "hello": link.Send("welcome", m[1], PhotonClient.Clock(clock)); break;
			case "join": Join(p, (string)m[1], (bool)m[2], (bool)m[3], (bool)m[4], (int)m[5], (string)m[6], (Hashtable)m[7]); break;
			case "leave": Leave(p); link.Send("left"); break;
			case "props":
				PhotonClient.Merge(p.props, (Hashtable)m[1]);
				if (p.room != null) foreach (Peer o in p.room.actors) if (o != p) o.link.Send("props", p.actor, m[1]);
				break;
			case "rpc": // view, method, actor (0: all the others), args
				if (p.room == null) break;
				int target = (int)m[3];
				foreach (Peer o in p.room.actors)
					if (target == 0 ? o != p : o.actor == target)
						o.link.Send("rpc", p.actor, m[1], m[2], m[4]);
				break;
			case "ser": // view, state
				if (p.room != null) foreach (Peer o in p.room.actors) if (o != p) o.link.Send("ser", p.actor, m[1], m[2]);
				break;
			}
		}
	}

	static void Join(Peer p, string name, bool create, bool join, bool open, int max, string player, Hashtable props) {
		Leave(p);
		Room r;
		rooms.TryGetValue(name, out r);
		int code = 0;
		string error = null;
		if (r != null && !join) { code = 32766; error = "A game with the specified id already exist."; }
		else if (r == null && !create) { code = 32758; error = "Game does not exist"; }
		else if (r != null && !r.open) { code = 32764; error = "Game closed"; }
		else if (r != null && r.max > 0 && r.actors.Count >= r.max) { code = 32765; error = "Game full"; }
		if (error != null) { p.link.Send("fail", !join, code, error); return; }
		if (r == null) rooms[name] = r = new Room { name = name, open = open, max = max };
		p.name = player;
		p.props = props;
		p.actor = r.next++;
		p.room = r;
		object[] list = new object[r.actors.Count];
		for (int i = 0; i < list.Length; i++) {
			Peer o = r.actors[i];
			list[i] = new object[] { o.actor, o.name, o.props };
			o.link.Send("enter", p.actor, p.name, p.props);
		}
		r.actors.Add(p);
		p.link.Send("joined", name, p.actor, list);
	}

	static void Leave(Peer p) {
		Room r = p.room;
		if (r == null) return;
		r.actors.Remove(p);
		p.room = null;
		foreach (Peer o in r.actors) o.link.Send("exit", p.actor);
		if (r.actors.Count == 0) rooms.Remove(r.name);
	}
}
