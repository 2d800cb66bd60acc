/*
 * Tournament login and registration tests against the stub web service. They use in-process Scenes
 * for the forms and two Peer processes for a full tournament match. Requests counts the stub's
 * logged web calls, so a test can show that form checks fail without contacting the server. One
 * test swaps UNITY_HOSTS to a local HttpListener that answers only the name check, then restores
 * the shared value. The stub's output also confirms which winner it recorded for a battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Servers")]
public class TournamentTests
{
    readonly Servers servers;

    public TournamentTests(Servers servers) { this.servers = servers; }

    static string Unique(string name) { return name + Guid.NewGuid().ToString("N").Substring(0, 6); }

    /// <summary>
    /// The count of "web: " lines plus one; only differences between two readings are used.
    /// </summary>
    int Requests { get { return servers.Process.Output.Split("web: ").Length; } }

    static void Register(Scene s, string user, string email, string password, string repeat)
    {
        // The four register fields are set directly on their InputFields, then the button is
        // pressed.
        foreach (var (field, text) in new[] { ("User", user), ("Email", email), ("Password", password), ("Repeat", repeat) })
            s.Get<InputField>("Register/" + field).text = text;
        s.Do("press Register/Button");
    }

    static string Message(Scene s, string form) { return s.Get<Text>(form + "/Message/Text").text; }

    [Fact]
    public void RegisterChecksItsFieldsAndTheNameThenLogsTheNewUserIn()
    {
        string name = Unique("alice");
        using (var s = new Scene("TournamentLogin", "Alice"))
        {
            int before = Requests;
            Register(s, "", "", "", "");
            // With every field empty, all four messages appear together in one text, each line
            // ending in a space and a newline.
            Assert.Equal("-Username Can't Be Empty \n-Email Can't Be Empty \n-Password Can't Be Empty \n*Please Repeat Password \n", Message(s, "Register"));
            Register(s, name, "alice.example.org", "pw", "pw");
            Assert.Equal("*Invalid Email \n", Message(s, "Register"));
            Register(s, name, "alice@example.org", "pw", "px");
            Assert.Equal("*Password Wasn't Repeated \n", Message(s, "Register"));
            Assert.True(s.Get<Button>("Register/Button").interactable);
            // None of the rejected attempts reached the web service.
            Assert.Equal(before, Requests);

            Register(s, name, "alice@example.org", "pw", "pw");
            Assert.True(s.Until(() => Engine.LoadedScene == "TournamentGame"));
            Assert.Equal(name, PlayerPrefs.GetString("Username"));
            // A successful registration stores a numeric TournamentID.
            Assert.Matches("^[0-9]+$", PlayerPrefs.GetString("TournamentID"));
        }
        using (var s = new Scene("TournamentLogin", "Alice"))
        {
            // The same name with another email must be refused, with the form left usable and no
            // scene change.
            Register(s, name, "other@example.org", "pw", "pw");
            Assert.True(s.Until(() => Message(s, "Register") == "*Sorry Username Is Already In Use \n"));
            Assert.True(s.Get<Button>("Register/Button").interactable);
            Assert.Equal("TournamentLogin", Engine.LoadedScene);
        }
        // A web service that takes the name, then sends no answer to the registration itself.
        var web = new HttpListener();
        web.Prefixes.Add("http://127.0.0.1:18081/");
        web.Start();
        Task.Run(() =>
        {
            // The listener serves requests one after another for as long as it runs, on a
            // background task.
            for (var c = web.GetContext(); ; c = web.GetContext())
            {
                // Only the name check gets a body ("FALSE"); every other request, including the
                // registration, is closed empty.
                if (c.Request.QueryString["cmd"] == "CheckUsername") c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("FALSE"));
                c.Response.Close();
            }
        });
        // Only the game service is redirected to this listener for the scene below.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "game-service.example=127.0.0.1:18081");
        try
        {
            using (var s = new Scene("TournamentLogin", "Alice"))
            {
                Register(s, Unique("carol"), "carol@example.org", "pw", "pw");
                Assert.True(s.Until(() => s.Find("Register/Message").activeSelf), s.Log);
                Assert.Equal("TournamentLogin", Engine.LoadedScene);
                Assert.DoesNotContain("Exception", s.Log);
                // With no answer to the registration, no TournamentID is stored.
                Assert.Equal("", PlayerPrefs.GetString("TournamentID"));
            }
        }
        finally
        {
            // Restores the hosts the fixture set, for later tests.
            Environment.SetEnvironmentVariable("UNITY_HOSTS", Servers.Hosts);
            web.Close();
        }
    }

    [Fact]
    public async Task LoginChecksItsFieldsAndThePassword()
    {
        string name = Unique("bob");
        var form = new FormUrlEncodedContent(new[] { KeyValuePair.Create("email", "b@example.org"), KeyValuePair.Create("password", "secret") });
        // The account is created straight through the stub's web service, not through the form.
        string answer = await (await new HttpClient().PostAsync("http://127.0.0.1:18080/game/webservice.php?cmd=Register&username=" + name, form)).Content.ReadAsStringAsync();
        // The id is the second bracketed value in the answer: for "x[OK]y[42]" the split gives x,
        // OK, y, 42, so index 3 holds "42".
        string id = answer.Split('[', ']')[3];
        using (var s = new Scene("TournamentLogin", "Alice"))
        {
            s.Do("press Login/Button");
            Assert.Equal("-Username Can't Be Empty \n-Password Can't Be Empty \n", Message(s, "Login"));
            // An empty username turns its placeholder red.
            Assert.Equal(Color.red, s.Get<InputField>("Login/User").placeholder.color);

            s.Do("type Login/User " + name);
            s.Do("type Login/Password wrong");
            s.Do("press Login/Button");
            Assert.True(s.Until(() => Message(s, "Login") == "Invalid Login"));
            Assert.True(s.Find("Login/Message").activeSelf);

            s.Do("type Login/Password secret");
            s.Do("press Login/Button");
            Assert.True(s.Until(() => Engine.LoadedScene == "TournamentGame"));
            Assert.Equal(id, PlayerPrefs.GetString("TournamentID"));
            Assert.Equal(name, PlayerPrefs.GetString("Username"));
        }
    }

    static Peer Registered(string user)
    {
        // Each registered peer is its own process with a local main user "Main". It registers
        // through typed commands and must reach the tournament scene.
        var peer = new Peer("TournamentLogin", "Main");
        foreach (var (field, text) in new[] { ("User", user), ("Email", user + "@example.org"), ("Password", "pw"), ("Repeat", "pw") })
            peer.Send("type Register/" + field + " " + text);
        peer.Send("press Register/Button");
        Assert.True(peer.WaitFor("Scene loaded: TournamentGame"));
        return peer;
    }

    [Fact]
    public void ATournamentMatchStartsABattleAndSendsItsWinner()
    {
        string hostName = Unique("alice"), guestName = Unique("bob");
        using (var host = Registered(hostName))
        {
            Assert.True(host.Shows("ConnectingScreen/Canvas/BackgroundImage/RandomFacts", "shown \"Game Created [1].. Waiting For Player\"", 25), host.Output);
            using (var guest = Registered(guestName))
            {
                Assert.True(guest.WaitFor("Server Joined", 25));
                host.Send("press ConnectingScreen/StartBtn");
                guest.Send("press ConnectingScreen/StartBtn");
                Assert.True(host.Shows("ConnectingScreen/Player2/name", "shown \"" + guestName + "\""));
                Assert.True(guest.Shows("ConnectingScreen/Player1/name", "shown \"" + hostName + "\""));
                Assert.True(host.WaitFor("BATTLE ID #"));
                // The battle id is the text after the first "BATTLE ID #" up to the end of that
                // line.
                string battle = host.Output.Split("BATTLE ID #")[1].Split('\n')[0];
                Assert.True(guest.WaitFor("Game Phase: Choose Piece"));

                guest.Send("press Board/Forfeit");
                Assert.True(host.WaitFor("BATTLE END - Battle"));
                // The stub server logs which player it recorded as winner of this battle.
                Assert.True(servers.Process.WaitFor("Battle " + battle + " Won By " + hostName));
                // The guest's game is over too: forfeiting again sends no second winner.
                guest.Send("press Board/Forfeit");
                Assert.False(host.WaitFor("BATTLE END", 1));
                // Exactly one EndBattle line for this battle. The trailing space keeps an id such
                // as 1 from matching battle 12.
                Assert.Single(servers.Process.Output.Split('\n'), l => l.Contains("EndBattle -> Battle " + battle + " "));
            }
        }
    }
}
