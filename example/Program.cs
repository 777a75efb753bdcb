// The start: does the host's part. It loads the mod's plugins as BepInEx does, sets up the game's
// scene with its main camera, then runs one command a line from a file or standard input, printing
// what each did and every log line. Commands:
//   cards | spawn X Y | pick ID TITLE | remove ID TITLE | shoot ID TARGET-ID | shoot ID X Y | block ID
//   jump ID | land ID | move ID X Y | damage ID AMOUNT | round | battle on|off | scene | online on|off
//   wait SECONDS | show ID | find NAME | camera
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Commands look up the game's managers through their static instance fields, so the constructor
/// must finish before Run is used: it resets the engine and creates those managers.
/// </summary>
public class Host
{
    private readonly TextWriter output;
    /// <summary>
    /// Loaded by assembly name when a Host is created, before the constructor body runs. The same
    /// Assembly object is used to find plugin classes, and again in Show to pick out components
    /// whose types come from it.
    /// </summary>
    private readonly Assembly modAssembly = Assembly.Load(new AssemblyName("TeldaRa"));

    public Host(TextWriter output)
    {
        this.output = output;
        // The reset comes before any object is made, and Photon starts disconnected, so commands
        // see an offline game until "online on".
        Engine.Reset();
        PhotonNetwork.IsConnected = false;
        // Plain Log messages print as they are, and other types get their LogType name first, so a
        // warning "x" prints as "Warning: x" between the echoes of the commands it happened under.
        Application.logMessageReceived += (message, stack, type) => output.WriteLine(type == LogType.Log ? message : type + ": " + message);

        // The three managers share one object, and commands reach them through their instance
        // fields rather than through this local.
        var game = new GameObject("Game");
        game.AddComponent<GameManager>();
        game.AddComponent<PlayerManager>();
        game.AddComponent<CardChoice>();
        // Created before the plugins are added, so a camera already exists when they wake.
        new GameObject("Main Camera").AddComponent<Camera>();

        // BepInEx adds every [BepInPlugin] class of a plugin assembly to its manager object, which wakes it.
        var manager = new GameObject("BepInEx_Manager");
        foreach (var type in modAssembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            manager.AddComponent(type);
        // Flushed once here and again after every command in Run, so start-up gets the same
        // handling as a command.
        Engine.Flush();
    }

    /// <summary>
    /// Reads until ReadLine returns null at the end of input. Run catches only CommandError, so a
    /// bad command is reported and the next line still runs, while any other exception leaves
    /// RunAll.
    /// </summary>
    public void RunAll(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null) Run(line);
    }

    public void Run(string line)
    {
        line = line.Trim();
        // After trimming, blank lines and lines starting with # are skipped with no echo, so "   #
        // setup" prints nothing.
        if (line.Length == 0 || line.StartsWith("#")) return;
        output.WriteLine("> " + line);
        // The trimmed line is non-empty and starts with a non-space, so the split always yields
        // a[0]. Runs of spaces collapse, so "spawn  1   2" gives three tokens.
        try { Execute(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); }
        catch (CommandError e) { output.WriteLine("error: " + e.Message); }
        // Flush runs after a failed command too.
        Engine.Flush();
    }

    /// <summary>
    /// Thrown for mistakes in a command line; Run prints the message after "error: " and carries
    /// on.
    /// </summary>
    private class CommandError : Exception { public CommandError(string message) : base(message) { } }

