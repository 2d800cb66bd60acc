/*
 * Runs a two-player networked match as a phase machine. Connection callbacks move it to
 * Initializing, and Update moves on once both OnlinePlayer components report Initialized. The
 * client then announces the start, asks the server to pick the first player and, in tournament
 * mode, asks a web service for a battle id. Turn changes and wins go through SwitchPlayer and
 * WinGame, whose RPC routing makes each peer run RPCSwitchPlayer or RPCWinGame once. The server
 * drives Player1 and the client drives Player2, a pairing that InitializePlayer, ThrowGame and the
 * disconnect handlers rely on.
 */
using UnityEngine;

public class OnlineBoard : MonoBehaviour {

	/// <summary>
	/// Update acts only on Initializing, StartGameInit and EndGame; this class also sets Connecting
	/// and StartGame.
	/// </summary>
	public enum GamePhases
	{
		Connecting,
		Initializing,
		StartGameInit,
		StartGame,
		StartTurn,
		ChoosePiece,
		Move,
		TakeOverBegin,
		TakeOver,
		Attack,
		EndTurn,
		EndGame
	}

	public Transform Grid;
	public Transform Player1;
	public Transform Player2;
	public Transform TextObject;
	public bool TournamentMode;
	public string BattleID;
	/// <summary>
	/// Pending web requests, polled in Update and reset to null once read so each response is
	/// handled only once.
	/// </summary>
	WWW StartBattle;
	WWW EndBattle;
	public GamePhases CurrentGamePhase;
	
	void Start () {

		CurrentGamePhase = GamePhases.Connecting;
	}

