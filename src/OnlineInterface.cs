/*
 * Runs the online match HUD and the ways out of a match. It fills in both players' names and heart
 * icons, shuts down the host or guest connection before returning to the main menu or reloading,
 * and shows LeaveDialog when the other side drops.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OnlineInterface : MonoBehaviour {

    public string playerName1;
    public string playerName2;
    public int playerSkin1;
    public int playerSkin2;

    public Transform LeaveDialog;

    // Use this for initialization
    void Start()
    {
	}
	
	// Update is called once per frame
	void Update()
    {
	
	}

    public void StartInterface()
    {
        transform.FindChild("Canvas").gameObject.SetActive(true);

        transform.FindChild("Canvas").FindChild("Player1").FindChild("Text").GetComponent<Text>().text = playerName1;
        transform.FindChild("Canvas").FindChild("Player2").FindChild("Text").GetComponent<Text>().text = playerName2;

        // Player 1 shows its skin's black heart and player 2 the white heart. The skin indices are
        // not range-checked here, unlike in MakeBlack and MakeWhite.
        transform.FindChild("Canvas").FindChild("Player1").FindChild("Piece").GetComponent<Renderer>().material = GameManager.Instance.PieceSkins[playerSkin1].transform.GetComponent<PieceSkin>().Black_Heart;
        transform.FindChild("Canvas").FindChild("Player2").FindChild("Piece").GetComponent<Renderer>().material = GameManager.Instance.PieceSkins[playerSkin2].transform.GetComponent<PieceSkin>().White_Heart;
    }

    public void LeaveGame()
    {
        // The connection is closed before MainMenu loads; with no connection the menu loads
        // directly.
        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<GameServer>().CloseServer();
            SceneManager.LoadScene("MainMenu");
        }
        else if (Network.isClient)
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<GameClient>().LeaveServer();
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Unity calls this on the guest when its connection ends.
    /// </summary>
    void OnDisconnectedFromServer()
    {
        LeaveDialog.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unity calls this on the host when a guest leaves; the server is closed before the dialog
    /// appears.
    /// </summary>
    void OnPlayerDisconnected()
    {
        GameManager.Instance.transform.FindChild("Server").GetComponent<GameServer>().CloseServer();
        LeaveDialog.gameObject.SetActive(true);
    }

    public void CloseLeaveDialog()
    {
        LeaveDialog.gameObject.SetActive(false);
    }

    public void NewGame()
    {
        // Anything that is not the host, even with no connection, goes through LeaveServer before
        // the current scene reloads.
        if (Network.isServer)
        {
            GameManager.Instance.transform.FindChild("Server").GetComponent<GameServer>().CloseServer();
        }
        else
        {
            GameManager.Instance.transform.FindChild("Client").GetComponent<GameClient>().LeaveServer();
        }
        Application.LoadLevel(Application.loadedLevel);
    }
}
