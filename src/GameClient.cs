/*
 * Finds or creates a quick two-player match through Unity's legacy networking and master server.
 * QuickClientJoin resets the counters and starts RefreshHostList, which waits for the NAT test
 * that Update polls, then requests the host list several times. It keeps hosts with a free slot
 * whose NAT marker this client can reach. Once refreshing ends, Update joins the first listed host
 * that has one player, or it asks the sibling Server object to host. Failed connections retry the
 * remembered host or reload the scene, and progress is written to the RandomFacts text of the
 * connecting screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GameClient : MonoBehaviour
{
    /// <summary>
    /// Find a match
    /// </summary>
    /// 
    #region GameSetter
    private const string QGameType = "TheDragonCodeQuickGame";

    /// <summary>
    /// QGameType is requested while QuickHost is set and GameType otherwise; QPass is the password
    /// sent by each join this class makes.
    /// </summary>
    private const string GameType = "TheDragonCodeGame";
    private const string QPass = "QUICK_GAME_PASSWORD";
    #endregion
    /// <summary>
    /// OnMasterServerEvent sets this on HostListReceived, and RefreshHostList polls it once per
    /// frame.
    /// </summary>
    bool HostList = false;
    /// <summary>
    /// Marks a pending quick match decision. Update clears it after acting once, so one
    /// QuickClientJoin leads to one join or host attempt.
    /// </summary>
    bool QuickHost = false;
    /// <summary>
    /// Counts the remaining list requests. The coroutine loops while this is at least 1, so a value
    /// of 3 gives three requests.
    /// </summary>
    int refreshingTrys = 0;
    /// <summary>
    /// Counts plain connection failures against myHD; OnFailedToConnect stops retrying once this
    /// reaches 3.
    /// </summary>
    int failedConnectionCount = 0;
    /// <summary>
    /// True from QuickClientJoin until this peer joins a game or starts hosting.
    /// OnDisconnectedFromServer reports a disconnect only while it is true.
    /// </summary>
    public bool inqeue = true;
    public bool leaving = false;
    /// <summary>
    /// Holds the host Update last chose to join, kept so that a failed connection can be retried.
    /// </summary>
    HostData myHD;

    List<HostData> hostData = new List<HostData>();
    /// <summary>
    /// Starts true so that Update makes no join or host decision before the first refresh has
    /// finished.
    /// </summary>
    bool refreshing = true;
    /// <summary>
    /// Hosts in this list are filtered out of every refresh.
    /// </summary>
    List<HostData> Blocked = new List<HostData>(); 
    /// <summary>
    /// Stays Undetermined until Update's polling of Network.TestConnectionNAT returns a result;
    /// RefreshHostList waits on it.
    /// </summary>
    public ConnectionTesterStatus NatStatus = ConnectionTesterStatus.Undetermined;
    
	#region StartUpdate/StartupFunctions
	void Awake()
    {
        // Drops any host list kept from an earlier request, so a later PollHostList returns only
        // hosts from this session's requests.
        MasterServer.ClearHostList();
    }

    void Start() // Use Awake or Start to register MasterServerIP
    {
		//Register MasterServerIP
        MasterServer.ipAddress = "203.0.113.10";
        MasterServer.port = 4040;

        //Register Nat Properties
        Network.natFacilitatorIP = "203.0.113.10";
        // The master server and the NAT facilitator are reached on the same host at separate
        // ports.
        Network.natFacilitatorPort = 4050;
    }

    void Update() {
        if (this.enabled == true)
        {
            #region Start Conenction Tester
            // TestConnectionNAT reports Undetermined while its test runs, so it is called again
            // every frame until a concrete status is stored.
            if (NatStatus == ConnectionTesterStatus.Undetermined)
            {
                NatStatus = Network.TestConnectionNAT();
            }

            // This runs once per quick join: only after the refresh coroutine has finished, the
            // NAT status is known and QuickHost is still set.
            if (refreshing == false && QuickHost == true && NatStatus != ConnectionTesterStatus.Undetermined)
            {
                // hostData is null after LeaveServer and empty when no host passed the filters;
                // either way this peer hosts its own game.
                if ((hostData == null || (hostData.Count == 0)))
                {
                    Debug.Log("Start Server");
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Test Server Capabilities";
                    inqeue = false;
                    transform.parent.FindChild("Server").GetComponent<GameServer>().IsReadyToBeServer();
                }
                else
                {
                    #region Test Conection Type
                    bool fittingGameFound = true;
                    int Intcount = 0;

                    // Scans for the first host with exactly one player. Example: player counts 0,
                    // 1, 0 stop the scan at index 1 and join that host; counts 0, 0 run Intcount
                    // up to 2.
                    while (fittingGameFound)
                    {
                        if (Intcount >= hostData.Count)
                            fittingGameFound = false;
                        else
                        {
                            Debug.Log(hostData[Intcount].connectedPlayers);

                            if (hostData[Intcount].connectedPlayers == 1)
                            {
                                Debug.Log("Conncet To hostData[" + Intcount + "]");
                                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Conncet To Game " + Intcount;
                                JoinServer(hostData[Intcount], QPass);
                                myHD = hostData[Intcount];
                                fittingGameFound = false;
                            }
                            else
                            {
                                Intcount++;
                            }
                        }
                    }

                    // Intcount reaches Count only when no host with one player was found, as in
                    // the 0, 0 example, so this peer hosts instead.
                    if (Intcount >= hostData.Count)
                    {
                        Debug.Log("All games filled -> Start Server");
                        GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "All Games Filled -> Starting Own Game";
                        inqeue = false;
                        transform.parent.FindChild("Server").GetComponent<GameServer>().IsReadyToBeServer();
                    }
                    else
                    {
                        Debug.Log("Server Found");
                        GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Found";

                    }
                    #endregion
                }
                // Cleared whether this peer joined or hosted, so later frames skip the block until
                // QuickClientJoin sets QuickHost again.
                QuickHost = false;
            }
            #endregion
        }
    }
	#endregion
	
	void OnDisable()
	{ //because of the double joining we have to override leaving
		leaving = false;
    }

    void OnEnable()
    {
		leaving = false;
    }

    #region ClientLogic
	
	public IEnumerator RefreshHostList()
    {
        if (this.enabled == true)
        {
            while (NatStatus == ConnectionTesterStatus.Undetermined)
            {
                yield return new WaitForEndOfFrame(); 
            }

            // QuickClientJoin sets refreshingTrys to 3, so this loop makes three requests about
            // three seconds apart, and each one replaces hostData.
            while (refreshingTrys >= 1 || (hostData != null && hostData.Count < 0))
            {
                refreshing = true; 
                Debug.Log("Start Refreshing...");
                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Refreshing Game List...";
                // Each pass waits for the answer to its own request.
                HostList = false;
                // The list type follows QuickHost, so a quick search sees only hosts registered
                // under the quick match type.
                if (QuickHost)
                {
                    MasterServer.RequestHostList(QGameType);
                }
                else
                {
                    MasterServer.RequestHostList(GameType);
                }

                while (!HostList)
                {
                    yield return new WaitForEndOfFrame();
                }

                // A new list on each pass means hostData holds only the latest answer, and a host
                // seen earlier but missing now is dropped.
                hostData = new List<HostData>();
                foreach (HostData hd in MasterServer.PollHostList())
                {
                    // Full games with two players, and blocked hosts, are skipped before the NAT
                    // check.
                    if (hd.connectedPlayers < 2 && !Blocked.Contains(hd))
                    {
                        #region connectionCount


                        // The host's comment holds a marker compared against this client's NAT
                        // type: symmetric NAT accepts only "1", port-restricted accepts "1" or
                        // "2", and any other status accepts every host.
                        if (NatStatus == ConnectionTesterStatus.LimitedNATPunchthroughSymmetric)
                        {
                            if (hd.comment == "1")
                            {
                                Debug.Log(hd.comment + " VS " + NatStatus.ToString());
                                hostData.Add(hd);
                            }
                        }
                        else if (NatStatus == ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted)
                        {
                            if (hd.comment == "1" || hd.comment == "2")
                            {
                                Debug.Log(hd.comment + " VS " + NatStatus.ToString());
                                hostData.Add(hd);
                            }
                        }
                        else
                        {
                            Debug.Log(hd.comment + " VS " + NatStatus.ToString());
                            hostData.Add(hd);
                        }
                        #endregion
                    }
                }

                if (hostData == null || hostData.Count <= 0)
                {
                    Debug.Log("No active servers have been found.");
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "No Active Game Has Been Found.";
                }
                else
                {
                    Debug.Log(hostData.Count + " have been found.");
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = hostData.Count + " Other Games Has Been found.";
                }

                // The status text is written before the decrement, so three tries show 3, 2 and 1
                // checks to go.
                yield return new WaitForSeconds(3f);
                Debug.Log(refreshingTrys + " Trys to go - ");
                if (!Network.isClient)
                {
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Checking For Games:" + refreshingTrys + " Checks to go - ";
                }
                refreshingTrys--;
            }
            // Clearing refreshing lets Update take its join-or-host step on a later frame.
            refreshing = false;
        }
    }

    void OnMasterServerEvent(MasterServerEvent msEvent)
    {
        if (this.enabled == true)
        {
            Debug.Log("MasterServerReached: " + msEvent);
            #region MasterServerErrorCase
            // HostListReceived is the only case that changes state. The registration failures only
            // rewrite the status text, and a successful registration leaves it unchanged.
            switch (msEvent)
            {
                case MasterServerEvent.HostListReceived:
                    // This releases the wait loop in RefreshHostList.
                    HostList = true;
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Server Reached: Game List Recived";
                    break;

                case MasterServerEvent.RegistrationFailedGameName:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Name Error: Please Restart The Game, If this error occurs repeatedly contact Support";
                    break;

                case MasterServerEvent.RegistrationFailedGameType:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Type Error: Please Restart The Game, If this error occurs repeatedly contact Support";
                    break;

                case MasterServerEvent.RegistrationFailedNoServer:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Registration Error: Please Restart The Game, If this error occurs repeatedly contact Support";
                    break;

                case MasterServerEvent.RegistrationSucceeded:
                    break;

                default:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Server Reached: " + msEvent;
                    break;
            }
            #endregion
        }
    }

    void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        if (this.enabled == true)
        {
            Debug.Log("Could not connect to master server: " + info);
            GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Our Online Game Service Is Currently Down Please Try Again Later";
        }
    }

    public void QuickClientJoin()
    {
        if (this.enabled == true)
        {
            // Resets the search state so that a repeated call starts a fresh refresh of three
            // tries.
            inqeue = true;
            refreshingTrys = 3;
            failedConnectionCount = 0;
            QuickHost = true;
            StartCoroutine("RefreshHostList");
        }
    }

    public void LeaveServer() //leaveServer
    {
        if (this.enabled == true)
        {
            // Marks a deliberate leave; OnEnable and OnDisable reset the flag.
            leaving = true;
            // Buffered RPCs in group 1 are removed before the connection is dropped.
            Network.RemoveRPCsInGroup(1);
            Network.Disconnect();
            // hostData is set to null here. The Update check and RefreshHostList allow for null.
            hostData = null;
        }
    }

    void JoinServer(HostData hd)
    {
        if (this.enabled == true)
        {
            if (hd.useNat)
            {
                Network.Connect(hd.guid, QPass);
            }
            else
            {
                Network.Connect(hd, QPass);
            }
        }
    }

    void OnFailedToConnect(NetworkConnectionError error)
    {
        if (this.enabled == true)
        {
            Debug.Log("OnFailedToConnect");
            // A NAT punchthrough failure skips the retry path and reloads the scene at once.
            if (error == NetworkConnectionError.NATPunchthroughFailed)
            {
                Debug.Log("Nat Failed");
                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Nat Failed Trying to Initialize Connection: ";
                Application.LoadLevel(Application.loadedLevel);
            }
            else if (error == NetworkConnectionError.ConnectionFailed && failedConnectionCount < 3)
            {
                Debug.Log("Connection Failed");
                // A plain connection failure retries the remembered host with the quick match
                // password, three times at most.
                failedConnectionCount++;
                // Example: failures one, two and three each call JoinServer again; the fourth
                // finds failedConnectionCount at 3 and drops to the reload branch.
                JoinServer(myHD, QPass);
            }
            else
            {
                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "You Could Not Connect To Found Game: " + error;
                // Any other error, or a host that kept failing, reloads the scene, which starts the
                // search again.
                Application.LoadLevel(Application.loadedLevel);
            }
        }
    }

    void JoinServer(HostData hd, string pass)
    {
        if (this.enabled == true)
        {
            Debug.Log("Joining Server With " + hd.connectedPlayers + " Players Connected");
            GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Joining Game With " + hd.connectedPlayers + " Players Connected";
            // Any existing connection is dropped before connecting. NAT hosts are reached by GUID
            // through the facilitator, and other hosts by the address held in HostData.
            if (Network.peerType == NetworkPeerType.Disconnected)
            {
                if (hd.useNat)
                {
                    Network.Connect(hd.guid, pass);
                }
                else
                {
                    Network.Connect(hd, pass);
                }
            }
            else
            {
                Network.Disconnect();
                if (hd.useNat)
                {
                    Network.Connect(hd.guid, pass);
                }
                else
                {
                    Network.Connect(hd, pass);
                }
            }
        }
    }

    void OnConnectedToServer()
    {
        if (this.enabled == true)
        {
            // Joining ends the queue state, so later disconnects are no longer reported as a
            // player leaving.
            inqeue = false;
            Debug.Log("Server Joined");
            GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Game Joined";
        }
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        Debug.Log("Disconnected from server: " + info);
        // Only a normal Disconnected result while still queued, with the connecting screen
        // present, shows the message; any other disconnect is only logged.
        if (this.enabled == true && inqeue == true && info.ToString() == "Disconnected" && GameObject.Find("ConnectingScreen") != null)
        {
            GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<Text>().text = "Player Has Disconnected";
        }
    }
    #endregion
}