	void Update () {

		if(StartBattle != null && StartBattle.isDone)
		{
			if(!StartBattle.text.Contains("Error") && !StartBattle.text.Contains("Failed"))
			{
				Debug.Log("START BATTLE TRUE - " + StartBattle.text);
				// The split removes the success prefix and the closing marker, so a response "New
				// Battle Created Successfully[id][42]<br>" yields "42" as the first element.
				string [] BattlesORccations = StartBattle.text.Split(new string[]{"New Battle Created Successfully[id][","]<br>"},System.StringSplitOptions.RemoveEmptyEntries);
				Debug.Log("StartTournamentBattle RPC - #" + BattlesORccations[0]);
				// Only the client sends StartBattle, and RPCMode.Others delivers the id to the
				// server; the client does not set its own BattleID here.
				GetComponent<NetworkView>().RPC("StartTournamentBattle",RPCMode.Others,BattlesORccations[0]);
			}else
			{
				Debug.Log("START BATTLE FALSE - " + StartBattle.text);
			}
			StartBattle = null;

		}

		if(EndBattle != null && EndBattle.isDone)
		{
			Debug.Log("BATTLE END - " + EndBattle.text);
			EndBattle = null;
		}

		// Checked every frame until both players are initialized.
		if(CurrentGamePhase == GamePhases.Initializing)
		{
			if(Player1.transform.GetComponent<OnlinePlayer>().Initialized && Player2.transform.GetComponent<OnlinePlayer>().Initialized)
			{
				Debug.Log("StartGameInit");
				CurrentGamePhase = GamePhases.StartGameInit;
			}
		}
		// Can follow Initializing in the same frame. On both peers this block runs for one frame,
		// but only the client plays the sound, starts the turn and sends the request, so each
		// happens once per match.
		if(CurrentGamePhase == GamePhases.StartGameInit)
		{
			if(Network.isClient)
			{

				TextObject.GetComponent<OnlineTextScript>().StartText("Let The Battle Begin",0);
				Debug.Log("Game Start");
				GetComponent<NetworkView>().RPC("PlaySound",RPCMode.All,1);
				// Sent to Others, so it reaches the server, which is the only peer that draws the
				// first player.
				GetComponent<NetworkView>().RPC("StartPlayer",RPCMode.Others);

				if(TournamentMode)
				{
					
					StartBattle = new WWW("http://tournament.example/game/webservice.php?cmd=StartBattle&player1=" + Player1.transform.GetComponent<OnlinePlayer>().TournamentID + "&player2=" + Player2.transform.GetComponent<OnlinePlayer>().TournamentID);
				}
			}

			CurrentGamePhase = GamePhases.StartGame;
		}
		// While the phase stays EndGame, the banner is restarted every frame.
		if(CurrentGamePhase == GamePhases.EndGame)
		{
			TextObject.GetComponent<OnlineTextScript>().StartText("GAME OVER",0);
		}
	}
	void OnConnectedToServer()
	{
		Debug.Log("OnConnectedToServer");
		// On the client, connecting to the server starts initialization.
		CurrentGamePhase = GamePhases.Initializing;

	}
	void OnPlayerConnected(NetworkPlayer p)
	{
		Debug.Log("OnPlayerConnected");
		// On the server, a joining client starts initialization.
		CurrentGamePhase = GamePhases.Initializing;

	}
	/// <summary>
	/// Each peer initializes only its own player: the server Player1 and the client Player2.
	/// </summary>
	public void InitializePlayer()
	{
		Debug.Log("initialize Player");

		if(Network.isServer)
		{
			Player1.transform.GetComponent<OnlinePlayer>().InitPlayer();
		}
		if(Network.isClient)
		{
		
			Player2.transform.GetComponent<OnlinePlayer>().InitPlayer();
		}
	}
	[RPC]
		public void StartTournamentBattle(string id)
	{
		Debug.Log("BATTLE ID #" + id);
		BattleID = id;
	}
	[RPC]
	public void StartPlayer()
	{
		Debug.Log("Randomly Choose Player");
		if(Network.isServer)
		{

			// Random.Range with ints excludes the maximum, so the value is 0 to 99. Values 51 to
			// 99 (49 of 100) give player 1 the first turn, and 0 to 50 (51 of 100) give it to
			// player 2.
			int Randomnumber = Random.Range(0,100);
			if(Randomnumber>50)
			{
				GetComponent<NetworkView>().RPC("RPCSwitchPlayer",RPCMode.All,1);

			}else
			{
				GetComponent<NetworkView>().RPC("RPCSwitchPlayer",RPCMode.All,2);
			}
		}
	}
	/// <summary>
	/// Any transform other than Player1 counts as player 2. The server sends to Others and then
	/// calls directly, and the client sends to All, which includes the server. With two peers, each
	/// one switches exactly once. With no network, nothing happens.
	/// </summary>
	public void SwitchPlayer(Transform p)
	{
		if(p == Player1)
		{

			if(Network.isServer)
			{
				GetComponent<NetworkView>().RPC("RPCSwitchPlayer",RPCMode.Others,1);
				RPCSwitchPlayer(1);
			}
			else if(Network.isClient)
			{
				GetComponent<NetworkView>().RPC("RPCSwitchPlayer",RPCMode.All,1);
			}
		
		}else
		{

			if(Network.isServer)
			{
				
				GetComponent<NetworkView>().RPC("RPCSwitchPlayer",RPCMode.Others,2);
				RPCSwitchPlayer(2);
			}
			else if(Network.isClient)
			{
				GetComponent<NetworkView>().RPC("RPCSwitchPlayer",RPCMode.All,2);
			}
		
		}
	}
	/// <summary>
	/// Shows the turn banner with myName, or "Player N" when the name is empty, then activates one
	/// player and deactivates the other. The grid reset comes last because OnlineGrid reads the new
	/// Active flag to decide which peer sends the reset.
	/// </summary>
	[RPC]
	public void RPCSwitchPlayer(int p)
	{
		if(p == 1)
		{
			if(Player1.GetComponent<OnlinePlayer>().myName != string.Empty)
			{
				Debug.Log("Switching To: " + Player1.GetComponent<OnlinePlayer>().myName);
				TextObject.GetComponent<OnlineTextScript>().StartText(Player1.GetComponent<OnlinePlayer>().myName + " Start Your Turn",1);
			}else
			{
				Debug.Log("Switching To: Player 1");
				TextObject.GetComponent<OnlineTextScript>().StartText("Player 1 Start Your Turn",1);
			}
			Player1.GetComponent<OnlinePlayer>().Activate();
			Player2.GetComponent<OnlinePlayer>().Deactivate();
		}else
		{
			if(Player2.GetComponent<OnlinePlayer>().myName != string.Empty)
			{
				Debug.Log("Switching To: " + Player2.GetComponent<OnlinePlayer>().myName);
				TextObject.GetComponent<OnlineTextScript>().StartText(Player2.GetComponent<OnlinePlayer>().myName + " Start Your Turn",2);
			}else
			{
				Debug.Log("Switching To: Player 2");
				TextObject.GetComponent<OnlineTextScript>().StartText("Player 2 Start Your Turn",2);
			}
			Player2.GetComponent<OnlinePlayer>().Activate();
			Player1.GetComponent<OnlinePlayer>().Deactivate();
		}

		Grid.GetComponent<OnlineGrid>().resetGrid();

	}
	[RPC]
	public void PlaySound(int index)
	{
		SoundScript.Instance.Play(index); 
	}

	/// <summary>
	/// Routes like SwitchPlayer, but with no network it still runs RPCWinGame locally.
	/// </summary>
	public void WinGame(Transform p)
	{
		if(p == Player1)
		{

			if(Network.isServer)
			{
				GetComponent<NetworkView>().RPC("RPCWinGame",RPCMode.Others,1);
				RPCWinGame(1);
			}
			if(Network.isClient)
			{

				GetComponent<NetworkView>().RPC("RPCWinGame",RPCMode.All,1);
			
			}
			if(!Network.isClient && !Network.isServer)
			{
				RPCWinGame(1);
			}

		}else
		{
			
			if(Network.isServer)
			{
				
				GetComponent<NetworkView>().RPC("RPCWinGame",RPCMode.Others,2);
				RPCWinGame(2);
			}
			if(Network.isClient)
			{
				GetComponent<NetworkView>().RPC("RPCWinGame",RPCMode.All,2);
			}
			if(!Network.isClient && !Network.isServer)
			{
				RPCWinGame(2);
			}

		}
	}

