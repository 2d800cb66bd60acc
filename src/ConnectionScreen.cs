/*
 * Runs the online lobby for a two-player match. On start it asks the Client child of GameManager
 * to begin a quick match search, and Unity's network callbacks then switch the panels between
 * connected and disconnected states. A ready press is sent to the peers as an RPC that fills that
 * player's panel and stores the name and skin on OnlineInterface. When a peer sees both Status
 * labels reading "Ready", it starts the interface and hides this screen, so that label text works
 * as the readiness state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ConnectionScreen : MonoBehaviour
{
    #region Startup/update?
	/// <summary>
	/// Player1 is the server's panel and Player2 the client's, matching which RPC each side sends
	/// in PlayerReady.
	/// </summary>
	public Transform Player1,Player2, StartBtn, LFNO, Info, LoadingImage;
    public Transform OnlineInterface;
    // Use this for initialization
    void Start()
    {
        //search for players
        GameManager.Instance.transform.FindChild("Client").GetComponent<GameClient>().QuickClientJoin();
    }

    void Update()
    {
    }
    #endregion

	
	
	#region function Connecting Players
	/// <summary>
	/// This server-side callback for a joining client shows the same connected state that
	/// OnConnectedToServer shows on the client, so both peers can press Start.
	/// </summary>
	void OnPlayerConnected(NetworkPlayer p){
        Debug.Log("OnPlayerConnected");
		Player1.gameObject.SetActive(true);
		Player2.gameObject.SetActive(true);
		Info.GetComponent<InfoScreen>().text = "Waiting For Players";
		LoadingImage.gameObject.SetActive(false);
		StartBtn.GetComponent<Button>().interactable = true;
	}

	/// <summary>
	/// Losing the other peer hides the start button and shows LFNO, whose handler ends the session
	/// and reloads the scene.
	/// </summary>
	void OnPlayerDisconnected(NetworkPlayer p){
        
		StartBtn.gameObject.SetActive(false);
		LFNO.gameObject.SetActive(true);
	}

	void OnDisconnectedFromServer(NetworkDisconnection info){
        
		StartBtn.gameObject.SetActive(false);
		LFNO.gameObject.SetActive(true);
	}

	void OnConnectedToServer(){
        Debug.Log("OnConnectedToServer");
		Player1.gameObject.SetActive(true);
		Player2.gameObject.SetActive(true);
		Info.GetComponent<InfoScreen>().text = "Waiting For Players";
		LoadingImage.gameObject.SetActive(false);
		StartBtn.GetComponent<Button>().interactable = true;
    }
	#endregion
	
	#region Button function
    public void LFNOCalled()
    {
        if (Network.isClient)
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<GameClient>().LeaveServer();
        }
        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<GameServer>().CloseServer();
        }
        // Reloading the current scene runs Start again, which begins a fresh quick match search.
        Application.LoadLevel(Application.loadedLevel);
    }

    public void BackButtonCalled()
    {
        if (Network.isClient)
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<GameClient>().LeaveServer();
        }
        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<GameServer>().CloseServer();
        }
        // This is the same teardown as LFNOCalled, but it returns to the main menu instead of
        // searching again.
        SceneManager.LoadScene("MainMenu");
    }
	
	
	public void PlayerReady(){
		if(Network.isClient){
			// RPCMode.All includes the sender, so the client fills its own Player2 panel as well
			// as the server's.
			GetComponent<NetworkView>().RPC("ReadyPlayer2",RPCMode.All
                , new object[] { GameManager.Instance.FirstUser.name, GameManager.Instance.FirstUser.skin });
		}
		if(Network.isServer){
			// Others excludes the server, so the direct call below gives the server's own screen
			// the same update.
			GetComponent<NetworkView>().RPC("ReadyPlayer1", RPCMode.Others
                , new object[] { GameManager.Instance.FirstUser.name, GameManager.Instance.FirstUser.skin });
            ReadyPlayer1(GameManager.Instance.FirstUser.name, GameManager.Instance.FirstUser.skin);
		}
	}
    #endregion
	
   #region RPC
	[RPC]
	public void ReadyPlayer1(string name, int skin){
		Player1.FindChild("name").GetComponent<Text>().text = name;
		Player1.FindChild("Status").GetComponent<Text>().text = "Ready";
		Player1.FindChild("Image").GetComponent<animate>().StopAnimating();
        OnlineInterface.GetComponent<OnlineInterface>().playerName1 = name;
        OnlineInterface.GetComponent<OnlineInterface>().playerSkin1 = skin;
        // Example: the server presses first, Player2's label is not yet "Ready", so the text asks
        // for player 2. When the client's ReadyPlayer2 arrives on each peer it finds Player1 ready
        // and starts the game there.
        if (Player2.FindChild("Status").GetComponent<Text>().text != "Ready")
        {
            Info.GetComponent<InfoScreen>().text = "Waiting For Players 2";
        }
		else{
			Info.GetComponent<InfoScreen>().text = "Game Is Starting";
            OnlineInterface.GetComponent<OnlineInterface>().StartInterface();
            gameObject.SetActive(false);
        }
    }
	
	[RPC]
	public void ReadyPlayer2(string name, int skin)
    {
		Player2.FindChild("name").GetComponent<Text>().text = name;
		Player2.FindChild("Status").GetComponent<Text>().text = "Ready";
		Player2.FindChild("Image").GetComponent<animate>().StopAnimating();
        OnlineInterface.GetComponent<OnlineInterface>().playerName2 = name;
        OnlineInterface.GetComponent<OnlineInterface>().playerSkin2 = skin;
        // This mirrors ReadyPlayer1: whichever of the two RPCs reaches a peer second finds the
        // other label reading "Ready" and starts the game on that peer.
        if (Player1.FindChild("Status").GetComponent<Text>().text != "Ready")
        {
            Info.GetComponent<InfoScreen>().text = "Waiting For Players 1";
        }
		else{
			Info.GetComponent<InfoScreen>().text = "Game Is Starting";
            OnlineInterface.GetComponent<OnlineInterface>().StartInterface();
            gameObject.SetActive(false);
        }
    }
	#endregion
}
