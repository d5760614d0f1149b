/*
 * Describes a networked opponent: the PlayerInfo data, optionally filled from a Photon hashtable,
 * plus the Photon player it belongs to and the lobby panel built for it. GenerateLobbyUiPanel
 * clones a template panel, links it back to this object and keeps it in lobbyUiPanel so that
 * DestroyLobbyUiPanel can remove it later.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MultiplayerOpponentInfo : PlayerInfo {
	public int networkId;
	public string networkName;
	public PhotonPlayer photonPlayer;
	public UIPlayerInfoPanel lobbyUiPanel;

	public MultiplayerOpponentInfo(PhotonPlayer photonPlayer) {
		this.photonPlayer = photonPlayer;
	}

	public MultiplayerOpponentInfo(PhotonPlayer photonPlayer, Hashtable hashtable) : base(hashtable) {
		this.photonPlayer = photonPlayer;
	}

	public UIPlayerInfoPanel GenerateLobbyUiPanel(Transform parent, GameObject panelTemplate, IOpponentButtonReceiver receiver, Manager m, UIController ui) {
		Vector3 oldScale = panelTemplate.transform.localScale;
		float oldY = panelTemplate.transform.localPosition.y;

		lobbyUiPanel = ((GameObject)GameObject.Instantiate(panelTemplate)).GetComponent<UIPlayerInfoPanel>();
		lobbyUiPanel.name = photonPlayer.name;
		// Scale and height are read from the template first and set again after parenting, because
		// assigning transform.parent keeps the world placement and can change the local values.
		lobbyUiPanel.transform.parent = parent;
		lobbyUiPanel.transform.localScale = oldScale;
		lobbyUiPanel.transform.localPosition = new Vector3(0, oldY, -1);
		lobbyUiPanel.GeneratePreRaceLabels(this);
		NGUITools.SetActive(lobbyUiPanel.gameObject, true);
		lobbyUiPanel.Receiver = receiver;
		lobbyUiPanel.Info = this;
		return lobbyUiPanel;
	}

	public void DestroyLobbyUiPanel() {
		if(lobbyUiPanel != null) {
			GameObject.DestroyImmediate(lobbyUiPanel.gameObject);
		}
	}
}
