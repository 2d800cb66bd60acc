/*
 * Runs the tournament lobby. Start asks the TournamentClient under GameManager to find or host a
 * quick match. Unity network callbacks show both player panels once a peer is present and swap the
 * start button for LFNO when the peer leaves. PlayerReady sends the local username and skin by
 * RPC. The client always fills panel 2 and the host panel 1. Each Ready method writes its panel,
 * copies the name and skin to TournamentInterface, and starts the game only if the other panel's
 * Status label already reads "Ready". That label text is the only shared readiness state.
 */
using UnityEngine;
using System.Linq;
using System.Text;

public class TournamentConnectionScreen : MonoBehaviour {
    public Transform Player1;
    public Transform Player2;
    public Transform StartBtn;
    public Transform LFNO;
    public Transform Info;
    public Transform LoadingImage;
    public Transform OnlineInterface;

	// Use this for initialization
	void Start () {
        // QuickClientJoin sets three refresh tries and starts the host-list coroutine. The client
        // then joins a listed game with one player or asks the server component to host.
        GameManager.Instance.transform.FindChild("Client").GetComponent<TournamentClient>().QuickClientJoin();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// On the host, Unity calls this when the client connects. It matches OnConnectedToServer, so
    /// both peers end up with the same lobby layout.
    /// </summary>
    void OnPlayerConnected(NetworkPlayer p)
    {
        Debug.Log("OnPlayerConnected");
        Player1.gameObject.SetActive(true);
        Player2.gameObject.SetActive(true);
        Info.GetComponent<InfoScreen>().text = "Waiting For Players";
        LoadingImage.gameObject.SetActive(false);
        StartBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
    }


    /// <summary>
    /// The host lost its client, so starting is impossible; LFNO offers to look for a new opponent
    /// instead.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer p)
    {
        StartBtn.gameObject.SetActive(false);
        LFNO.gameObject.SetActive(true);
    }

    /// <summary>
    /// This is the client-side counterpart of OnPlayerDisconnected, with the same swap of buttons.
    /// </summary>
    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        StartBtn.gameObject.SetActive(false);
        LFNO.gameObject.SetActive(true);
    }

    void OnConnectedToServer()
    {
        Debug.Log("OnConnectedToServer");
        Player1.gameObject.SetActive(true);
        Player2.gameObject.SetActive(true);
        Info.GetComponent<InfoScreen>().text = "Waiting For Players";
        LoadingImage.gameObject.SetActive(false);
        StartBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
    }

    /// <summary>
    /// It tears down whichever network role is active, then reloads the current level. The reload
    /// runs Start again, so matchmaking begins anew.
    /// </summary>
    public void LFNOCalled()
    {
        if (Network.isClient)
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<TournamentClient>().LeaveServer();
        }
        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<TournamentServer>().CloseServer();
        }
        Application.LoadLevel(Application.loadedLevel);
    }

    /// <summary>
    /// The teardown is the same as LFNOCalled, but it returns to MainMenu instead of requeuing.
    /// </summary>
    public void BackButtonCalled()
    {
        if (Network.isClient)
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<TournamentClient>().LeaveServer();
        }
        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<TournamentServer>().CloseServer();
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// RPCMode.All includes the sender, so the client's own panel updates too. The host gets the
    /// same effect by sending to Others and calling ReadyPlayer1 locally.
    /// </summary>
    public void PlayerReady()
    {
        if (Network.isClient)
        {
            GetComponent<NetworkView>().RPC("ReadyPlayer2", RPCMode.All, PlayerPrefs.GetString("Username"),GameManager.Instance.FirstUser.skin);
        }
        if (Network.isServer)
        {
            GetComponent<NetworkView>().RPC("ReadyPlayer1", RPCMode.Others, PlayerPrefs.GetString("Username"), GameManager.Instance.FirstUser.skin);
            ReadyPlayer1(PlayerPrefs.GetString("Username"), GameManager.Instance.FirstUser.skin);
        }
    }


    /// <summary>
    /// For example, the host readies first and ReadyPlayer1 runs on both peers. Panel 2 is not yet
    /// Ready, so it waits. Later ReadyPlayer2 runs on both, finds panel 1 Ready and starts the game
    /// everywhere.
    /// </summary>
    [RPC]
    public void ReadyPlayer1(string name, int skin)
    {
        Player1.FindChild("name").GetComponent<UnityEngine.UI.Text>().text = name;
        Player1.FindChild("Status").GetComponent<UnityEngine.UI.Text>().text = "Ready";
        Player1.FindChild("Image").GetComponent<animate>().StopAnimating();

        OnlineInterface.GetComponent<TournamentInterface>().playerName1 = name;
        OnlineInterface.GetComponent<TournamentInterface>().playerSkin1 = skin;

        // Readiness is read back from the other panel's displayed text, so the exact string
        // "Ready" must match what ReadyPlayer2 writes.
        if (Player2.FindChild("Status").GetComponent<UnityEngine.UI.Text>().text != "Ready")
        {
            Info.GetComponent<InfoScreen>().text = "Waiting For Players 2";
        }
        else {
            Info.GetComponent<InfoScreen>().text = "Game Is Starting";
            OnlineInterface.GetComponent<TournamentInterface>().StartInterface();
            this.gameObject.SetActive(false);
        }

    }

    [RPC]
    public void ReadyPlayer2(string name, int skin)
    {
        Player2.FindChild("name").GetComponent<UnityEngine.UI.Text>().text = name;
        Player2.FindChild("Status").GetComponent<UnityEngine.UI.Text>().text = "Ready";
        Player2.FindChild("Image").GetComponent<animate>().StopAnimating();

        OnlineInterface.GetComponent<TournamentInterface>().playerName2 = name;
        OnlineInterface.GetComponent<TournamentInterface>().playerSkin2 = skin;

        // This is the mirror of the check in ReadyPlayer1; both sides must use the identical
        // "Ready" string.
        if (Player1.FindChild("Status").GetComponent<UnityEngine.UI.Text>().text != "Ready")
        {
            Info.GetComponent<InfoScreen>().text = "Waiting For Players 1";
        }
        else
        {
            Info.GetComponent<InfoScreen>().text = "Game Is Starting";
            OnlineInterface.GetComponent<TournamentInterface>().StartInterface();
            this.gameObject.SetActive(false);
        }


    }


}
