// Stand-in for Photon's transport: one TCP connection carrying typed messages, read and written on background threads.
// A message is an object[] (op name first). Each value is a tag byte and its data (BinaryWriter layout):
// n null, i int, f float, d double, s string (length-prefixed UTF-8), b bool, v Vector3, q Quaternion,
// t Hashtable (count, then key and value pairs), a object[] (count, then items).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

internal class PhotonLink {
	readonly TcpClient tcp;
	readonly BlockingCollection<byte[]> outbox = new BlockingCollection<byte[]>();
	public readonly object owner;

	public PhotonLink(TcpClient tcp, object owner) {
		this.tcp = tcp;
		this.owner = owner;
		tcp.NoDelay = true;
	}

	// onMessage runs on the reader thread; onClosed runs once when the connection ends (either side).
	public void Start(Action<PhotonLink, object[]> onMessage, Action<PhotonLink> onClosed) {
		NetworkStream stream = tcp.GetStream();
		Background(() => {
			try { foreach (byte[] b in outbox.GetConsumingEnumerable()) stream.Write(b, 0, b.Length); } catch (Exception) { }
			tcp.Close();
		});
		Background(() => {
			BinaryReader r = new BinaryReader(new BufferedStream(stream));
			try {
				while (true) onMessage(this, (object[])Read(r));
			} catch (Exception e) {
				if (!(e is IOException || e is ObjectDisposedException)) Debug.LogError("Photon link: " + e);
			}
			Close();
			onClosed(this);
		});
	}

	public void Send(params object[] msg) {
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		Write(w, msg);
		w.Flush();
		try { outbox.Add(ms.ToArray()); } catch (InvalidOperationException) { }
	}

	// Sends what is queued, then closes the socket.
	public void Close() {
		try { outbox.CompleteAdding(); } catch (ObjectDisposedException) { }
	}

	internal static void Background(ThreadStart run) {
		Thread t = new Thread(run);
		t.IsBackground = true;
		t.Start();
	}

	static void Write(BinaryWriter w, object o) {
		if (o == null) w.Write((byte)'n');
		else if (o is int) { w.Write((byte)'i'); w.Write((int)o); }
		else if (o is float) { w.Write((byte)'f'); w.Write((float)o); }
		else if (o is double) { w.Write((byte)'d'); w.Write((double)o); }
		else if (o is string) { w.Write((byte)'s'); w.Write((string)o); }
		else if (o is bool) { w.Write((byte)'b'); w.Write((bool)o); }
		else if (o is Vector3) { Vector3 v = (Vector3)o; w.Write((byte)'v'); w.Write(v.x); w.Write(v.y); w.Write(v.z); }
		else if (o is Quaternion) { Quaternion q = (Quaternion)o; w.Write((byte)'q'); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
		else if (o is IDictionary) {
			IDictionary d = (IDictionary)o;
			w.Write((byte)'t');
			w.Write(d.Count);
			foreach (DictionaryEntry e in d) { Write(w, e.Key); Write(w, e.Value); }
		} else if (o is object[]) {
			object[] a = (object[])o;
			w.Write((byte)'a');
			w.Write(a.Length);
			foreach (object x in a) Write(w, x);
		} else throw new ArgumentException("PhotonNetwork cannot send a value of type " + o.GetType().Name);
	}

	static object Read(BinaryReader r) {
		char tag = (char)r.ReadByte();
		switch (tag) {
		case 'n': return null;
		case 'i': return r.ReadInt32();
		case 'f': return r.ReadSingle();
		case 'd': return r.ReadDouble();
		case 's': return r.ReadString();
		case 'b': return r.ReadBoolean();
		case 'v': return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
		case 'q': return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
		case 't': {
			Hashtable h = new Hashtable();
			for (int n = r.ReadInt32(); n > 0; n--) { object k = Read(r); h[k] = Read(r); }
			return h;
		}
		case 'a': {
			object[] a = new object[r.ReadInt32()];
			for (int i = 0; i < a.Length; i++) a[i] = Read(r);
			return a;
		}
		}
		throw new InvalidDataException("bad value tag " + (int)tag);
	}
}
