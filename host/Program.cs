// The start: does Unity's part (the scene, the frames, the input) for the game's code, on the stand-in engine and back end.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MLab.StandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drives the game from text commands: Main builds one, calls StartBackend before StartScene, then
/// passes each input line to Run and prints the text it returns.
/// </summary>
public class Session
{
    public MLabServer MLab { get; private set; }

    // The back end of every player under `data`, and the device of `player` in its subfolder.
    public void StartBackend(string data, string player)
    {
        // Starts PlayFab on the data folder, which is shared by every player run against it.
        PlayFabServer.Start(data);
        // The title data must hold Settings as a JSON object, or Parse throws before anything else
        // starts.
        var settings = JObject.Parse(PlayFabServer.TitleData["Settings"]);
        // The MLab server keeps its state in mlab.json beside the PlayFab data and takes its key
        // from the settings.
        MLab = new MLabServer(Path.Combine(data, "mlab.json"), (string)settings["MLabKey"]);
        MLab.Start();
        // The started server's address goes back into Settings in compact form, so code that reads
        // the settings later reaches this server.
        settings["MLabBaseUrl"] = MLab.BaseUrl;
        PlayFabServer.TitleData["Settings"] = settings.ToString(Formatting.None);
        // Device files go under players/<player>, so runs with different --player values share
        // back-end data but keep separate devices.
        Application.persistentDataPath = Path.Combine(data, "players", player);
    }

    public void StartScene(bool solo)
    {
        Scene.Build(solo);
        // Runs the engine loop one step so the new scene starts before the first command.
        EngineLoop.Step();
    }

    public string Run(string line)
    {
        // At most three parts, so the last keeps its spaces: "type Login.field John Smith" gives
        // type, Login.field and "John Smith"; a missing argument throws when indexed, and Main
        // reports it.
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank or whitespace-only line does nothing and prints nothing.
        if (words.Length == 0)
            return "";
        switch (words[0])
        {
            case "click":
                Click(words[1], words.Length > 2 ? words[2] : null);
                break;
            case "tap":
                Tap(words[1]);
                break;
            case "drag":
                Drag(words[1], words[2]);
                break;
            case "key": // a key pressed for one frame: `key escape` (the back key)
                // Parsed without regard to case, so "escape" gives KeyCode.Escape.
                Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                break;
            case "type":
                // words[1] is "Type.field", and the type part may carry "#n"; with no text given,
                // the input field is cleared.
                var target = Target(words[1].Split('.')[0]);
                Scene.Field<TMP_InputField>(target, words[1].Split('.')[1]).text = words.Length > 2 ? words[2] : "";
                break;
            case "backend":
                // "backend pvp on|off" toggles PvP; any other "backend x" sets both servers
                // reachable only when x is "on".
                if (words[1] == "pvp")
                    PlayFabServer.SetCanStartPvP(words[2] == "on");
                else
                    PlayFabServer.Reachable = MLab.Reachable = words[1] == "on";
                return "";
            case "photon": // acts as the other client: `photon join`, `photon host`, `photon <event code> [json array]`
                if (words[1] == "join")
                    Photon.Pun.UtilityScripts.PhotonStandIn.JoinOtherPlayer();
                else if (words[1] == "host")
                    Photon.Pun.UtilityScripts.PhotonStandIn.OpenRoomOfOther();
                else
                    Photon.Pun.UtilityScripts.PhotonStandIn.RaiseFromOther(byte.Parse(words[1]), EventContent(words.Length > 2 ? words[2] : null));
                break;
            case "facebook": // the device's stand-in account: `facebook <id> <name> [friend ids, comma-separated]`
                // The rest of the line is the name and then friend lists: "facebook 42 Ann 7,9 11"
                // gives the name Ann and friends 7, 9 and 11; the name can't hold spaces, and with
                // nothing given it is empty and there are no friends.
                var fb = (words.Length > 2 ? words[2] : "").Split(' ');
                Facebook.Unity.FBStandIn.Account = new Facebook.Unity.FBStandIn.Person { Id = words[1], Name = fb[0], PictureUrl = "https://graph.facebook.com/" + words[1] + "/picture", FriendIds = fb.Skip(1).SelectMany(f => f.Split(',')).ToList() };
                return "";
            case "wait":
                // Parsed with the invariant culture, so "0.5" reads the same in every locale.
                EngineLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return "";
            case "show":
                return Show();
            default:
                // An unknown command runs no frames.
                return "unknown command: " + words[0] + "\n";
        }
        // Every command that breaks out of the switch is followed by half a second of engine time,
        // so its effects settle before the next command; backend, facebook, wait and show return
        // without it.
        EngineLoop.Run(0.5f);
        return "";
    }

