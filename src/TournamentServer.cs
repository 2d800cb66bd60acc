/*
 * Hosts a tournament match for one opponent through Unity's legacy Network and MasterServer APIs.
 * Start points both at fixed master-server and NAT-facilitator endpoints. While the NAT test
 * result is unknown, Update copies it from the sibling Client object's TournamentClient. Once it
 * is known, IsReadyToBeServer maps it to a NAT label, and CreateQuickServer starts the server and
 * registers it under that label. Network callbacks update the ConnectingScreen status text, and a
 * disconnecting player closes the server. Most entry points do nothing while the component is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TournamentServer : MonoBehaviour {
	/// <summary>
	/// Set when IsReadyToBeServer is called before the NAT result is known, so that Update retries
	/// the call once NatStatus has been filled in.
	/// </summary>
	public bool readyToBeServer = false;
	public bool leaving = false;
	
	
	  public ConnectionTesterStatus NatStatus = ConnectionTesterStatus.Undetermined;
  
	 /// <summary>
	 /// Holds the NAT label passed to CreateQuickServer, which also appears in the "Game Created"
	 /// status text.
	 /// </summary>
	 public string myNat = "unassigned";
  
  
	// Use this for initialization
	void Start () {
		MasterServer.ipAddress = "203.0.113.10";
		MasterServer.port = 4040;
		Network.natFacilitatorIP = "203.0.113.10";
		Network.natFacilitatorPort = 4050;
	}
	
	// Update is called once per frame
	void Update () {
	if(enabled)
	{
		if(NatStatus == ConnectionTesterStatus.Undetermined)
		{
			// The Client sibling runs the connection test, and its result is polled every frame
			// until it leaves Undetermined.
			NatStatus = transform.parent.FindChild("Client").GetComponent<TournamentClient>().NatStatus;
		}else if (readyToBeServer == true)
		{
			// Cleared before the call because IsReadyToBeServer sets it again if the status is
			// still Undetermined.
			readyToBeServer = false;
			IsReadyToBeServer();
		}
	   }
	}
	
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
	
	public void CreateQuickServer(string nat)
	{
		if(enabled)
		{
			myNat = nat;
			Debug.Log("CREATEQUICKSERVER -"+myNat);
		Network.incomingPassword = "TOURNAMENT_PASSWORD_PLACEHOLDER";
		// NAT punchthrough is used only when the machine lacks a public address.
		bool useNat = !Network.HavePublicAddress();
		if(Network.peerType == NetworkPeerType.Disconnected)
		{
			Debug.Log("Server Connect");
			Network.InitializeSecurity();
			// Allows a single incoming connection, on port 15790.
			Network.InitializeServer(1, 15790, useNat);
			
		}else
		{
			// An existing connection is dropped first, because a server can only be initialized
			// from the disconnected state.
			Debug.Log("Server Disconnect -> Connect");
			Network.Disconnect();
			Network.InitializeSecurity();
			Network.InitializeServer(1, 15790, useNat);
			
		}
		
		// The label is passed as the host's comment field, so clients listing hosts can see the
		// host's NAT class.
		MasterServer.RegisterHost("TheDragonCodeTournament", "Tournament Game", nat);
		}
	}
	
	public void IsReadyToBeServer()
	{
		if(this.enabled)
		{
			if(NatStatus == ConnectionTesterStatus.Undetermined)
			{
				readyToBeServer = true;
			}else
			{
				string test;
							// The label is "1" for the public, full-cone, address-restricted and
							// private-IP cases, "2" for port-restricted NAT and "3" for symmetric
							// NAT. A blocked port or an unstarted public server gets a message on
							// the connecting screen instead, and Error does nothing.
							switch (NatStatus) {
							case ConnectionTesterStatus.Error:
								break;
							case ConnectionTesterStatus.Undetermined:
									test = "Undetermined NAT capabilities";
									Debug.Log(test);
									break;
								case ConnectionTesterStatus.PrivateIPNoNATPunchthrough:
									test = "Private IP No NAT Punchthrough.";
									Debug.Log(test);
								CreateQuickServer("1");
								break;
							case ConnectionTesterStatus.PrivateIPHasNATPunchThrough:
									test = "Private IP Has NAT PunchThrough.";
									Debug.Log(test);
								CreateQuickServer("1");
									break;
								case ConnectionTesterStatus.PublicIPIsConnectable:
								CreateQuickServer("1");
								break;
								case ConnectionTesterStatus.PublicIPPortBlocked:
									test = "Public IP Port Blocked";
									Debug.Log(test);
									GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "You Do Not Have The Capabilities To Create A Game: "+test;
									break;
								case ConnectionTesterStatus.PublicIPNoServerStarted:
									test = "PUBLIC IP NO SERVER STARTED - Public IP address but server not initialized, it must be started to check server accessibility. Restart connection test when ready.";
									Debug.Log(test);
									GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "You Do Not Have The Capabilities To Create A Game: "+test;
									break;
								case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
									test = "PORT RESTRICTED NAT - Limited NAT punchthrough capabilities.";
									Debug.Log(test);
								CreateQuickServer("2");
									break;
								case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
									test = "SYMMETRIC NAT- Limited NAT punchthrough capabilities.";
									Debug.Log(test);
								CreateQuickServer("3");
									break;
								case ConnectionTesterStatus.NATpunchthroughFullCone:
									test = "NAT punchthrough FullCone.";
									Debug.Log(test);
								CreateQuickServer("1");
									break;
								case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
									test = "NAT punchthrough Address Restricted Cone.";
									Debug.Log(test);
									CreateQuickServer("1");
									break;
								default:
								Debug.Log("Error"+transform.parent.FindChild("Client").GetComponent<TournamentClient>().NatStatus.ToString());
								break;
							}
				
				
			}
		}
	}
	
  void OnServerInitialized()
  {
	  if(enabled)
	  {
	  Debug.Log("Server Initialized");
	  GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Created [" + myNat + "].. Waiting For Player";
	  }
  }
  
  void OnPlayerConnected(NetworkPlayer p)
	{
		if(enabled)
		{
			Debug.Log("Client Has Connected: " + p.ToString());
			GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Match Made - Press Ready";
		}
	}
	  
	void OnPlayerDisconnected(NetworkPlayer p)
	{
		if(enabled)
		{
			Debug.Log("Client Has Disconnected: " + p.ToString());
			GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Player Has Disconnected";
			// The departed player's buffered RPCs and network-instantiated objects are removed
			// before the server closes.
			Network.RemoveRPCs(p);
		Network.DestroyPlayerObjects(p);
		
		// With only one slot, losing the opponent ends the match, so the server shuts down and
		// leaves the master-server list.
		CloseServer();
		}
	}
	
	public void CloseServer()
	{
		if((enabled))
		{
			// Marks the shutdown; OnEnable and OnDisable reset this flag.
			leaving = true;
	  Debug.Log("Server Disconnected");
	  Network.Disconnect();
	  MasterServer.UnregisterHost();
		}
	}
}
