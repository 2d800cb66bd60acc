/*
 * Hosts a quick online game for one opponent through Unity's legacy networking and master server.
 * Update copies the NAT test result from the GameClient on the sibling "Client" object.
 * IsReadyToBeServer either waits for that result or picks a tag from it and calls
 * CreateQuickServer, which starts the server and lists it. Network callbacks then write progress
 * into the connecting screen's text, and a departing player shuts the server down through
 * CloseServer.
 */
using UnityEngine;

public class GameServer : MonoBehaviour
{
	public ConnectionTesterStatus NatStatus = ConnectionTesterStatus.Undetermined;
	/// <summary>
	/// Set when a server is requested while the NAT result is still Undetermined; Update clears it
	/// and retries once the result arrives.
	/// </summary>
	public bool readyToBeServer = false;
	public bool leaving = false;
	public string myNat = "unassigned";
	void Start()
	{
		// Master server and NAT facilitator used to register, search and play online
		MasterServer.ipAddress = "203.0.113.10";
		MasterServer.port = 4040;
		Network.natFacilitatorIP = "203.0.113.10";
		Network.natFacilitatorPort = 4050;
	}

	void Update()
	{
		if (this.enabled)
		{
			if (NatStatus == ConnectionTesterStatus.Undetermined)
			{
				// Polled each frame until the client's connection test yields something other than
				// Undetermined; only then can the deferred request below run.
				NatStatus = transform.parent.FindChild("Client").GetComponent<GameClient>().NatStatus;
			}
			else if (readyToBeServer == true)
			{
				// A request made before the NAT result was known runs once the result is in.
				readyToBeServer = false;
				// With a known status this call starts a server or shows a message, so it never
				// sets the flag again.
				IsReadyToBeServer();
			}
		}
	}

	/// <summary>
	/// Clearing both flags on disable and enable stops a stale deferred request from starting a
	/// server when the component comes back.
	/// </summary>
	void OnDisable()
	{
		readyToBeServer = false;
		leaving = false;
	}

	void OnEnable()
	{
		readyToBeServer = false;
		leaving = false;
	}

	/// <summary>
	/// Allows one incoming connection on port 15790. The nat tag is kept in myNat and sent as the
	/// master server comment; IsReadyToBeServer supplies 1, 2 or 3.
	/// </summary>
	public void CreateQuickServer(string nat)
	{
		if (this.enabled)
		{
			//### Used the string password to register random game so only players that join that game can play
			myNat = nat;
			Debug.Log("CREATEQUICKSERVER -" + myNat);
			Network.incomingPassword = "QUICK_GAME_PASSWORD";
			//### Use NAT punchthrough when there is no public address.
			bool nat2 = !Network.HavePublicAddress();
			if (Network.peerType == NetworkPeerType.Disconnected)                       //not currently in a game.. Create a server
			{
				Debug.Log("Server Connect");
				Network.InitializeSecurity();
				Network.InitializeServer(1, 15790, nat2);
			}
			else                                                                        //crashed or testing, Create a new server
			{
				Debug.Log("Server Disconnect -> Connect");
				// Drops the existing session first so the new server starts from a disconnected
				// state.
				Network.Disconnect();
				Network.InitializeSecurity();
				Network.InitializeServer(1, 15790, nat2);
			}
			//Register this game as an open game, the password on connect
			//will allow players into the game
			MasterServer.RegisterHost("TheDragonCodeQuickGame", "Quick Game", nat);
		}
	}

	/// <summary>
	/// For example, LimitedNATPunchthroughSymmetric calls CreateQuickServer with 3, so the screen
	/// later reads Game Created [3]. The two public IP failure states start no server and show the
	/// reason on the connecting screen instead.
	/// </summary>
	public void IsReadyToBeServer()
	{
		if (this.enabled)
		{
			if (NatStatus == ConnectionTesterStatus.Undetermined)
			{
				readyToBeServer = true;
			}
			else
			{
				string natErrorMes;
				switch (NatStatus)
				{
					case ConnectionTesterStatus.Error:
						break;
					case ConnectionTesterStatus.Undetermined:
						natErrorMes = "Undetermined NAT capabilities";
						Debug.Log(natErrorMes);
						break;
					case ConnectionTesterStatus.PrivateIPNoNATPunchthrough:
						natErrorMes = "Private IP No NAT Punchthrough.";
						Debug.Log(natErrorMes);
						CreateQuickServer("1");
						break;
					case ConnectionTesterStatus.PrivateIPHasNATPunchThrough:
						natErrorMes = "Private IP Has NAT PunchThrough.";
						Debug.Log(natErrorMes);
						CreateQuickServer("1");
						break;
					case ConnectionTesterStatus.PublicIPIsConnectable:
						CreateQuickServer("1");
						break;
					case ConnectionTesterStatus.PublicIPPortBlocked:
						natErrorMes = "Public IP Port Blocked";
						Debug.Log(natErrorMes);
						GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "You Do Not Have The Capabilities To Create A Game: " + natErrorMes;
						break;
					case ConnectionTesterStatus.PublicIPNoServerStarted:
						natErrorMes = "PUBLIC IP NO SERVER STARTED - Public IP address but server not initialized, it must be started to check server accessibility. Restart connection test when ready.";
						Debug.Log(natErrorMes);
						GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "You Do Not Have The Capabilities To Create A Game: " + natErrorMes;
						break;
					case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
						natErrorMes = "PORT RESTRICTED NAT - Limited NAT punchthrough capabilities.";
						Debug.Log(natErrorMes);
						CreateQuickServer("2");
						break;
					case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
						natErrorMes = "SYMMETRIC NAT- Limited NAT punchthrough capabilities.";
						Debug.Log(natErrorMes);
						CreateQuickServer("3");
						break;
					case ConnectionTesterStatus.NATpunchthroughFullCone:
						natErrorMes = "NAT punchthrough FullCone.";
						Debug.Log(natErrorMes);
						CreateQuickServer("1");
						break;
					case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
						natErrorMes = "NAT punchthrough Address Restricted Cone.";
						Debug.Log(natErrorMes);
						CreateQuickServer("1");
						break;
					default:
						Debug.Log("Error" + transform.parent.FindChild("Client").GetComponent<GameClient>().NatStatus);
						break;
				}
			}
		}
	}

	void OnServerInitialized()
	{
		if (this.enabled)
		{
			Debug.Log("Server Initialized");
			GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Created [" + myNat + "].. Waiting For Player";
		}
	}

	void OnPlayerConnected(NetworkPlayer p)
	{
		if (this.enabled)
		{
			Debug.Log("Client Has Connected: " + p);
			GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Match Made - Press Ready";
		}
	}

	/// <summary>
	/// With one opponent slot, losing that player ends the match: its buffered RPCs and objects are
	/// removed, then the server closes and leaves the list.
	/// </summary>
	void OnPlayerDisconnected(NetworkPlayer p)
	{
		if (this.enabled)
		{
			Debug.Log("Client Has Disconnected: " + p);
			GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Player Has Disconnected";
			//cleanup so players dont hold on to numbers
			Network.RemoveRPCs(p);
			Network.DestroyPlayerObjects(p);
			CloseServer();
		}
	}

	public void CloseServer()
	{
		if (this.enabled)
		{
			leaving = true;
			Debug.Log("Server Disconnected");
			Network.Disconnect();
			MasterServer.UnregisterHost();
		}
	}

}