    // A JSON array as Photon hands it on: string[] (a deck) or object[] of strings and ints.
    static object EventContent(string json)
    {
        // No third word means the event has no content.
        if (json == null)
            return null;
        // Integer tokens become ints and others become strings: ["a","b"] gives string[]
        // {"a","b"}, while ["a",3] gives object[] {"a",3}.
        var items = JArray.Parse(json).Select(v => v.Type == JTokenType.Integer ? (object)(int)v : (string)v).ToArray();
        // An empty array passes All, so it becomes an empty string[].
        return items.All(i => i is string) ? items.Cast<string>().ToArray() : items;
    }

    // `Type.Method` or `Type#n.Method`: the n-th active component of that type (0 first).
    static Component Target(string name)
    {
        var parts = name.Split('#');
        // The type is looked up by its full name in the game's assembly.
        var type = typeof(GameScript).Assembly.GetType(parts[0]) ?? throw new ArgumentException("no type " + parts[0]);
        var all = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().ToList();
        // Without "#n" the first found component is used; an index past the end throws below.
        int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
        if (index >= all.Count)
            throw new ArgumentException("no active " + name);
        return all[index];
    }

    static void Click(string what, string arg)
    {
        // Split at the last dot so the type part may contain "#n"; a name with no dot makes
        // Substring throw.
        int dot = what.LastIndexOf('.');
        string typeName = what.Substring(0, dot), methodName = what.Substring(dot + 1);
        var type = typeof(GameScript).Assembly.GetType(typeName.Split('#')[0]) ?? throw new ArgumentException("no type " + typeName);
        if (!type.IsSubclassOf(typeof(Component)))
            throw new ArgumentException("no button presses " + what);
        // If the named field holds a button, or a GameObject that carries one, that button is
        // clicked instead of a method being called.
        var field = Scene.Field<object>(Target(typeName), methodName);
        if ((field as UnityEngine.UI.Button ?? (field as GameObject)?.GetComponent<UnityEngine.UI.Button>()) is UnityEngine.UI.Button button)
        {
            button.OnPointerClick(null); // a button (or the button of an object) whose listeners the code or the scene adds
            return;
        }
        // A button calls a public instance method of a component in the scene, nothing else.
        var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == methodName && !m.IsSpecialName)
            .OrderBy(m => m.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).FirstOrDefault() ?? throw new ArgumentException("no button presses " + what);
        var parameters = method.GetParameters();
        // Only the first parameter takes the argument, and the rest get their defaults or
        // zero/null: Go(int a, bool b = true) with "3" is called as Go(3, true).
        var args = parameters.Select((p, i) => i == 0 && arg != null ? Convert(arg, p.ParameterType)
            : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
        // The component is looked up again here, by the same name.
        method.Invoke(Target(typeName), args);
    }

    static object Convert(string text, Type type)
    {
        // Enum values by name, case-sensitive; parameters of type object take the raw text, and
        // the rest use invariant-culture conversion, so "1.5" works in every locale.
        if (type.IsEnum)
            return Enum.Parse(type, text);
        if (type == typeof(object))
            return text;
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static Pile PileOf(string name)
    {
        // The name must match a PileType member exactly, and the game must hold that pile, or this
        // throws.
        return SingleScript<GameScript>.I.piles[Enum.Parse<PileType>(name)];
    }

