// Stand-in for PUN's small types: PhotonPlayer, RoomOptions, TypedLobby, PhotonTargets, ViewSynchronization,
// PhotonStream, PhotonMessageInfo and the [RPC] attribute.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonPlayer {
	public int ID { get; internal set; }
	public string name;
	public Hashtable customProperties { get; internal set; }

	public PhotonPlayer(int id, string name) {
		ID = id;
		this.name = name;
		customProperties = new Hashtable();
	}

	public override string ToString() {
		return "#" + ID + " '" + name + "'";
	}
}

public class RoomOptions {
	public bool isOpen = true;
	public bool isVisible = true;
	public int maxPlayers;
}

public class TypedLobby {
	public static readonly TypedLobby Default = new TypedLobby();
}

public enum PhotonTargets { Others }

public enum ViewSynchronization { Off, ReliableDeltaCompressed }

public class PhotonStream {
	readonly List<object> data;
	int readPos;

	public PhotonStream(bool write, object[] incoming) {
		isWriting = write;
		data = incoming == null ? new List<object>() : new List<object>(incoming);
	}

	public bool isWriting { get; private set; }
	public void SendNext(object obj) { if (isWriting) data.Add(obj); }
	public object ReceiveNext() { return readPos < data.Count ? data[readPos++] : null; }
	public object[] ToArray() { return data.ToArray(); }
}

public struct PhotonMessageInfo { }

[AttributeUsage(AttributeTargets.Method)]
public class RPCAttribute : Attribute {
}