    /// <summary>
    /// Every case validates its tokens before it changes any state, so a rejected command changes
    /// nothing. Commands that never check their count, such as cards, round, scene and camera,
    /// ignore extra tokens.
    /// </summary>
    private void Execute(string[] a)
    {
        switch (a[0])
        {
            case "cards":
                foreach (var card in CardChoice.instance.cards) output.WriteLine(Describe(card));
                break;
            case "spawn":
                Args(a, 3);
                // The typed X and Y become the spawn point, with z fixed at 0.
                var spawned = PlayerManager.instance.SpawnPlayer(new Vector3(Number(a[1]), Number(a[2]), 0f));
                output.WriteLine("spawned player " + spawned.playerID + " at " + (Vector2)spawned.transform.position);
                break;
            case "pick":
            case "remove":
                // Pick and remove need an ID and at least one title word. The remaining tokens are
                // joined with single spaces, so "pick 0 big   chungus" looks up "big chungus".
                if (a.Length < 3) throw new CommandError("usage: " + a[0] + " ID TITLE");
                var player = PlayerById(a[1]);
                var info = CardByTitle(string.Join(" ", a.Skip(2)));
                var apply = info.GetComponent<ApplyCardStats>();
                // Picking does not check the cards already held, so the same card can be picked
                // more than once; removing first requires the card in currentCards.
                if (a[0] == "pick") apply.Pick(player);
                else if (!player.data.currentCards.Contains(info)) throw new CommandError("player " + a[1] + " has no " + info.cardName);
                else apply.Remove(player);
                // The printed title is the card's own cardName, not the casing that was typed.
                output.WriteLine("player " + a[1] + (a[0] == "pick" ? " picked " : " removed ") + info.cardName);
                break;
            case "shoot":
                // Three tokens mean a target player, and any other count must be exactly four for
                // a point: "shoot 0 1" aims at player 1, "shoot 0 3 4" at (3, 4).
                if (a.Length == 3) Shoot(PlayerById(a[1]), PlayerById(a[2]));
                else { Args(a, 4); Shoot(PlayerById(a[1]), new Vector2(Number(a[2]), Number(a[3]))); }
                break;
            case "block":
                Args(a, 2);
                output.WriteLine("player " + a[1] + (PlayerById(a[1]).data.input.Block() ? " blocked" : " did not block"));
                break;
            case "jump":
                Args(a, 2);
                output.WriteLine("player " + a[1] + (PlayerById(a[1]).data.input.Jump() ? " jumped" : " did not jump"));
                break;
            case "land":
                Args(a, 2);
                var lander = PlayerById(a[1]);
                // Grounded state and zero velocity are set directly on the player, without going
                // through its input.
                lander.data.isGrounded = true;
                lander.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                output.WriteLine("player " + a[1] + " landed");
                break;
            case "move":
                Args(a, 4);
                var to = new Vector3(Number(a[2]), Number(a[3]), 0f);
                output.WriteLine("player " + a[1] + (PlayerById(a[1]).data.input.Move(to) ? " moved to " + (Vector2)to : " did not move"));
                break;
            case "damage":
                Args(a, 3);
                var hurt = PlayerById(a[1]);
                // The amount becomes an upward damage vector at the player's own position, so
                // "damage 1 25" passes (0, 25).
                hurt.data.healthHandler.CallTakeDamage(Vector2.up * Number(a[2]), hurt.transform.position);
                output.WriteLine("player " + a[1] + " health " + Health(hurt.data));
                break;
            case "round":
                foreach (var p in PlayerManager.instance.players) p.data.healthHandler.Revive();
                output.WriteLine("new round: every player revived");
                break;
            case "battle":
                // OnOff validates before the assignment, so the a[1] printed below is always "on"
                // or "off".
                GameManager.instance.battleOngoing = OnOff(a);
                output.WriteLine("battle " + a[1]);
                break;
            case "online":
                PhotonNetwork.IsConnected = OnOff(a);
                output.WriteLine("online " + a[1]);
                break;
            case "scene":
                SceneManager.LoadScene("Map");
                output.WriteLine("new map loaded");
                break;
            case "wait":
                Args(a, 2);
                // Seconds become a step count rounded to the nearest integer. With a frame time of
                // 0.02, "wait 0.5" runs 25 steps; zero or negative input runs none.
                int frames = (int)Math.Round(Number(a[1]) / Engine.FrameTime);
                for (int i = 0; i < frames; i++) Engine.Step();
                output.WriteLine("waited " + a[1] + " s");
                break;
            case "show":
                Args(a, 2);
                Show(PlayerById(a[1]));
                break;
            case "find":
                if (a.Length < 2) throw new CommandError("usage: find NAME");
                var name = string.Join(" ", a.Skip(1));
                // FindObjectsOfTypeAll also returns inactive objects, so the activeInHierarchy
                // test keeps only live ones; the name must match exactly, case included.
                var found = Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.name == name && g.activeInHierarchy).ToList();
                // Positions are listed only for one to five matches; zero or more than five print
                // just the count and the name.
                output.WriteLine(found.Count + " " + name + (found.Count == 0 || found.Count > 5 ? "" : " at " + string.Join(" ", found.Select(g => (Vector2)g.transform.position))));
                break;
            case "camera":
                // Prints the camera's z angle in degrees with at most two decimals, such as 180
                // when it is upside down.
                output.WriteLine("camera rotation z " + Camera.main.transform.eulerAngles.z.ToString("0.##", CultureInfo.InvariantCulture));
                break;
            default:
                throw new CommandError("unknown command '" + a[0] + "'");
        }
    }

    /// <summary>
    /// at is either a Player or a boxed Vector2. "as Player" gives null for a point, so the Unity
    /// object test takes the unboxing branch, and the Player or null is handed on to the input's
    /// Shoot.
    /// </summary>
    private void Shoot(Player shooter, object at)
    {
        var target = at as Player;
        var point = target ? (Vector2)target.transform.position : (Vector2)at;
        var bullet = shooter.data.input.Shoot(point, target);
        var what = target ? "player " + target.playerID : "the wall at " + point;
        output.WriteLine(bullet ? "player " + shooter.playerID + " shot at " + what : "player " + shooter.playerID + " could not shoot");
    }

    private static void Args(string[] a, int count)
    {
        // count includes the command itself, so Args(a, 3) for spawn prints "'spawn' takes 2
        // arguments", and a count of 2 gives the singular "argument".
        if (a.Length != count) throw new CommandError("'" + a[0] + "' takes " + (count - 1) + " argument" + (count == 2 ? "" : "s"));
    }

    private static float Number(string s)
    {
        float f;
        // Invariant culture with NumberStyles.Float accepts "1.5", "-2" and "3e2" but rejects
        // "1,5".
        if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) throw new CommandError("not a number: " + s);
        return f;
    }

    private static bool OnOff(string[] a)
    {
        // Only the exact lowercase words are accepted.
        if (a.Length != 2 || (a[1] != "on" && a[1] != "off")) throw new CommandError("usage: " + a[0] + " on|off");
        return a[1] == "on";
    }

    private static Player PlayerById(string id)
    {
        // Compares against the ID's string form, so "01" does not find player 1; the first match
        // wins.
        var player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID.ToString() == id);
        if (player == null) throw new CommandError("no player " + id);
        return player;
    }

    private static CardInfo CardByTitle(string title)
    {
        // Titles are compared ordinally while ignoring case, and the first card in the list with
        // that title wins.
        var card = CardChoice.instance.cards.FirstOrDefault(c => string.Equals(c.cardName, title, StringComparison.OrdinalIgnoreCase));
        if (card == null) throw new CommandError("no card titled '" + title + "'");
        return card;
    }

    /// <summary>
    /// Up to three decimals in invariant format, with trailing zeros dropped: 0.33333 prints
    /// "0.333" and 2 prints "2".
    /// </summary>
    private static string F(float f) { return f.ToString("0.###", CultureInfo.InvariantCulture); }
    /// <summary>
    /// Prints as "75/100", or as "0/100 dead" when the player is dead.
    /// </summary>
    private static string Health(CharacterData d) { return F(d.health) + "/" + F(d.maxHealth) + (d.dead ? " dead" : ""); }

    /// <summary>
    /// Builds one line per card with its fields joined by " | ". The art field shows the art
    /// object's name with its sprite's texture size when it has an Image, only the name when it has
    /// none, and "none" when the card has no art.
    /// </summary>
    public static string Describe(CardInfo card)
    {
        // Each stat prints as a sign, its name and its amount, such as "+ Damage +200%".
        var stats = string.Join(", ", card.cardStats.Select(s => (s.positive ? "+ " : "- ") + s.stat + " " + s.amount));
        var image = card.cardArt ? card.cardArt.GetComponent<Image>() : null;
        var art = image ? card.cardArt.name + " " + image.sprite.texture.width + "x" + image.sprite.texture.height
            : card.cardArt ? card.cardArt.name : "none";
        return card.cardName + " | " + card.rarity + " | " + card.colorTheme + " | " + card.cardDestription + " | " + stats + " | art: " + art;
    }

    private void Show(Player p)
    {
        var d = p.data;
        var gun = d.weaponHandler.gun;
        var ammo = gun.GetComponent<GunAmmo>();
        var rb = p.GetComponent<Rigidbody2D>();
        var block = d.block;
        // These behaviours are listed below, split by their enabled flag.
        var parts = new Behaviour[] { d.input, p.GetComponent<PlayerMovement>(), p.GetComponent<PlayerJump>(), d.weaponHandler, block, p.GetComponent<Collider2D>() };
        output.WriteLine("player " + p.playerID + ": health " + Health(d) + ", position " + (Vector2)p.transform.position + ", velocity " + rb.velocity
            + (d.isGrounded ? ", grounded" : ", in the air"));
        output.WriteLine("  gun: damage " + F(gun.damage) + ", attack speed " + F(gun.attackSpeed) + ", reload time " + F(gun.reloadTime)
            + ", knockback " + F(gun.knockback) + ", reflects " + gun.reflects + ", projectile speed " + F(gun.projectielSimulatonSpeed)
            + ", ammo " + ammo.currentAmmo + "/" + ammo.maxAmmo);
        // The three block values print beside the value Cooldown() returns, so the inputs can be
        // checked against the result.
        output.WriteLine("  move speed " + F(d.stats.movementSpeed) + ", lifesteal " + F(d.stats.lifeSteal) + ", block cooldown " + F(block.cooldown)
            + " + " + F(block.cdAdd) + " x " + F(block.cdMultiplier) + " = " + F(block.Cooldown()) + (block.IsBlocking() ? ", blocking" : ""));
        output.WriteLine("  parts on: " + string.Join(" ", parts.Where(b => b.enabled).Select(b => b.GetType().Name))
            + "; off: " + string.Join(" ", parts.Where(b => !b.enabled).Select(b => b.GetType().Name)));
        output.WriteLine("  cards: " + string.Join(", ", d.currentCards.Select(c => c.cardName)));
        // Includes inactive children, and keeps only components whose type comes from the mod
        // assembly loaded above.
        output.WriteLine("  mod components: " + string.Join(" ", p.GetComponentsInChildren<Component>(true).Where(c => c.GetType().Assembly == modAssembly).Select(c => c.GetType().Name)));
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        var host = new Host(Console.Out);
        // Only the first argument is used, as the path of a script, and the file is closed when
        // the run ends; with no arguments, commands come from standard input.
        if (args.Length > 0)
            using (var file = File.OpenText(args[0])) host.RunAll(file);
        else host.RunAll(Console.In);
    }
}
