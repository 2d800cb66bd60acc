/*
 * End-to-end tests of online play, run with the stub master and web servers up. Two-player matches
 * run each side as a separate Peer process and wait on its printed output. Single-side checks boot
 * an in-process Scene, or register fake hosts with the master stub over TCP. The Match, Ready,
 * Turn and Settled helpers chain the path from lobby to game: hosting, joining, readying, then
 * alternating moves until both boards agree. UNITY_NAT_STATUS is process-wide state, so any test
 * that sets it clears it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Joining the Servers collection means the shared fixture has started the stub servers and set
/// UNITY_HOSTS before any test here runs.
/// </summary>
[Collection("Servers")]
public class OnlineTests
{
    /// <summary>
    /// Scene path of the lobby text that reports the hosting and search status.
    /// </summary>
    const string Facts = "ConnectingScreen/Canvas/BackgroundImage/RandomFacts";

    /// <summary>Two peers in the lobby: the first hosts, the second finds and joins it.</summary>
    static (Peer host, Peer guest) Match(string scene, string hostName, string guestName)
    {
        // The guest starts only after the host shows its game as created, so the guest's search
        // can find it. Waits go up to 25 seconds because hosting goes through the master stub.
        var host = new Peer(scene, hostName);
        Assert.True(host.Shows(Facts, "shown \"Game Created [1].. Waiting For Player\"", 25));
        var guest = new Peer(scene, guestName);
        Assert.True(guest.WaitFor("Server Joined", 25));
        Assert.True(host.WaitFor("Client Has Connected"));
        return (host, guest);
    }

    static void Ready(Peer host, Peer guest)
    {
        // Both sides press start; only the guest's "Game Start" line is awaited.
        host.Send("press ConnectingScreen/StartBtn");
        guest.Send("press ConnectingScreen/StartBtn");
        Assert.True(guest.WaitFor("Game Start"));
    }

    /// <summary>The board once both peers show the same one (each side's RPCs reach the other a
    /// moment later).</summary>
    static string Settled(Peer host, Peer guest)
    {
        string board = host.Board(), other = guest.Board();
        // Each Board call asks both peers again, at most ten more times. Moves arrive by RPC, so
        // one side can briefly lag.
        for (int i = 0; i < 10 && board != other; i++)
        {
            board = host.Board();
            other = guest.Board();
        }
        Assert.Equal(board, other);
        return board;
    }

    /// <summary>The active peer chooses a piece and moves it; both boards then agree.</summary>
    static void Turn(Peer host, Peer guest)
    {
        string board = host.Board();
        // Whose turn it is comes from the host's printout, so the moving side is chosen without
        // asking the guest.
        bool hostTurn = board.Contains("turn Player1");
        var peer = hostTurn ? host : guest;
        peer.Send(hostTurn ? "click Board/Player1/Piece0" : "click Board/Player2/Piece0");
        // The move is sent only after the chosen piece has put that peer into the move phase.
        Assert.True(peer.WaitFor("Game Phase: Move"));
        peer.Send(hostTurn ? "click Board/Grid/4x4" : "click Board/Grid/5x3");
        // Both processes must log the turn switch before the boards are compared.
        Assert.True(host.WaitFor("Switching To"));
        Assert.True(guest.WaitFor("Switching To"));
        string after = Settled(host, guest);
        Assert.Contains(hostTurn ? "turn Player2" : "turn Player1", after);
        string row = after.Split('\n')[hostTurn ? 6 : 5];
        Assert.Equal(hostTurn ? 'a' : 'b', row[3 + 2 * (hostTurn ? 4 : 5)]);
    }

    [Fact]
    public void AQuickMatchIsFoundReadiedPlayedAndEnded()
    {
        var (host, guest) = Match("OnlineGame", "Alice", "Bob");
        using (host)
        using (guest)
        {
            // Each side shows the other player's slot in the lobby.
            Assert.True(guest.Shows("ConnectingScreen/Player1", "shown"));
            Assert.True(host.Shows("ConnectingScreen/Player2", "shown"));

            Ready(host, guest);
            Assert.True(host.Shows("OnlineInterface/Canvas/Player2/Text", "shown \"Bob\""));
            Assert.True(guest.Shows("OnlineInterface/Canvas/Player1/Text", "shown \"Alice\""));
            Assert.True(host.Shows("TextObject/Canvas/Text", "shown \"Let The Battle Begin\"", 3));
            Assert.True(guest.WaitFor("Switching To"));
            // The first Turn reads only the host's board, so both boards must agree before it
            // starts.
            Settled(host, guest);

            // Each Turn moves whichever side is active and asserts the turn passed, so two calls
            // cover a move by each player.
            Turn(host, guest);
            Turn(host, guest);

            // The guest forfeits, so the host (Alice) must be named winner on both sides.
            guest.Send("press Board/Forfeit");
            // The message waits behind the turn messages still queued.
            Assert.True(host.Shows("TextObject/Canvas/Text", "shown \"The Winner Is Alice\"", 20));
            Assert.True(guest.Shows("TextObject/Canvas/Text", "shown \"The Winner Is Alice\"", 5));
            // The game ends on the guest's own board too: a second forfeit there changes nothing.
            string ended = Settled(host, guest);
            Assert.Contains("phase EndGame", ended);
            Assert.True(host.WaitFor("Winner : Player 1"));
            guest.Send("press Board/Forfeit");
            // WaitFor searches from just past the winner line found above, so any second winner
            // line within a second would be caught.
            Assert.False(host.WaitFor("Winner : Player", 1));
            Assert.Equal(ended, Settled(host, guest));

            // Once the guest quits, the host gets the leave dialog; NewGame reloads the scene and
            // starts a new host search.
            guest.Send("quit");
            Assert.True(host.Shows("OnlineInterface/LeaveDialog", "shown"));
            host.Send("press OnlineInterface/LeaveDialog/NewGame");
            Assert.True(host.WaitFor("Scene loaded: OnlineGame"));
            Assert.True(host.WaitFor("Start Refreshing..."));
        }
    }

    /// <summary>Hosts registered straight with the master stand-in, kept while the test runs.</summary>
    static List<TcpClient> Register(string type, params string[] hosts)
    {
        // Each registration keeps its own connection open in the returned list; closing it ends
        // the listing.
        var open = new List<TcpClient>();
        foreach (string h in hosts)
        {
            // The short receive timeout makes a missing reply fail the test instead of hanging it.
            var tcp = new TcpClient("127.0.0.1", 14040) { ReceiveTimeout = 5000 };
            var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
            // A tab-separated REGISTER line: a fresh GUID, the game type, the name, the caller's
            // four host fields, then "False". The stub must answer "OK".
            writer.WriteLine("REGISTER\t" + Guid.NewGuid().ToString("N") + "\t" + type + "\tQuick Game\t" + h + "\tFalse");
            Assert.Equal("OK", new StreamReader(tcp.GetStream()).ReadLine());
            open.Add(tcp);
        }
        return open;
    }

    [Fact]
    public void TheHostListKeepsTheGamesThisNatCanReachAndSkipsFullOnes()
    {
        // comment, port, players, limit
        var open = Register("TheDragonCodeQuickGame", "1\t1\t1\t2", "2\t2\t1\t2", "3\t3\t1\t2", "1\t4\t2\t2");
        // Of the four listed games, the last already has 2 of its 2 players. The expected counts
        // rise from one NAT class to the next (1, 2, 3) and never reach four, so the full game is
        // always skipped.
        try
        {
            foreach (var (nat, found) in new[] { ("LimitedNATPunchthroughSymmetric", 1), ("LimitedNATPunchthroughPortRestricted", 2), ("PublicIPIsConnectable", 3) })
            {
                Environment.SetEnvironmentVariable("UNITY_NAT_STATUS", nat);
                // Each scene is booted after the variable is set, so its search sees the new NAT
                // status.
                using (var s = new Scene("OnlineGame", "Alice"))
                    Assert.True(s.Until(() => s.Log.Contains(found + " have been found.")), nat + ":\n" + s.Log);
            }
        }
        finally
        {
            // Cleared so later scenes in this process do not inherit a NAT status.
            Environment.SetEnvironmentVariable("UNITY_NAT_STATUS", null);
            open.ForEach(t => t.Close());
        }
    }

    [Fact]
    public void AGameThatRefusesTheConnectionIsGivenUpAndTheSearchStartsAgain()
    {
        // A listed game on a port where nothing listens: the quick match tries it four times in
        // all, the tournament once.
        foreach (var (scene, type, tries) in new[] { ("OnlineGame", "TheDragonCodeQuickGame", 4), ("TournamentGame", "TheDragonCodeTournament", 1) })
        {
            // The port listed for the game has no listener, so every join attempt is refused.
            var open = Register(type, "1\t1\t1\t2");
            try
            {
                using (var s = new Scene(scene, "Alice"))
                {
                    // Splitting on "Scene loaded" gives length 3 when the scene has loaded twice:
                    // the first boot plus one reload after the listed game is given up.
                    Assert.True(s.Until(() => s.Log.Split("Scene loaded: " + scene).Length == 3, 25), s.Log);
                    // Occurrences of the join line equal the split length minus one: 4 for the
                    // quick match, 1 for the tournament.
                    Assert.Equal(tries, s.Log.Split("Joining Server With 1 Players").Length - 1);
                }
            }
            finally
            {
                open.ForEach(t => t.Close());
            }
        }
    }

    [Fact]
    public void TheServerHostsUnderTheClassOfItsNatStatus()
    {
        using (var s = new Scene("OnlineGame", "Alice"))
        {
            var server = GameManager.Instance.transform.FindChild("Server").GetComponent<GameServer>();
            // Each connectable status must start a server and set myNat to its class: public "1",
            // port-restricted "2", symmetric "3". The server is closed again before the next case.
            foreach (var (nat, cls) in new[] { (ConnectionTesterStatus.PublicIPIsConnectable, "1"), (ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted, "2"), (ConnectionTesterStatus.LimitedNATPunchthroughSymmetric, "3") })
            {
                server.NatStatus = nat;
                server.IsReadyToBeServer();
                Assert.Equal(cls, server.myNat);
                Assert.True(Network.isServer);
                server.CloseServer();
            }
            // myNat is reset first, so a refused request cannot pass by leaving the previous class
            // in place.
            server.myNat = "unassigned";
            server.NatStatus = ConnectionTesterStatus.PublicIPPortBlocked;
            server.IsReadyToBeServer();
            Assert.False(Network.isServer);
            Assert.Equal("You Do Not Have The Capabilities To Create A Game: Public IP Port Blocked", s.Get<Text>(Facts).text);
        }
    }

    /// <summary>The server component the scene uses (quick match or tournament), given a NAT status.</summary>
    static MonoBehaviour Host(string scene, ConnectionTesterStatus nat)
    {
        var server = GameManager.Instance.transform.FindChild("Server");
        MonoBehaviour host = scene == "OnlineGame" ? server.GetComponent<GameServer>() : server.GetComponent<TournamentServer>();
        // The two components are different types, so NatStatus is set through reflection. The
        // GetField(string) overload finds only public fields.
        host.GetType().GetField("NatStatus").SetValue(host, nat);
        return host;
    }

    [Fact]
    public void AHostingRequestMadeBeforeTheNatStatusIsKnownRunsOnceItSettles()
    {
        foreach (string scene in new[] { "OnlineGame", "TournamentGame" })
            using (var s = new Scene(scene, "Alice"))
            {
                var host = Host(scene, ConnectionTesterStatus.Undetermined);
                // Sent by name, since the two server types share no interface here. The status is
                // still Undetermined, so no server may exist yet.
                Engine.Send(host, "IsReadyToBeServer");
                Assert.False(Network.isServer);
                s.Run(0.5f);
                Assert.True(Network.isServer, scene);
                // Exactly one CREATEQUICKSERVER line: the deferred request runs once, not once per
                // frame while it waits.
                Assert.Single(s.Log.Split('\n'), l => l.Contains("CREATEQUICKSERVER"));
                Engine.Send(host, "CloseServer");
            }
    }

    [Fact]
    public void AWitheredPieceFadesOutAndIsRemoved()
    {
        using (var s = new Scene("OnlineGame", "Alice"))
        {
            var board = s.Get<OnlineBoard>("Board");
            s.Find("Board/Player2/Piece3").tag = "Wither";
            Assert.True(s.Until(() => s.Find("Board/Player2/Piece3") == null, 10), s.Log);
            Assert.Equal(4, board.Player1.GetComponent<OnlinePlayer>().Pieces.Count(p => p != null));
            Assert.Equal(3, board.Player2.GetComponent<OnlinePlayer>().Pieces.Count(p => p != null));
            Assert.DoesNotContain("B ", Program.Board());
        }
    }

    [Fact]
    public void AGuestWhoLeavesTheLobbyOrTheMatchLeavesTheHostANewSearchOrTheWin()
    {
        foreach (var (scene, password) in new[] { ("OnlineGame", "QUICK_GAME_PASSWORD"), ("TournamentGame", "TOURNAMENT_PASSWORD_PLACEHOLDER") })
            using (var s = new Scene(scene, "Alice"))
            {
                // The connectable status lets IsReadyToBeServer host at once.
                var host = Host(scene, ConnectionTesterStatus.PublicIPIsConnectable);
                MonoBehaviour screen = scene == "OnlineGame" ? s.Get<ConnectionScreen>("ConnectingScreen") : s.Get<TournamentConnectionScreen>("ConnectingScreen");
                foreach (bool started in new[] { false, true })
                {
                    Engine.Send(host, "IsReadyToBeServer");
                    // The split length is the number of connections so far plus one, so any
                    // increase means this guest got in.
                    int joined = s.Log.Split("Client Has Connected").Length;
                    // A bare TCP client stands in for the guest. Leaving this using block closes
                    // it, which is the guest leaving.
                    using (var guest = new TcpClient("127.0.0.1", 15790))
                    {
                        // The greeting carries the scene's game password.
                        new StreamWriter(guest.GetStream()) { AutoFlush = true }.WriteLine("HELLO\t" + password);
                        Assert.True(s.Until(() => s.Log.Split("Client Has Connected").Length > joined), s.Log);
                        if (started)
                        {
                            // In the second round both players are readied first, so the guest
                            // leaves a match in progress instead of the lobby.
                            Engine.Send(screen, "ReadyPlayer1", "Alice", 0);
                            Engine.Send(screen, "ReadyPlayer2", "Bob", 0);
                        }
                    }
                    // After the guest drops, the host must stop being a server; a short run then
                    // lets the scene settle before the next round.
                    Assert.True(s.Until(() => !Network.isServer), s.Log);
                    s.Run(0.1f);
                }
                // After both rounds the lobby shows LFNO with the start button hidden. Only the
                // started round produced a winner line, and that line must appear exactly once.
                Assert.True(s.Find("ConnectingScreen/LFNO").activeSelf, scene);
                Assert.False(s.Find("ConnectingScreen/StartBtn").activeSelf);
                Assert.Single(s.Log.Split('\n'), l => l.Contains("Winner : Player 1"));
                Assert.True(s.Find("OnlineInterface/LeaveDialog").activeSelf);
            }
    }

    [Fact]
    public void AWrongPasswordDoesNotConnect()
    {
        using (var host = new Peer("OnlineGame", "Alice"))
        {
            Assert.True(host.Shows(Facts, "shown \"Game Created [1].. Waiting For Player\"", 25));
            using (var s = new Scene("OnlineGame", "Bob"))
            {
                // The host list must hold the Alice peer's game before the client connects to it
                // directly.
                Assert.True(s.Until(() => MasterServer.PollHostList().Length == 1), s.Log);
                Network.Connect(MasterServer.PollHostList()[0], "wrong");
                // Any failure but a plain one reloads the scene to search again.
                Assert.True(s.Until(() => s.Log.Contains("OnFailedToConnect"), 3));
                s.Run(0.2f);
                Assert.DoesNotContain("Connection Failed", s.Log);
                // Two "Scene loaded" lines mean the failed connection reloaded the scene to search
                // again.
                Assert.Equal(2, s.Log.Split("Scene loaded: OnlineGame").Length - 1);
                Assert.False(Network.isClient);
            }
            // The host never logs a connection within half a second.
            Assert.False(host.WaitFor("Client Has Connected", 0.5f));
        }
    }
}
