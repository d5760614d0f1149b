// Stand-in for PUN's PhotonNetwork: the members the game uses, a thin front over PhotonClient's state.
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork {
	public static bool connected { get { return PhotonClient.connected; } }
	public static bool inRoom { get { return PhotonClient.inRoom; } }
	public static bool autoJoinLobby { get { return PhotonClient.autoJoinLobby; } set { PhotonClient.autoJoinLobby = value; } }
	public static PhotonPlayer player { get { return PhotonClient.player; } }
	public static string playerName { get { return PhotonClient.player.name; } set { PhotonClient.player.name = value; } }
	public static PhotonPlayer[] otherPlayers { get { return PhotonClient.others.ToArray(); } }
	public static bool isMasterClient { get { return PhotonClient.IsMaster(PhotonClient.player); } }
	public static double time { get { return PhotonClient.Time(); } }

	public static bool ConnectUsingSettings(string gameVersion) { return PhotonClient.Connect(gameVersion); }
	public static void Disconnect() { PhotonClient.Disconnect(); }
	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return PhotonClient.EnterRoom(roomName, roomOptions, true, true); }
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return PhotonClient.EnterRoom(roomName, roomOptions, true, false); }
	public static bool JoinRoom(string roomName) { return PhotonClient.EnterRoom(roomName, null, false, true); }
	public static bool LeaveRoom() { return PhotonClient.LeaveRoom(); }
	public static void SetPlayerCustomProperties(Hashtable customProperties) { PhotonClient.SetPlayerProperties(customProperties); }
}
