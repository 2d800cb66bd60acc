// The example host: builds a scene, runs frames on the real clock and turns typed commands into
// clicks, button presses and typing. Each command prints what it changed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // With no argument the host starts in MainMenu. A name not in Scenes.Names prints the list
        // and exits with code 1 before anything is built.
        string scene = args.Length > 0 ? args[0] : "MainMenu";
        if (!Scenes.Names.Contains(scene))
        {
            Console.WriteLine("Scenes: " + string.Join(", ", Scenes.Names));
            return 1;
        }
        // Console.ReadLine blocks, so a background thread only queues lines and all engine work
        // stays on the main thread, which takes them. IsBackground lets the process end while the
        // reader is still waiting.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            // At the end of input a final quit is queued, so a piped script stops the loop and
            // reaches the disconnect instead of running frames forever.
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        Scenes.Boot(scene);
        while (true)
        {
            Engine.Frame();
            // TryTake waits at most 15 ms, so frames keep running while no input arrives. Each
            // command runs on the main thread right after a frame, and Execute returning false on
            // quit breaks the loop.
            if (commands.TryTake(out var command, 15) && !Execute(command)) break;
        }
        Network.Disconnect();
        return 0;
    }

    /// <summary>Runs one command and prints what changed; false on quit.</summary>
    public static bool Execute(string command)
    {
        // At most three words: the third keeps the rest of the line, spaces included, so "type
        // Grid/Input hello world" types "hello world". A blank line does nothing.
        string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        // The state of every object and the count of built scenes are taken before the command, so
        // afterwards only what changed is printed.
        var before = Snapshot();
        int built = Scenes.Built;
        // Every command with a second word looks it up as a path, wait and load included, though
        // only click, press, type and show use the target.
        GameObject target = words.Length > 1 ? Find(words[1]) : null;
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                // The invariant culture makes "0.5" read the same in any locale.
                Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "load":
                UnityEngine.SceneManagement.SceneManager.LoadScene(words[1]);
                break;
            case "board":
                // board and show print their own text and return before the extra frame and the
                // diff.
                Console.Write(Board());
                return true;
            case "click":
            case "press":
            case "type":
            case "show":
                if (target == null) { Console.WriteLine("no object " + (words.Length > 1 ? words[1] : "")); return true; }
                // A click on a tile goes to the piece standing on it, if any. When Engine.Click
                // returns false this is reported, but the frame and diff still run.
                if (words[0] == "click" && !Engine.Click(OnSquare(target))) Console.WriteLine("nothing to click at " + words[1]);
                if (words[0] == "press") Press(target, words.Length > 2 ? words[2] : null);
                if (words[0] == "type") Type(target, words.Length > 2 ? words[2] : "");
                if (words[0] == "show") { Console.WriteLine(Describe(target)); return true; }
                break;
            default:
                Console.WriteLine("commands: click PATH, press PATH [METHOD], type PATH TEXT, wait SECONDS, show PATH, board, load SCENE, quit");
                return true;
        }
        // One frame runs between the command and the second snapshot, so changes made during that
        // frame also show in the diff.
        Engine.Frame();
        var after = Snapshot();
        // Scenes.Built grows only when the scene builder runs, so a different count means a scene
        // was built during this command.
        bool loaded = Scenes.Built != built;
        foreach (var kv in after)
            if (before.TryGetValue(kv.Key, out var old) ? old != kv.Value : !loaded) Console.WriteLine("  " + kv.Key + ": " + kv.Value);
        if (loaded) Console.WriteLine("  scene " + Engine.LoadedScene + " built");
        return true;
    }

    /// <summary>Runs frames on the real clock for a while.</summary>
    public static void Run(float seconds)
    {
        // Frames run until the UTC end time, with 15 ms between them as in the main loop. Queued
        // commands are not taken until this returns.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            Engine.Frame();
            Thread.Sleep(15);
        }
    }

    /// <summary>A button press runs its listeners; with METHOD, that method of a script on it.</summary>
    static void Press(GameObject go, string method)
    {
        var button = go.GetComponent<Button>();
        // A button that is not interactable blocks both modes, with or without METHOD.
        if (button != null && !button.interactable) { Console.WriteLine(go.name + " is not interactable"); return; }
        if (method == null)
        {
            if (button == null) Console.WriteLine(go.name + " is no button");
            else button.onClick.Invoke();
            return;
        }
        // With METHOD the button's listeners are skipped, and the name is sent to every
        // MonoBehaviour on the object, whether or not it has a button.
        foreach (var script in go.GetComponents<MonoBehaviour>())
            Engine.Send(script, method);
    }

    /// <summary>What the mouse hits on a tile's square: a piece standing there whose collider is
    /// on, else the tile.</summary>
    static GameObject OnSquare(GameObject tile)
    {
        // An object without a tile component is clicked as it is.
        if (tile.GetComponent<Tile>() == null && tile.GetComponent<OnlineTile>() == null) return tile;
        var p = tile.transform.position;
        // A piece matches on x and z only, because pieces stand at height 0.5 above tiles at 0.
        // Inactive pieces and pieces whose collider is off are skipped, so the click falls through
        // to the tile.
        return Engine.Objects.FirstOrDefault(o => o.activeInHierarchy && o.GetComponent<BoxCollider>() is BoxCollider c && c.enabled
            && (o.GetComponent<GamePiece>() != null || o.GetComponent<OnlineGamePiece>() != null)
            && o.transform.position.x == p.x && o.transform.position.z == p.z) ?? tile;
    }

    static void Type(GameObject go, string text)
    {
        // An input field takes the text as it is, and a scrollbar takes the text parsed as a
        // number. Any other object is reported.
        if (go.GetComponent<InputField>() != null) go.GetComponent<InputField>().text = text;
        else if (go.GetComponent<Scrollbar>() != null) go.GetComponent<Scrollbar>().value = float.Parse(text, CultureInfo.InvariantCulture);
        else Console.WriteLine(go.name + " takes no text");
    }

    /// <summary>A path names a root object, then children: "Grid/3x5".</summary>
    public static GameObject Find(string path)
    {
        // The split is at the first slash only, so parts[1] keeps a deeper path such as
        // "Grid/3x5", which Transform.Find walks child by child.
        string[] parts = path.Split('/', 2);
        var roots = Engine.Objects.Where(o => o.transform.parent == null && o.name == parts[0]);
        // Roots that share a name are tried with active ones first. The first root that has the
        // child path wins.
        foreach (var root in roots.OrderBy(o => o.activeSelf ? 0 : 1))
        {
            var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
            if (t != null) return t.gameObject;
        }
        return null;
    }

    static string PathOf(Transform t)
    {
        // The recursive walk up the parents gives "Root/Child/Leaf", the same form that Find
        // reads.
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    static string State(GameObject go)
    {
        // The state is one line: shown or hidden by activeSelf, then the text, field value,
        // scrollbar value and button state of whichever the object has, e.g. shown "Play" enabled.
        string s = go.activeSelf ? "shown" : "hidden";
        if (go.GetComponent<Text>() != null) s += " \"" + go.GetComponent<Text>().text + "\"";
        if (go.GetComponent<TextMesh>() != null) s += " \"" + go.GetComponent<TextMesh>().text + "\"";
        if (go.GetComponent<InputField>() != null) s += " field \"" + go.GetComponent<InputField>().text + "\"";
        if (go.GetComponent<Scrollbar>() != null) s += " value " + go.GetComponent<Scrollbar>().value;
        if (go.GetComponent<Button>() != null) s += go.GetComponent<Button>().interactable ? " enabled" : " disabled";
        return s;
    }

    static Dictionary<string, string> Snapshot()
    {
        var d = new Dictionary<string, string>();
        // Paths are keys and the indexer overwrites, so objects with the same path leave only the
        // last one's state.
        foreach (var go in Engine.Objects) d[PathOf(go.transform)] = State(go);
        return d;
    }

    static string Describe(GameObject go)
    {
        // The note marks objects not active in the hierarchy. This includes objects that are shown
        // themselves but sit under a hidden parent.
        string s = PathOf(go.transform) + ": " + State(go) + (go.activeInHierarchy ? "" : " (not in hierarchy)");
        s += "\n  components: " + string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : "")));
        if (go.GetComponent<Renderer>() != null) s += "\n  material: " + go.GetComponent<Renderer>().material;
        if (go.GetComponent<Image>() != null) s += "\n  sprite: " + go.GetComponent<Image>().sprite;
        // Only direct children are listed, by enumerating the transform.
        s += "\n  children: " + string.Join(", ", go.transform.Cast<Transform>().Select(t => t.name));
        return s;
    }

    /// <summary>The 10x7 board: a/b a piece of player 1/2, A/B a heart, * after a piece that can be
    /// chosen, o an open tile.</summary>
    public static string Board()
    {
        // cells[x, y]: x runs 0 to 9 across and y runs 0 to 6 down. Every cell is two characters
        // wide, so the header digits line up.
        var cells = new string[10, 7];
        for (int x = 0; x < 10; x++) for (int y = 0; y < 7; y++) cells[x, y] = ". ";
        string head;
        // A Game instance means a local game. Otherwise the first OnlineBoard found among the
        // objects is used.
        if (Game.Instance != null)
        {
            var g = Game.Instance;
            // GetPlayer returns Player2 whenever Player1 is not active, so with neither active the
            // turn shows Player2's name with the "none active" note.
            head = "phase " + g.currentGamePhase + ", turn " + g.GetPlayer().GetComponent<Player>().myName + (g.GetPlayer().GetComponent<Player>().Active ? "" : " (none active)");
            // Open tiles are marked before pieces, so a piece overwrites the "o" of its own
            // square. A tile's x and z give its cell.
            foreach (Transform t in g.BoardGrid.GetComponent<Gride>().VisualGride) if (t.GetComponent<Tile>().Active) cells[(int)t.position.x, (int)t.position.z] = "o ";
            Mark(cells, g.Player1.GetComponent<Player>().Pieces, 'a', p => p.GetComponent<GamePiece>().myPosition, p => p.GetComponent<GamePiece>().Active);
            Mark(cells, g.Player2.GetComponent<Player>().Pieces, 'b', p => p.GetComponent<GamePiece>().myPosition, p => p.GetComponent<GamePiece>().Active);
        }
        else
        {
            var board = Engine.Objects.Select(o => o.GetComponent<OnlineBoard>()).FirstOrDefault(b => b != null);
            if (board == null) return "no board in this scene\n";
            var p1 = board.Player1.GetComponent<OnlinePlayer>();
            var p2 = board.Player2.GetComponent<OnlinePlayer>();
            // Player1 is checked first, then Player2, then "none".
            head = "phase " + board.CurrentGamePhase + ", turn " + (p1.Active ? "Player1 " + p1.myName : p2.Active ? "Player2 " + p2.myName : "none");
            foreach (Transform t in board.Grid.GetComponent<OnlineGrid>().VisualGride) if (t != null && t.GetComponent<OnlineTile>().Active) cells[(int)t.position.x, (int)t.position.z] = "o ";
            Mark(cells, p1.Pieces, 'a', p => p.GetComponent<OnlineGamePiece>().myPosition, p => p.GetComponent<OnlineGamePiece>().Active);
            Mark(cells, p2.Pieces, 'b', p => p.GetComponent<OnlineGamePiece>().myPosition, p => p.GetComponent<OnlineGamePiece>().Active);
        }
        string s = head + "\n   0 1 2 3 4 5 6 7 8 9\n";
        for (int y = 0; y < 7; y++)
        {
            s += y + "  ";
            for (int x = 0; x < 10; x++) s += cells[x, y];
            s += "\n";
        }
        return s;
    }

    /// <summary>
    /// myPosition is a Vector2 whose y is the board row, which is the world z. A Heart tag prints
    /// the upper-case letter and a Wither tag prints "w" for either player; "*" follows when active
    /// returns true.
    /// </summary>
    static void Mark(string[,] cells, List<Transform> pieces, char letter, Func<Transform, Vector2> position, Func<Transform, bool> active)
    {
        foreach (var p in pieces)
        {
            if (p == null) continue; // a withered piece once removed
            var v = position(p);
            char c = p.tag == "Heart" ? char.ToUpper(letter) : p.tag == "Wither" ? 'w' : letter;
            cells[(int)v.x, (int)v.y] = c + (active(p) ? "*" : " ");
        }
    }
}
