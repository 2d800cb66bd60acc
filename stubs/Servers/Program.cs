// Stand-in for the game's servers, on loopback, state in memory:
// - the master server: the host list that the engine stand-in's MasterServer registers with and
//   polls (a LIST a connection; a host's REGISTER connection stays open while it is listed);
// - the web service that the tournament code calls (webservice.php: Register, CheckUsername,
//   Login, StartBattle, EndBattle); a password and an e-mail address are read from a POST's form
//   body, never from the URL.
// Usage: Servers [masterPort] [webPort]   (defaults 4040 and 8080)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

public static class Program
{
    class Host { public string guid, type, name, comment, ip, port, players, limit, nat; }
    class Account { public int id; public string name, email, password; }
    class Battle { public int id, player1, player2; public string winner = ""; }

    static readonly List<Host> hosts = new List<Host>();
    static readonly List<Account> accounts = new List<Account>();
    static readonly List<Battle> battles = new List<Battle>();

    public static void Main(string[] args)
    {
        int masterPort = args.Length > 0 ? int.Parse(args[0]) : 4040;
        int webPort = args.Length > 1 ? int.Parse(args[1]) : 8080;
        var master = new TcpListener(IPAddress.Loopback, masterPort);
        master.Start();
        var web = new HttpListener();
        web.Prefixes.Add("http://127.0.0.1:" + webPort + "/");
        web.Start();
        new Thread(() => { while (true) Serve(web.GetContext()); }) { IsBackground = true }.Start();
        Console.WriteLine("master server on 127.0.0.1:" + masterPort + ", web service on 127.0.0.1:" + webPort);
        while (true)
        {
            var tcp = master.AcceptTcpClient();
            new Thread(() => Master(tcp)) { IsBackground = true }.Start();
        }
    }

    /// <summary>A connection of the master server: a LIST is answered and closed; a host keeps the
    /// connection of its REGISTER lines open and is dropped when it closes.</summary>
    static void Master(TcpClient tcp)
    {
        var reader = new StreamReader(tcp.GetStream());
        var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
        string ip = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString();
        string guid = null;
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] f = line.Split('\t');
                if (f[0] == "LIST" && f.Length == 2)
                {
                    lock (hosts)
                        foreach (var h in hosts.Where(h => h.type == f[1]))
                            writer.WriteLine(string.Join("\t", h.guid, h.name, h.comment, h.ip, h.port, h.players, h.limit, h.nat));
                    break;
                }
                if (f[0] == "REGISTER" && f.Length == 9)
                {
                    guid = f[1];
                    lock (hosts)
                    {
                        hosts.RemoveAll(h => h.guid == guid);
                        hosts.Add(new Host { guid = guid, type = f[2], name = f[3], comment = f[4], ip = ip, port = f[5], players = f[6], limit = f[7], nat = f[8] });
                    }
                    Console.WriteLine("master: registered " + f[2] + " \"" + f[3] + "\" [" + f[4] + "] " + f[6] + " players");
                    writer.WriteLine("OK");
                }
            }
        }
        catch (IOException) { }
        tcp.Close();
        if (guid != null)
        {
            lock (hosts) hosts.RemoveAll(h => h.guid == guid);
            Console.WriteLine("master: unregistered " + guid);
        }
    }

    static void Serve(HttpListenerContext context)
    {
        var q = context.Request.QueryString;
        var form = HttpUtility.ParseQueryString(context.Request.HasEntityBody ? new StreamReader(context.Request.InputStream).ReadToEnd() : "");
        string answer;
        lock (accounts) answer = context.Request.Url.AbsolutePath.EndsWith("/webservice.php") ? Command(q, form) : "Error: Unknown Page";
        Console.WriteLine("web: " + q["cmd"] + " -> " + answer);
        byte[] body = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    static string Command(System.Collections.Specialized.NameValueCollection q, System.Collections.Specialized.NameValueCollection form)
    {
        Account user = accounts.FirstOrDefault(a => a.name == q["username"]);
        switch (q["cmd"])
        {
            case "CheckUsername":
                return user != null ? "TRUE" : "FALSE";
            case "Register":
                if (string.IsNullOrEmpty(q["username"]) || string.IsNullOrEmpty(form["password"]))
                    return "Error: Missing Username Or Password";
                if (user != null)
                    return "Error: Username Already In Use";
                var account = new Account { id = accounts.Count + 1, name = q["username"], email = form["email"], password = form["password"] };
                accounts.Add(account);
                return "New User Created Successfully[id][" + account.id + "]<br>";
            case "Login":
                return user != null && user.password == form["password"] ? "TRUE - [" + user.id + "]" : "FALSE";
            case "StartBattle":
                if (Known(q["player1"]) == null || Known(q["player2"]) == null)
                    return "Error: Unknown Player";
                var battle = new Battle { id = battles.Count + 1, player1 = Known(q["player1"]).id, player2 = Known(q["player2"]).id };
                battles.Add(battle);
                return "New Battle Created Successfully[id][" + battle.id + "]<br>";
            case "EndBattle":
                var ended = battles.FirstOrDefault(b => b.id.ToString() == q["id"]);
                if (ended == null || Known(q["winner"]) == null)
                    return "Error: Unknown Battle";
                ended.winner = q["winner"];
                return "Battle " + ended.id + " Won By " + Known(q["winner"]).name;
            default:
                return "Error: Unknown Command";
        }
    }

    static Account Known(string id)
    {
        return accounts.FirstOrDefault(a => a.id.ToString() == id);
    }
}
