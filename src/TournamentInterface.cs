/*
 * Shows the match HUD once both players are ready. StartInterface fills the names and piece
 * materials from fields that TournamentConnectionScreen sets beforehand. Leave and new-game
 * actions shut down the active network role through TournamentServer or TournamentClient, then
 * change scene. Disconnect callbacks open LeaveDialog.
 */
using UnityEngine;

public class TournamentInterface : MonoBehaviour {

    public string playerName1;
    public string playerName2;
    public int playerSkin1;
    public int playerSkin2;
    public Transform LeaveDialog;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Call this only after all four player fields are set. The skin values index
    /// GameManager.PieceSkins directly, and player 1 always gets Black_Heart while player 2 gets
    /// White_Heart.
    /// </summary>
    public void StartInterface()
    {
        this.transform.FindChild("Canvas").gameObject.SetActive(true);
        this.transform.FindChild("Canvas").FindChild("Player1").FindChild("Text").GetComponent<UnityEngine.UI.Text>().text = playerName1;
        this.transform.FindChild("Canvas").FindChild("Player2").FindChild("Text").GetComponent<UnityEngine.UI.Text>().text = playerName2;

        this.transform.FindChild("Canvas").FindChild("Player1").FindChild("Piece").GetComponent<Renderer>().material = GameManager.Instance.PieceSkins[playerSkin1].transform.GetComponent<PieceSkin>().Black_Heart;
        this.transform.FindChild("Canvas").FindChild("Player2").FindChild("Piece").GetComponent<Renderer>().material = GameManager.Instance.PieceSkins[playerSkin2].transform.GetComponent<PieceSkin>().White_Heart;
    }

    /// <summary>
    /// Every branch ends in MainMenu; the network role only decides which teardown runs first.
    /// </summary>
    public void LeaveGame()
    {
        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<TournamentServer>().CloseServer();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        }
        else if (Network.isClient)
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<TournamentClient>().LeaveServer();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        }
        else
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");


    }

    void OnDisconnectedFromServer()
    {
        LeaveDialog.gameObject.SetActive(true);
    }

    /// <summary>
    /// This runs on the host when the client drops. The server is closed before the dialog appears.
    /// </summary>
    void OnPlayerDisconnected()
    {
        GameManager.Instance.transform.FindChild("Server").GetComponent<TournamentServer>().CloseServer();
        LeaveDialog.gameObject.SetActive(true);
    }

   public void CloseLeaveDialog()
    {
        LeaveDialog.gameObject.SetActive(false);
    }

    /// <summary>
    /// Any peer that is not the server takes the client teardown path. The level reload then
    /// restarts matchmaking through the connection screen.
    /// </summary>
    public void NewGame() {

        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<TournamentServer>().CloseServer();
        }
        else
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<TournamentClient>().LeaveServer();
        }

        Application.LoadLevel(Application.loadedLevel);
    }


}