	/// <summary>
	/// Both players are deactivated before the winner is shown. The result goes to the tournament
	/// service only when TournamentMode is set and this peer holds a battle id. Setting EndGame
	/// makes ThrowGame and the disconnect handlers do nothing afterwards.
	/// </summary>
	[RPC]
	public void RPCWinGame(int p)
	{
		Player1.GetComponent<OnlinePlayer>().Deactivate();
		Player2.GetComponent<OnlinePlayer>().Deactivate();
		if(p == 1)
		{
			Debug.Log("Winner : Player 1");

			if(TournamentMode && BattleID != string.Empty)
			{
				Debug.Log("http://tournament.example/game/webservice.php?cmd=EndBattle&winner=" + Player1.transform.GetComponent<OnlinePlayer>().TournamentID + "&id=" + BattleID);
				EndBattle = new WWW("http://tournament.example/game/webservice.php?cmd=EndBattle&winner=" + Player1.transform.GetComponent<OnlinePlayer>().TournamentID + "&id=" + BattleID);
			}

			if(Player1.GetComponent<OnlinePlayer>().myName != string.Empty)
			{
				TextObject.GetComponent<OnlineTextScript>().StartText("The Winner Is " + Player1.GetComponent<OnlinePlayer>().myName,1);
			}else
			{
				TextObject.GetComponent<OnlineTextScript>().StartText("The Winner Is Player 1",1);
			}
		}else
		{
			Debug.Log("Winner : Player 2");
			if(TournamentMode && BattleID != string.Empty)
			{
				Debug.Log("http://tournament.example/game/webservice.php?cmd=EndBattle&winner=" + Player2.transform.GetComponent<OnlinePlayer>().TournamentID + "&id=" + BattleID);
			EndBattle = new WWW("http://tournament.example/game/webservice.php?cmd=EndBattle&winner=" + Player2.transform.GetComponent<OnlinePlayer>().TournamentID + "&id=" + BattleID);
			}

			if(Player2.GetComponent<OnlinePlayer>().myName != string.Empty)
			{
				TextObject.GetComponent<OnlineTextScript>().StartText("The Winner Is " + Player2.GetComponent<OnlinePlayer>().myName,2);
			}else
			{
				TextObject.GetComponent<OnlineTextScript>().StartText("The Winner Is Player 2",2);
			}

		}

		CurrentGamePhase = GamePhases.EndGame;

	}

	/// <summary>
	/// Makes the local peer's own player forfeit. It is ignored once the game has ended.
	/// </summary>
	public void ThrowGame()
	{
		if(CurrentGamePhase != GamePhases.EndGame)
		{

			if(Network.isServer)
			{
				Player1.GetComponent<OnlinePlayer>().ThrowGame();
			}
			else
			{

				if(Network.isClient)
				{
					Player2.GetComponent<OnlinePlayer>().ThrowGame();
				}
			}
		}
	}

	/// <summary>
	/// On the server, a client leaving mid-game makes Player2 forfeit.
	/// </summary>
	void OnPlayerDisconnected(NetworkPlayer p)
	{

		if(CurrentGamePhase != GamePhases.EndGame)
		{

			if(Network.isServer)
			{
				Player2.GetComponent<OnlinePlayer>().ThrowGame();
			}
		}
		
	}
	/// <summary>
	/// On the client, losing the server mid-game makes Player1 forfeit.
	/// </summary>
	void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		if(CurrentGamePhase != GamePhases.EndGame)
		{

			Player1.GetComponent<OnlinePlayer>().ThrowGame();
		}
		
	}
	/// <summary>
	/// Any transform other than Player1 gets Player1 as its enemy.
	/// </summary>
	public Transform GetEnemy(Transform p)
	{
		Transform enemy;
		if(p == Player1)
		{
			enemy = Player2;
		}else
		{
			enemy = Player1;
		}
		return enemy;
	}
	/// <summary>
	/// Returns Player2 whenever Player1 is inactive, including when neither player is active.
	/// </summary>
	public Transform GetPlayer()
	{
		Transform myPlayer;
		if(Player1.GetComponent<OnlinePlayer>().Active)
		{
			myPlayer = Player1;
		}else
		{
			myPlayer = Player2;
		}
		return myPlayer;
	}
	public void DeactivateOrccupiedTiles()
	{
		//Deactivates Tiles that have pieces on them
		foreach(Transform P in Player1.GetComponent<OnlinePlayer>().Pieces)
		{
			// myPosition is truncated to int to index VisualGride, so each piece must sit inside
			// the 10x7 grid.
			Grid.GetComponent<OnlineGrid>().VisualGride[(int)P.GetComponent<OnlineGamePiece>().myPosition.x,(int)P.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = false;
		}
		foreach(Transform P in Player2.GetComponent<OnlinePlayer>().Pieces)
		{
			Grid.GetComponent<OnlineGrid>().VisualGride[(int)P.GetComponent<OnlineGamePiece>().myPosition.x,(int)P.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = false;
		}
	}
}
