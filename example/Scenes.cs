// The host's part of the engine: builds the objects and Inspector values of each scene that the
// scripts look up. Art is blank placeholders.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boot hooks Build into Engine as the scene builder. After that, each scene name Engine builds
/// comes back to Build, which makes that scene's objects and sets their fields.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// This list goes to Engine as the scene names, and Main checks its argument against it.
    /// </summary>
    public static readonly string[] Names = { "MainMenu", "CreateMainUser", "LocalGame", "OnlineGame", "TournamentLogin", "TournamentGame", "Credits" };

    /// <summary>Builds the persistent GameManager and SoundScript, then loads the scene.</summary>
    public static void Boot(string scene)
    {
        // Engine gets the names and the builder before the objects are made, and LoadNow is called
        // only at the end, after the persistent objects exist.
        Engine.SceneNames = Names.ToList();
        Engine.SceneBuilder = Build;
        Engine.LoadedScene = scene;

        // Two skins. Reflection gives every public Material field of PieceSkin a blank material
        // named after the skin and the field, e.g. "Skin0 " plus the field name. DontDestroyOnLoad
        // keeps them across scene loads.
        var skins = new GameObject[2];
        for (int i = 0; i < skins.Length; i++)
        {
            skins[i] = new GameObject("Skin" + i);
            var s = skins[i].AddComponent<PieceSkin>();
            s.myName = "Skin" + i;
            foreach (var f in typeof(PieceSkin).GetFields().Where(f => f.FieldType == typeof(Material)))
                f.SetValue(s, new Material(s.myName + " " + f.Name));
            UnityEngine.Object.DontDestroyOnLoad(skins[i]);
        }
        var sound = Make("SoundScript");
        sound.AddComponent<AudioSource>();
        // Four clips, in the order move, start, click, takeover.
        sound.AddComponent<SoundScript>().Clips = new[] { "move", "start", "click", "takeover" }.Select(n => new AudioClip(n)).ToArray();

        var manager = Make("GameManager");
        var gm = manager.AddComponent<GameManager>();
        gm.PieceSkins = skins;
        // Client and Server sit under the manager, each with a quick match component and a
        // tournament component, all four disabled. OnlineGame enables one pair each time it
        // builds.
        var client = Make("Client", manager.transform);
        client.AddComponent<GameClient>().enabled = false;
        client.AddComponent<TournamentClient>().enabled = false;
        var server = Make("Server", manager.transform);
        server.AddComponent<GameServer>().enabled = false;
        server.AddComponent<TournamentServer>().enabled = false;

        // The load comes last; OnlineGame reads GameManager.Instance and its Client and Server
        // children while it builds.
        Engine.LoadNow(scene);
    }

    /// <summary>How many scenes the builder has built.</summary>
    public static int Built;

    /// <summary>
    /// Every build counts, reloads of the same scene included, and Execute compares this count to
    /// spot a load. A name not in the switch still counts but builds nothing.
    /// </summary>
    static void Build(string scene)
    {
        Built++;
        switch (scene)
        {
            case "MainMenu": MainMenu(); break;
            case "CreateMainUser": AddUserForm(null); break;
            case "LocalGame": LocalGame(); break;
            case "OnlineGame": OnlineGame(false); break;
            case "TournamentLogin": TournamentLogin(); break;
            case "TournamentGame": OnlineGame(true); break;
            case "Credits": Credits(); break;
        }
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        // Every object is named, parented when a parent is given, and then shown or hidden through
        // activeSelf. Active defaults to true.
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        // The label is a child object with a Text. The caller gets the Text and often keeps only
        // its transform.
        var t = Make(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// Listeners are added in the given order, so a button with two actions runs them in that
    /// order, e.g. Achievements shows the dialog before initDialog.
    /// </summary>
    static Button Press(string name, Transform parent, params Action[] listeners)
    {
        var b = Make(name, parent).AddComponent<Button>();
        foreach (var a in listeners) b.onClick.AddListener(a);
        return b;
    }

    static InputField Field(string name, Transform parent)
    {
        // The input field gets Text and Placeholder children, both labels, wired as its text and
        // placeholder components.
        var go = Make(name, parent);
        var f = go.AddComponent<InputField>();
        f.textComponent = Label("Text", go.transform);
        f.placeholder = Label("Placeholder", go.transform);
        return f;
    }

    static Sprite[] Sprites(string name, int count)
    {
        // Sprites named name0 to name(count-1), e.g. Sprites("Loading", 24) gives Loading0 through
        // Loading23.
        return Enumerable.Range(0, count).Select(i => new Sprite(name + i)).ToArray();
    }

    static Material[] Materials(params string[] names)
    {
        return names.Select(n => new Material(n)).ToArray();
    }

    /// <summary>A piece: renderer, collider, and the Canvas/Selection child its script shows.</summary>
    static GameObject Piece(Transform player, int index, int x, int y, bool heart)
    {
        // A piece stands at height 0.5 above the tile at (x, 0, y), so the board's y becomes world
        // z. A heart is tagged Heart and other pieces Untagged. The Canvas child starts shown and
        // its Selection child hidden.
        var go = Make("Piece" + index, player);
        go.tag = heart ? "Heart" : "Untagged";
        go.transform.position = new Vector3(x, 0.5f, y);
        go.AddComponent<Renderer>();
        go.AddComponent<BoxCollider>();
        Make("Selection", Make("Canvas", go.transform).transform, false);
        return go;
    }

    /// <summary>
    /// Starting squares as {x, y}, with the last entry of each layout the heart. Player 1 holds
    /// column 3, rows 2 to 4, with its heart at 2,3 behind them. Player 2 mirrors this on column 6,
    /// with its heart at 7,3.
    /// </summary>
    static readonly int[][] Layout1 = { new[] { 3, 2 }, new[] { 3, 3 }, new[] { 3, 4 }, new[] { 2, 3 } };
    static readonly int[][] Layout2 = { new[] { 6, 2 }, new[] { 6, 3 }, new[] { 6, 4 }, new[] { 7, 3 } };

    /// <summary>The 70 tiles "XxY" of a board, with the tile component T.</summary>
    static void Tiles<T>(Transform grid, bool networked) where T : Component, new()
    {
        // Seventy tiles named "XxY", e.g. "3x5", at (x, 0, y). Locally they are reached as
        // "Grid/3x5", online as "Board/Grid/3x5". Networked tiles get a NetworkView before the
        // tile component.
        for (int x = 0; x < 10; x++)
            for (int y = 0; y < 7; y++)
            {
                var tile = Make(x + "x" + y, grid);
                tile.transform.position = new Vector3(x, 0, y);
                tile.AddComponent<Renderer>();
                tile.AddComponent<BoxCollider>();
                if (networked) tile.AddComponent<NetworkView>();
                tile.AddComponent<T>();
            }
    }

    // ---------------------------------------------------------------- scenes

    static void LocalGame()
    {
        var grid = Make("Grid");
        grid.AddComponent<Gride>().TileMaterials = Materials("TileClosed", "TileOpen", "TileHover");
        Tiles<Tile>(grid.transform, false);

        var players = new Transform[2];
        for (int p = 0; p < 2; p++)
        {
            var go = Make("Player" + (p + 1));
            var player = go.AddComponent<Player>();
            player.myName = go.name;
            // Four materials per player, in the order Heart, HeartHover, Piece, PieceHover.
            player.PieceColor = Materials(go.name + " Heart", go.name + " HeartHover", go.name + " Piece", go.name + " PieceHover");
            var layout = p == 0 ? Layout1 : Layout2;
            for (int i = 0; i < layout.Length; i++)
            {
                var piece = Piece(go.transform, i, layout[i][0], layout[i][1], i == layout.Length - 1);
                // myPosition is the same layout square as the world position, so Board and
                // OnSquare agree on where a piece is.
                piece.AddComponent<GamePiece>().myPosition = new Vector2(layout[i][0], layout[i][1]);
                // The Pieces list holds Piece0 to Piece2 and then the heart, Piece3.
                player.Pieces.Add(piece.transform);
            }
            players[p] = go.transform;
        }

        // Game reads Player1 and Player2 when it picks the first player, so they are set right
        // after the component is added, once the grid and both players exist.
        var game = Make("Game").AddComponent<Game>();
        game.BoardGrid = grid.transform;
        game.Player1 = players[0];
        game.Player2 = players[1];
    }

    /// <summary>The add user form, alone (CreateMainUser) or on the menu's Content.</summary>
    static AddUserSetting AddUserForm(Transform parent)
    {
        // With a null parent UserAdd is a root, as in CreateMainUser. On the menu it sits under
        // Content beside UserChange and UserEdit.
        var go = Make("UserAdd", parent);
        var add = go.AddComponent<AddUserSetting>();
        add.NameField = Field("Input", go.transform);
        Press("Add", go.transform, add.AddUser);
        return add;
    }

    static void MainMenu()
    {
        // A root Headline with UserInput, and a child also named Headline that holds the TextMesh;
        // "Headline/Headline" finds the child.
        var headline = Make("Headline");
        headline.AddComponent<UserInput>();
        Make("Headline", headline.transform).AddComponent<TextMesh>();

        var dialog = Make("DevelopmentDialog");
        var dev = dialog.AddComponent<developmentDialog>();
        dev.HeaderText = Label("Header", dialog.transform).transform;
        Press("Close", dialog.transform, dev.CloseDialog);
        // A menu button of a function still in development, wired as in the editor.
        Press("Achievements", Make("Menu").transform, () => dialog.SetActive(true), () => dev.initDialog("Achievements"));

        var panel = Make("UserPanel");
        var menu = Make("Menu", panel.transform);
        var userBtn = Make("UserBtn", menu.transform);
        var settings = userBtn.AddComponent<UserSettings>();
        userBtn.AddComponent<Button>().onClick.AddListener(settings.OpenSubMenu);
        // The submenu starts hidden, and UserBtn's button calls OpenSubMenu on the UserSettings of
        // its own object.
        var sub = Make("User_Sub", menu.transform, false);
        Press("Change", sub.transform, settings.OpenChangeContent);
        Press("Add", sub.transform, settings.OpenAddContent);
        Press("Edit", sub.transform, settings.OpenEditContent);
        Press("Close", sub.transform, settings.CloseSubMenu);
        var reset = Make("Reset", sub.transform);
        // Reset, Yes and No each carry their own resetSettings, and each button calls the instance
        // on its own object.
        reset.AddComponent<Button>().onClick.AddListener(reset.AddComponent<resetSettings>().OpenPopup);

        // Content starts hidden. Back hides it and then shows the menu again, in that order.
        var content = Make("Content", panel.transform, false);
        Press("Back_btn", content.transform, () => content.SetActive(false), () => menu.SetActive(true));

        var change = Make("UserChange", content.transform);
        var userChange = change.AddComponent<UserChange>();
        Label("Headline", change.transform);
        Label("Label", change.transform, "No Other Users");
        userChange.Content = Make("List", change.transform).transform;
        // Four fixed rows for the change list. Each row's button calls ChangeUser on the
        // DropDownUser of that row.
        for (int i = 0; i < 4; i++)
        {
            var row = Make("Row" + i, userChange.Content);
            Label("Name", row.transform);
            row.AddComponent<Button>().onClick.AddListener(row.AddComponent<DropDownUser>().ChangeUser);
        }

        AddUserForm(content.transform);

        var edit = Make("UserEdit", content.transform);
        var userEdit = edit.AddComponent<UserEdit>();
        userEdit.Content = Make("List", edit.transform).transform;
        // One hidden Popup serves all four edit rows. It is made before the rows so that each
        // editUser can hold it.
        var popup = Make("Popup", content.transform, false);
        for (int i = 0; i < 4; i++)
        {
            var row = Make("Row" + i, userEdit.Content);
            Label("Name", row.transform);
            row.AddComponent<DropDownUser>();
            var editUser = row.AddComponent<editUser>();
            editUser.Popup = popup.transform;
            Press("Edit_btn", row.transform, editUser.OpenEdit);
            Press("Delete_btn", row.transform, editUser.Delete);
        }
        // The popup's editWindow is added after the rows; its name field and answer label are
        // wired next.
        var window = popup.AddComponent<editWindow>();
        window.NameField = Field("NameField", popup.transform).transform;
        window.answer = Label("Answer", popup.transform).transform;
        Press("Save", popup.transform, window.SaveChanges);
        Press("Close", popup.transform, window.Close);

        var resetPopup = Make("ResetPopup", content.transform, false);
        var yes = Make("Yes", resetPopup.transform);
        yes.AddComponent<Button>().onClick.AddListener(yes.AddComponent<resetSettings>().Reset);
        var no = Make("No", resetPopup.transform);
        no.AddComponent<Button>().onClick.AddListener(no.AddComponent<resetSettings>().ClosePopup);

        var sound = Make("SoundPanel");
        var toggle = Make("Toggle", sound.transform);
        Make("Check", toggle.transform).AddComponent<Image>();
        // The toggle's sprites are SoundOn0 at index 0 and SoundOff0 at index 1.
        var toggleMediator = toggle.AddComponent<soundMediator>();
        toggleMediator.MyType = soundMediator.mediatorType.Toggle;
        toggleMediator.visualSprites = Sprites("SoundOn", 1).Concat(Sprites("SoundOff", 1)).ToArray();
        toggle.AddComponent<Button>().onClick.AddListener(toggleMediator.SoundToogle);
        // One scrollbar per volume type, named Master and SFX. The value label, MasterLabel or
        // SFXLabel, sits directly on SoundPanel and not under the bar. Program's type command sets
        // the bar's value, and the Master bar calls MasterChange while the SFX bar calls
        // SFXChange.
        foreach (var type in new[] { soundMediator.mediatorType.Master, soundMediator.mediatorType.SFX })
        {
            var bar = Make(type.ToString(), sound.transform);
            var scrollbar = bar.AddComponent<Scrollbar>();
            var mediator = bar.AddComponent<soundMediator>();
            mediator.MyType = type;
            mediator.Visual = Label(type + "Label", sound.transform).transform;
            scrollbar.onValueChanged.AddListener(type == soundMediator.mediatorType.Master ? mediator.MasterChange : mediator.SFXChange);
        }
    }

    static void Credits()
    {
        // A world space canvas: its scale is the Inspector value that sets how far the credits run.
        var canvas = Make("Canvas");
        canvas.transform.localScale = new Vector3(0.002f, 0.002f, 0.002f);
        var credits = Make("Credits", canvas.transform);
        credits.AddComponent<BoxCollider>();
        credits.AddComponent<scrollCredits>().speed = 30;
    }

    /// <summary>A form of the login scene: its hidden Message (with Text) and its Button.</summary>
    static GameObject Form(string name, out Transform message)
    {
        // Message starts hidden with a Text child. The returned Button is its sibling, and the
        // caller puts the input fields under the same form root.
        var form = Make(name);
        message = Make("Message", form.transform, false).transform;
        Label("Text", message);
        return Make("Button", form.transform);
    }

    static void TournamentLogin()
    {
        var loginBtn = Form("Login", out var loginMessage);
        var tl = loginBtn.AddComponent<TournamentLogin>();
        tl.Message = loginMessage;
        // Inputs are made under the form root, next to Message and Button, e.g. Login/User and
        // Login/Password, and are stored in that order.
        tl.Inputs = new[] { "User", "Password" }.Select(n => Field(n, loginBtn.transform.parent)).ToArray();
        loginBtn.AddComponent<Button>().onClick.AddListener(tl.Validate);

        var registerBtn = Form("Register", out var registerMessage);
        var tr = registerBtn.AddComponent<TournamentRegister>();
        tr.Message = registerMessage;
        // Register's four inputs are stored in the order User, Email, Password, Repeat.
        tr.Inputs = new[] { "User", "Email", "Password", "Repeat" }.Select(n => Field(n, registerBtn.transform.parent)).ToArray();
        registerBtn.AddComponent<Button>().onClick.AddListener(tr.Validate);
    }

    /// <summary>The quick match scene, or with tournament the tournament's.</summary>
    static void OnlineGame(bool tournament)
    {
        var manager = GameManager.Instance.transform;
        // Exactly one client and server pair is enabled per build: quick match when tournament is
        // false, tournament otherwise.
        manager.FindChild("Client").GetComponent<GameClient>().enabled = !tournament;
        manager.FindChild("Server").GetComponent<GameServer>().enabled = !tournament;
        manager.FindChild("Client").GetComponent<TournamentClient>().enabled = tournament;
        manager.FindChild("Server").GetComponent<TournamentServer>().enabled = tournament;

        var screen = Make("ConnectingScreen");
        screen.AddComponent<NetworkView>();
        Label("RandomFacts", Make("BackgroundImage", Make("Canvas", screen.transform).transform).transform);
        var slots = new Transform[2];
        for (int p = 0; p < 2; p++)
        {
            // Both player slots start hidden. Each has name and Status labels and an Image that
            // cycles 24 Loading sprites at interval 5, with Ready as its still sprite.
            var slot = Make("Player" + (p + 1), screen.transform, false);
            Label("name", slot.transform);
            Label("Status", slot.transform);
            var image = Make("Image", slot.transform);
            image.AddComponent<Image>();
            var anim = image.AddComponent<animate>();
            anim.mySprites = Sprites("Loading", 24);
            anim.staticSprite = new Sprite("Ready");
            anim.interval = 5;
            slots[p] = slot.transform;
        }
        var startBtn = Press("StartBtn", screen.transform);
        // The start button is built disabled and LFNO hidden; the Back button is live from the
        // start.
        startBtn.interactable = false;
        var lfno = Press("LFNO", screen.transform);
        lfno.gameObject.SetActive(false);
        var back = Press("Back", screen.transform);
        var info = Make("Info", screen.transform);
        info.AddComponent<Text>();
        info.AddComponent<InfoScreen>();
        var loading = Make("LoadingImage", screen.transform);
        loading.AddComponent<Image>();
        var rotate = loading.AddComponent<RotateSelector>();
        rotate.selectors = Sprites("Selector", 24);
        rotate.interval = 5;

        // Board is the root of the grid, the players and Forfeit, so the paths are Board/Grid/3x5,
        // Board/Player1/Piece0 and Board/Forfeit.
        var boardGo = Make("Board");
        boardGo.AddComponent<NetworkView>();
        var board = boardGo.AddComponent<OnlineBoard>();
        board.TournamentMode = tournament;
        var grid = Make("Grid", boardGo.transform);
        grid.AddComponent<NetworkView>();
        grid.AddComponent<OnlineGrid>().TileMaterials = Materials("TileClosed", "TileOpen", "TileHover");
        Tiles<OnlineTile>(grid.transform, true);
        var players = new Transform[2];
        for (int p = 0; p < 2; p++)
        {
            var go = Make("Player" + (p + 1), boardGo.transform);
            go.AddComponent<NetworkView>();
            var player = go.AddComponent<OnlinePlayer>();
            // Player1 is the server's player.
            player.IsServerPlayer = p == 0;
            var layout = p == 0 ? Layout1 : Layout2;
            for (int i = 0; i < layout.Length; i++)
            {
                var piece = Piece(go.transform, i, layout[i][0], layout[i][1], i == layout.Length - 1);
                piece.AddComponent<NetworkView>();
                piece.AddComponent<OnlineGamePiece>().myPosition = new Vector2(layout[i][0], layout[i][1]);
                player.Pieces.Add(piece.transform);
            }
            players[p] = go.transform;
        }
        Press("Forfeit", boardGo.transform, board.ThrowGame);

        var textGo = Make("TextObject");
        textGo.AddComponent<NetworkView>();
        textGo.AddComponent<BoxCollider>();
        var text = textGo.AddComponent<OnlineTextScript>();
        text.Timer = 2;
        text.Images = Sprites("Message", 3);
        var textCanvas = Make("Canvas", textGo.transform, false);
        Label("Text", textCanvas.transform);
        Make("Image", textCanvas.transform).AddComponent<Image>();

        var face = Make("OnlineInterface");
        // The interface canvas starts hidden. Each player slot has a Text and a Piece with a
        // renderer.
        var faceCanvas = Make("Canvas", face.transform, false);
        for (int p = 1; p <= 2; p++)
        {
            var slot = Make("Player" + p, faceCanvas.transform);
            Label("Text", slot.transform);
            Make("Piece", slot.transform).AddComponent<Renderer>();
        }
        var leave = Make("LeaveDialog", face.transform, false);

        // The board's fields are set once the grid, players and text object all exist.
        board.Grid = grid.transform;
        board.Player1 = players[0];
        board.Player2 = players[1];
        board.TextObject = textGo.transform;

        // The two screens and interfaces name their fields and buttons' methods alike.
        MonoBehaviour cs = tournament ? screen.AddComponent<TournamentConnectionScreen>() : screen.AddComponent<ConnectionScreen>();
        MonoBehaviour oi = tournament ? face.AddComponent<TournamentInterface>() : face.AddComponent<OnlineInterface>();
        // values and names pair up by index. Each name must be a public field of the chosen screen
        // class, since GetField looks it up by name.
        var values = new object[] { slots[0], slots[1], startBtn.transform, lfno.transform, info.transform, loading.transform, face.transform };
        var names = new[] { "Player1", "Player2", "StartBtn", "LFNO", "Info", "LoadingImage", "OnlineInterface" };
        for (int i = 0; i < names.Length; i++) cs.GetType().GetField(names[i]).SetValue(cs, values[i]);
        oi.GetType().GetField("LeaveDialog").SetValue(oi, leave.transform);
        // cs and oi are typed only as MonoBehaviour, so their methods are called by name through
        // Engine.Send. Listeners run in the order added, so StartBtn sends PlayerReady before
        // InitializePlayer.
        startBtn.onClick.AddListener(() => Engine.Send(cs, "PlayerReady"));
        lfno.onClick.AddListener(() => Engine.Send(cs, "LFNOCalled"));
        back.onClick.AddListener(() => Engine.Send(cs, "BackButtonCalled"));
        Press("Leave", leave.transform, () => Engine.Send(oi, "LeaveGame"));
        Press("NewGame", leave.transform, () => Engine.Send(oi, "NewGame"));
        Press("Close", leave.transform, () => Engine.Send(oi, "CloseLeaveDialog"));
        // Nothing in the code starts a player: the start button does.
        startBtn.onClick.AddListener(board.InitializePlayer);
    }
}