    static Card CardOf(string name)
    {
        // Searches every pile for the card's numeric "suit_rank" name, as Card.Name builds it.
        return SingleScript<GameScript>.I.piles.Values.SelectMany(p => p.GetCardList()).FirstOrDefault(c => c.Name == name)
            ?? throw new ArgumentException("no card " + name);
    }

    // A point on the card's top edge: the part of it that a card above it on a table pile leaves in sight.
    static Vector2 Grip(Card card)
    {
        var t = card.view.transform;
        // 5 units below the top edge, scaled: with a card height of 100 and scale 1, that is 45
        // above the centre.
        return (Vector2)t.position + new Vector2(0, (Scene.CardSize.y / 2 - 5) * t.lossyScale.y);
    }

    static PointerEventData Pointer(Vector2 position, Vector2 delta)
    {
        // The press position equals the current one, so handlers reading either see the same
        // point.
        return new PointerEventData(EventSystem.current) { position = position, pressPosition = position, delta = delta };
    }

    static void Tap(string name)
    {
        if (name == "deck")
        {
            var deck = PileOf("Deck");
            // An empty deck has no card to tap, so its back's TurnDeck is clicked instead.
            if (deck.CardsCount == 0)
            {
                var back = deck.view.backs[PileType.Deck];
                back.GetComponent<TurnDeck>().OnPointerClick(Pointer(back.transform.position, Vector2.zero));
                return;
            }
            // Otherwise "deck" means the top card of the deck.
            name = deck.LastCard.Name;
        }
        var drag = CardOf(name).view.GetComponent<DragCard>();
        // Down and up at the same spot with no movement.
        var e = Pointer(Grip(CardOf(name)), Vector2.zero);
        drag.OnPointerDown(e);
        drag.OnPointerUp(e);
    }

    static void Drag(string name, string pileName)
    {
        var card = CardOf(name);
        var pile = PileOf(pileName);
        var drag = card.view.GetComponent<DragCard>();
        Vector2 from = Grip(card);
        // Aims at the pile's last card, or at the pile itself when it is empty.
        Vector2 to = pile.CardsCount > 0 ? (Vector2)pile.LastCard.view.transform.position : (Vector2)pile.view.transform.position;
        drag.OnPointerDown(Pointer(from, Vector2.zero));
        // One drag event carries the whole move, and the release happens at the target.
        var e = Pointer(to, to - from);
        drag.OnDrag(e);
        drag.OnPointerUp(e);
    }

    static string PathOf(Transform t)
    {
        var names = new System.Collections.Generic.List<string>();
        // The root is left out: Canvas/Panel/Label gives "Panel/Label", and a root alone gives "".
        for (; t != null && t.parent != null; t = t.parent)
            names.Insert(0, t.name);
        return string.Join("/", names);
    }

