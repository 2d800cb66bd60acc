using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TournamentClient : MonoBehaviour {
    private const string QGameType = "TheDragonCodeTournament";
    private const string GameType = "TheDragonCodeTournamentGame";
    private const string QPass = "TOURNAMENT_PASSWORD_PLACEHOLDER";

    private bool HostList;
    private bool QuickHost;
    private int refreshingTrys;

    List<HostData> hostData = new List<HostData>();
    List<HostData> Blocked = new List<HostData>();
    HostData myHD;

    public bool inqeue = true;
    private bool refreshing = true;
    public bool leaving;
    public ConnectionTesterStatus NatStatus = ConnectionTesterStatus.Undetermined;

    void Awake()
    {
        MasterServer.ClearHostList();
    }

     void Start ()
    {
        // Use your own Server (IP and Port)
#if !UNITY_WEBPLAYER
        MasterServer.ipAddress = "203.0.113.10";
        MasterServer.port = 4040;
#endif
        Network.natFacilitatorIP = "203.0.113.10";
        Network.natFacilitatorPort = 4050;
    }

    void Update()
    {
        if(enabled)
        {
            if(NatStatus == ConnectionTesterStatus.Undetermined)
            {
                NatStatus = Network.TestConnectionNAT();
            }

            if (!refreshing && QuickHost && NatStatus != ConnectionTesterStatus.Undetermined)
            {
                if (hostData == null || hostData.Count == 0)
                {
                    Debug.Log("Start Server");
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Test Server Capabilities";
                    inqeue = false;

                    transform.parent.FindChild("Server").GetComponent<TournamentServer>().IsReadyToBeServer();
                   
                } else
                {
                    bool check = true;
                    int i = 0;

                    while (check)
                    {
                        if (i >= hostData.Count)
                        {
                            check = false;
                        }
                        else
                        {
                            Debug.Log(hostData[i].connectedPlayers);
                            if (hostData[i].connectedPlayers == 1)
                            {
                                Debug.Log("Conncet To hostData[" + i + "]");
                                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text ="Conncet To Game " + i;
                                JoinServer(hostData[i],QPass);
                                myHD = hostData[i];
                                check = false;
                            }
                            else
                            {
                                i++;

                            }
                        }
                    }

                    if (i >= hostData.Count)
                    {
                        Debug.Log("All games filled -> Start Server");
                        GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "All Games Filled -> Starting Own Game";
                        inqeue = false;
                        transform.parent.FindChild("Server").GetComponent<TournamentServer>().IsReadyToBeServer();
                    }
                    else
                    {
                        Debug.Log("Server Found");
                        GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Found";

                    }

                }

                QuickHost = false;
            }
        }
    }
    void OnDisable()
    {
        leaving = false;
    }
    void OnEnable()
    {
        leaving = false;
    }
    public IEnumerator RefreshHostList()
    {
        if(enabled)
        {
            while (NatStatus == ConnectionTesterStatus.Undetermined)
            {
                yield return new WaitForEndOfFrame();
            }

            while (refreshingTrys >= 1 || (hostData != null && hostData.Count < 0))
            {
                refreshing = true;
                Debug.Log("Start Refreshing...");
                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Refreshing Game List...";
                HostList = false;
                if (QuickHost)
                    MasterServer.RequestHostList(QGameType);
                else
                    MasterServer.RequestHostList(GameType);
                while (!HostList)
                {
                    yield return new WaitForEndOfFrame();
                }
                hostData = new List<HostData>();
                foreach (HostData hd in MasterServer.PollHostList())
                {
                    if (hd.connectedPlayers < 2 && !Blocked.Contains(hd))
                    {
                        switch (NatStatus)
                        {
                            case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
                                if (hd.comment == "1")
                                {
                                    Debug.Log(hd.comment + " VS " + NatStatus);
                                    hostData.Add(hd);
                                }
                                break;
                            case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
                                if (hd.comment == "1" || hd.comment == "2")
                                {
                                    Debug.Log(hd.comment + " VS " + NatStatus);
                                    hostData.Add(hd);
                                }
                                break;
                            default:
                                Debug.Log(hd.comment + " VS " + NatStatus);
                                hostData.Add(hd);
                                break;

                        }
                    }
                }
                if (hostData != null && hostData.Count > 0)
                {
                    Debug.Log(hostData.Count + " have been found.");
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = hostData.Count + " Other Games Has Been found.";
                }
                else
                {
                    Debug.Log("No active servers have been found.");
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "No Active Game Has Been Found.";
                }
                yield return new WaitForSeconds(3.0f);
                Debug.Log(refreshingTrys + " Trys to go - ");

                if (!Network.isClient)
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Checking For Games:"+refreshingTrys + " Checks to go - ";

                refreshingTrys--;
            }
            refreshing = false;
        }   
    }

    void OnMasterServerEvent(MasterServerEvent msEvent)
    {
        if(enabled)
        {
            Debug.Log("MasterServerReached: " + msEvent);
            switch (msEvent)
            {
                case MasterServerEvent.HostListReceived:
                    HostList = true;
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Server Reached: Game List Recived";
                    break;
                case MasterServerEvent.RegistrationFailedGameName:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Name Error: Please Restart The Game, If this error occurs repeatedly contact Support";
                    break;
                case MasterServerEvent.RegistrationFailedGameType:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Type Error: Please Restart The Game, If this error occurs repeatedly contact Support";
                    break;
                case MasterServerEvent.RegistrationFailedNoServer:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Registration Error: Please Restart The Game, If this error occurs repeatedly contact Support";
                    break;
                case MasterServerEvent.RegistrationSucceeded:
                    break;
                default:
                    GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Server Reached: " + msEvent;
                    break;
            }
        }
    }

    void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        if(enabled)
        {
            Debug.Log("Could not connect to master server: " + info);
            GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Our Online Game Service Is Currently Down Please Try Again Later";
        }
    }

    public void QuickClientJoin()
    {
        if (enabled)
        {
            inqeue = true;
            refreshingTrys = 3;
            QuickHost = true;
            StartCoroutine("RefreshHostList");
        }
    }

    public void LeaveServer()
    {
        if(enabled)
        {
            leaving = true;
            Network.RemoveRPCsInGroup(1);
            Network.Disconnect();
            hostData = null;
        }
    }
    void JoinServer(HostData hd)
    {
        if(enabled)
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

    private void OnFailedToConnect(NetworkConnectionError error)
    {
        if(enabled)
        {
            Debug.Log("OnFailedToConnect");
            if (error == NetworkConnectionError.NATPunchthroughFailed)
            {
                Debug.Log("Nat Failed");
                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Nat Failed Trying to Initialize Connection: ";
                Application.LoadLevel(Application.loadedLevel);
            }
            else if (error == NetworkConnectionError.ConnectionFailed)
            {
                Debug.Log("Connection Failed");
                Application.LoadLevel(Application.loadedLevel);
            }
            else
            {
                GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "You Could Not Connect To Found Game: " + error;
                Application.LoadLevel(Application.loadedLevel);
            }
        }
    }
    void JoinServer(HostData hd,string pass)
    {
        if(enabled)
        {
            Debug.Log("Joining Server With " + hd.connectedPlayers + " Players Connected");
            GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Joining Game With " + hd.connectedPlayers + " Players Connected";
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
        if(enabled)
        {
            inqeue = false;
            Debug.Log("Server Joined");
            GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Game Joined";
        }
    }

    private void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        Debug.Log("Disconnected from server: " + info);

        if(enabled && inqeue)
        { 
            if (info.ToString()== "Disconnected" && GameObject.Find("ConnectingScreen") != null)
            {
                   GameObject.Find("ConnectingScreen").transform.FindChild("Canvas").FindChild("BackgroundImage").FindChild("RandomFacts").GetComponent<UnityEngine.UI.Text>().text = "Player Has Disconnected";
            }
        }
    }
}