    /// <summary>
    /// Builds a text snapshot: the screen, the popup, active labels, the network state, sent
    /// events, avatars, the last opened URL, ads, analytics, cities, and the board when a game is
    /// showing.
    /// </summary>
    public static string Show()
    {
        var s = new StringBuilder();
        s.AppendLine("screen: " + (ScreenUI.runtime == null ? "none" : ScreenUI.runtime.GetType().Name));
        // Lists the popup's direct children that are active and carry no text component, as
        // [name].
        s.AppendLine("popup: " + (Popup.CurrentPopup == null ? "none" : Popup.CurrentPopup.GetType().Name + " " + string.Join(" ", Popup.CurrentPopup.GetComponentsInChildren<Transform>()
            .Where(t => t.parent == Popup.CurrentPopup.transform && t.gameObject.activeSelf && t.GetComponent<TMP_Text>() == null).Select(t => "[" + t.name + "]"))));
        foreach (var label in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(l => l.isActiveAndEnabled && !string.IsNullOrEmpty(l.text)))
            s.AppendLine("  " + PathOf(label.transform) + ": " + label.text.Replace("\n", " | "));
        if (PhotonNetwork.connected)
            s.AppendLine("photon: connected, room " + (PhotonNetwork.room == null ? "none" : PhotonNetwork.room.PlayerCount + "/" + PhotonNetwork.room.MaxPlayers));
        if (Photon.Pun.UtilityScripts.PhotonStandIn.Sent.Count > 0)
            s.AppendLine("photon sent: " + string.Join("; ", Photon.Pun.UtilityScripts.PhotonStandIn.Sent.Select(e => (NetworkEventType)e.Key + " " + (e.Value is string[] d ? "deck of " + d.Length : JsonConvert.SerializeObject(e.Value)))));
        foreach (var ava in UnityEngine.Object.FindObjectsOfType<UIAvatar>().Where(a => a.isActiveAndEnabled))
            s.AppendLine("  " + PathOf(ava.transform) + ": avatar " + Scene.Field<UnityEngine.UI.Image>(ava, "avatar").sprite?.name);
        if (Application.OpenedUrls.Count > 0)
            s.AppendLine("opened: " + Application.OpenedUrls.Last());
        if (AppodealController.Exists && AppodealController.I.Shown.Count > 0)
            s.AppendLine("ads shown: " + string.Join(" ", AppodealController.I.Shown));
        if (Firebase.Analytics.FirebaseAnalytics.LoggedEvents.Count > 0)
            s.AppendLine("analytics: " + string.Join(" ", Firebase.Analytics.FirebaseAnalytics.LoggedEvents.Select(e => e.Name)));
        foreach (var city in UnityEngine.Object.FindObjectsOfType<WTCityItem>())
            s.AppendLine($"  city {Scene.Field<TMP_Text>(city, "cityName").text}: " + (Scene.Field<GameObject>(city, "lockObject").activeSelf ? "locked" : "open")
                + ", stars " + Scene.Field<System.Collections.Generic.List<GameObject>>(city, "stars").Count(star => star.activeSelf));
        var game = SingleScript<GameScript>.I;
        // The board is printed only when piles exist and either the game screen is current or the
        // game is solo.
        if (game != null && game.piles.Count > 0 && (ScreenUI.IsCurrent(ScreenType.Game) || game.isSoloGame))
        {
            s.AppendLine($"points: {game.PlayerPoints}  opponent: {game.OpponentPoints}  state: {game.State}");
            // The hint's flight lasts half a second: the hints shown since the last move stand for it.
            foreach (var hint in GameScreenUI.runtime == null ? new System.Collections.Generic.List<HintViewModel>() : Scene.Field<System.Collections.Generic.List<HintViewModel>>(GameScreenUI.runtime, "prevHints"))
                s.AppendLine("hint: " + string.Join(" ", hint.cardNames) + " -> " + hint.targetPile.Type);
            foreach (var pile in game.piles.OrderBy(p => p.Key))
                s.AppendLine($"  {pile.Key,-15} " + string.Join(" ", pile.Value.GetCardList().Select(c => c.IsVisible ? c.Name : "##")));
        }
        return s.ToString();
    }

    public static void Main(string[] args)
    {
        // Defaults to host-data in the current directory and to player1.
        string data = Path.Combine(Environment.CurrentDirectory, "host-data"), player = "player1";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data")
                data = args[++i];
            else if (args[i] == "--player")
                player = args[++i];
        }
        var session = new Session();
        // The full path is taken once, so a relative --data resolves against the starting
        // directory.
        session.StartBackend(Path.GetFullPath(data), player);
        // "three" and "solo" are flags anywhere in the arguments; ThreeCard must be set before the
        // scene is built.
        Scene.ThreeCard = args.Contains("three");
        session.StartScene(args.Contains("solo"));
        string line;
        // Stops at the end of input or when the game asks to quit.
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Echoes each command, so the output reads as a transcript.
            Console.WriteLine("> " + line);
            try
            {
                Console.Write(session.Run(line));
            }
            catch (Exception e)
            {
                // Prefers the inner exception, since method.Invoke wraps the game's exception; an
                // error prints and the loop goes on.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
        // The MLab server is stopped once the input loop ends.
        session.MLab.Stop();
    }
}
