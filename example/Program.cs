// The start: builds the scene as Unity would load it and plays the host's part: it runs frames,
// sets the mouse, sends pointer events through the EventSystems interfaces, delivers contacts with
// SendMessage and clicks buttons. The tests build the same scene through Game.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the scene it builds and the handles that the helpers and tests reach for; building another
/// Game discards this one's scene, because the constructor clears the shared engine state.
/// </summary>
public class Game
{
    public readonly Machine machine;
    public readonly GameObject block;
    public readonly GameObject exit;
    public readonly CursorClick cursorClick;
    public readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    public readonly Dictionary<string, GameObject> buttons = new Dictionary<string, GameObject>();
    /// <summary>
    /// Pairs of (crystal, trigger) that passed a trigger's test at the last Frame; Touch uses it so
    /// that OnTriggerEnter2D goes out once per entry, not on every frame a crystal stays inside.
    /// </summary>
    readonly HashSet<(GameObject, GameObject)> inside = new HashSet<(GameObject, GameObject)>();

    public Game()
    {
        // Must come first: it empties the shared scene, pending destroys, coroutines, mouse state
        // and queued continuations, so nothing from an earlier Game or test leaks into this one.
        Engine.Clear();
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // Block and exit share (0, -4); Frame treats a crystal as inside the exit when its y
        // equals the block's y, so moving one without the other changes that test.
        block = Place("Block", "Block", 0, -4);
        exit = Place("ExitTrigger", "Exit", 0, -4);
        cursorClick = new GameObject("CursorClick").AddComponent<CursorClick>();
        cursorClick.cursor = Place("Cursor", "Cursor", 0, 0);
        cursorClick.radius = 1;
        cursorClick.circle = cursorClick.cursor.GetComponent<CircleCollider2D>();

        // Prefabs stay out of the scene, so they get no Awake, Start or Update and
        // FindObjectsOfType never returns them; only Instantiate's copies are live.
        var steam = Prefab("Steam", 1, 1, c => c.isPar = true);
        var crystal = Prefab("Crystal", 1, 2, c => c.isFireble = c.isFreazable = true);
        var water = Prefab("Water", 1, 2, c => c.isWater = c.isFireble = true);
        // Copies of Water keep pointing at this steam prefab, because Instantiate only remaps
        // references to the copied object and its own components.
        water.GetComponent<CrystalObj>().par = steam;
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.normalBalls = new List<GameObject> { crystal, water };
        manager.rareBalls = new List<GameObject> { Prefab("Fish", 2, 2, c => c.SpecialTag = "Fish") };
        manager.epicBalls = new List<GameObject> { Prefab("Ice", 4, 2, c => c.isFreezed = true) };
        manager.legendaryBalls = new List<GameObject> { Prefab("Lava", 8, 2, c => c.isLaved = true) };

        machine = new GameObject("Machine").AddComponent<Machine>();
        machine.crystals = new List<GameObject> { crystal };
        machine.isRight = true;
        // The tests expect the first drop at x = 3 and the next at x = -3, both at y = 4.
        machine.rightSpawn = Place("RightSpawn", "Untagged", 3, 4).transform;
        machine.leftSpawn = Place("LeftSpawn", "Untagged", -3, 4).transform;
        machine.secondsInterval = 0.5f;
        machine.menu = new GameObject("Menu");
        machine.pointsText = new GameObject("Points").AddComponent<TextMeshProUGUI>();
        machine.ExitTrigger = exit;
        var slots = new SlotCrystal[3];
        // Slots sit at x = -2, 0 and 2 (2 * i - 2) and y = 6, and each is bound to its own add
        // button, add1 to add3.
        for (int i = 0; i < 3; i++)
        {
            slots[i] = Place("Slot" + (i + 1), "Untagged", 2 * i - 2, 6).AddComponent<SlotCrystal>();
            var add = Button("add" + (i + 1));
            add.AddBall = true;
            add.SlotCrystal = slots[i];
        }
        machine.slotCr1 = slots[0];
        machine.slotCr2 = slots[1];
        machine.slotCr3 = slots[2];
        Button("start").StartGame = true;
    }

    /// <summary>
    /// Every placed object gets a CircleCollider2D, which Touch and Land pass as the argument of
    /// OnTriggerEnter2D.
    /// </summary>
    GameObject Place(string name, string tag, float x, float y)
    {
        var place = new GameObject(name) { tag = tag };
        place.transform.position = new Vector3(x, y);
        place.AddComponent<CircleCollider2D>();
        return place;
    }

    /// <summary>
    /// Registers the prefab under its name, replacing any earlier one of that name; price is set
    /// before the callback, so the callback may still change it.
    /// </summary>
    GameObject Prefab(string name, int price, float scale, Action<CrystalObj> set)
    {
        var prefab = prefabs[name] = GameObject.Prefab(name);
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<Rigidbody2D>();
        prefab.AddComponent<CircleCollider2D>();
        prefab.transform.localScale = new Vector3(scale, scale, scale);
        var crystal = prefab.AddComponent<CrystalObj>();
        crystal.price = price;
        set(crystal);
        return prefab;
    }

    ButtonScript Button(string name)
    {
        buttons[name] = new GameObject(name);
        return buttons[name].AddComponent<ButtonScript>();
    }

    /// <summary>
    /// Recomputed on each access, in scene order, so indexes shift as crystals are added or
    /// destroyed; List and Run's crystal numbers use this order.
    /// </summary>
    public CrystalObj[] Crystals => Object.FindObjectsOfType<CrystalObj>();
    public SlotCrystal[] Slots => new[] { machine.slotCr1, machine.slotCr2, machine.slotCr3 };

    // One frame, after the physics that motion would do: crystals at the Block's height enter the
    // active exit, and crystals within the cursor's radius enter its enabled collider.
    public void Frame(float deltaTime = 1 / 60f)
    {
        // Read before Engine.Frame runs this frame's scripts, so the radius test uses where the
        // cursor stood after the previous frame.
        Vector3 at = cursorClick.cursor.transform.position;
        Touch(exit, exit.activeSelf, c => c.y == block.transform.position.y);
        // The test is inclusive: with the cursor at (2, 3) and radius 1, a crystal at (2.6, 3.8)
        // is at sqrt(0.36 + 0.64) = 1 and counts as inside.
        Touch(cursorClick.cursor, cursorClick.circle.enabled, c => Math.Sqrt(Math.Pow(c.x - at.x, 2) + Math.Pow(c.y - at.y, 2)) <= cursorClick.radius);
        Engine.Frame(deltaTime);
    }

    void Touch(GameObject trigger, bool on, Func<Vector3, bool> within)
    {
        // A pair leaves the set when the trigger is off or the test fails, so coming back later
        // sends a fresh message; HashSet.Add returns false for a pair already inside, which
        // suppresses repeats.
        foreach (var crystal in Crystals)
            if (!on || !within(crystal.transform.position))
                inside.Remove((crystal.gameObject, trigger));
            else if (inside.Add((crystal.gameObject, trigger)))
                crystal.gameObject.SendMessage("OnTriggerEnter2D", trigger.GetComponent<Collider2D>());
    }

    /// <summary>
    /// Each loop runs one 1/60 s frame and sleeps 16 ms against the real clock, so engine time only
    /// roughly follows seconds; Frame(deltaTime) advances it exactly.
    /// </summary>
    public void Wait(double seconds)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            Frame();
            Thread.Sleep(16);
        }
    }

    /// <summary>
    /// The ?. makes a crystal with no matching handler ignore the event.
    /// </summary>
    public void PointerDown(CrystalObj crystal) => crystal.GetComponent<IPointerDownHandler>()?.OnPointerDown(new PointerEventData());
    public void PointerClick(CrystalObj crystal) => crystal.GetComponent<IPointerClickHandler>()?.OnPointerClick(new PointerEventData());
    public void PointerMove(CrystalObj crystal) => crystal.GetComponent<IPointerMoveHandler>()?.OnPointerMove(new PointerEventData());

    /// <summary>
    /// Bypasses inside, so each call delivers the block's contact again.
    /// </summary>
    public void Land(CrystalObj crystal)
    {
        crystal.transform.position = block.transform.position;
        crystal.gameObject.SendMessage("OnTriggerEnter2D", block.GetComponent<Collider2D>());
    }

    /// <summary>
    /// Both crystals get the contact, each naming the other.
    /// </summary>
    public void Hit(CrystalObj a, CrystalObj b)
    {
        a.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject });
        b.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject });
    }

    public string Press(string button)
    {
        // Failures come back as text rather than exceptions.
        if (!machine.menu.activeSelf)
            return "the menu is hidden";
        if (!buttons.TryGetValue(button, out var pressed))
            return "no button " + button;
        pressed.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());
        return "";
    }

    public string Status()
    {
        var offers = Slots.Select(s => s.currentBall?.name ?? "-");
        return $"level {machine.level} | points {machine.pointsText.text} | to come {machine.crystalsLeft} | menu {(machine.menu.activeSelf ? "shown" : "hidden")} | offers {string.Join(", ", offers)}";
    }

    string List()
    {
        return string.Join("\n", Crystals.Select((c, i) => $"{i} {c.gameObject.name} at ({c.transform.position.x:0.##}, {c.transform.position.y:0.##}) scale {c.transform.localScale.x:0.###} x{c.multiplier} price {c.price} layer {c.gameObject.layer}"
            + (c.isChecked ? " scored" : "") + (c.isFreezed ? " frozen" : "") + (c.isLaved ? " laved" : "")));
    }

    // Runs one of the example's commands and returns its answer.
    public string Run(string line)
    {
        // Empty entries are dropped, so a blank line yields no words and FirstOrDefault gives
        // null.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Taken before the command runs, so numbers refer to the crystals as they were when it
        // began.
        var crystals = Crystals;
        // A missing argument throws IndexOutOfRangeException (answered as can't read); a
        // non-number or out-of-range index throws KeyNotFoundException (answered as no crystal N).
        CrystalObj At(int i) => int.TryParse(words[i], out int n) && n >= 0 && n < crystals.Length ? crystals[n] : throw new KeyNotFoundException("no crystal " + words[i]);
        try
        {
            switch (words.FirstOrDefault())
            {
                case null: return "";
                case "wait": Wait(double.Parse(words[1])); return "";
                case "mouse": Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2])); return "";
                case "down": Input.mouseHeld = true; return "";
                case "up": Input.mouseHeld = false; return "";
                case "click":
                    var pressed = At(1);
                    PointerDown(pressed);
                    // A frame runs between down and click, and the click goes only to a crystal
                    // still in the scene, since the down event can remove it (in the tests a split
                    // does).
                    Frame();
                    if (Crystals.Contains(pressed))
                        PointerClick(pressed);
                    return "";
                case "move": PointerMove(At(1)); return "";
                case "land": Land(At(1)); return "";
                case "hit": Hit(At(1), At(2)); return "";
                case "press": return Press(words[1]);
                case "list": return List();
                default: return "unknown command: " + line;
            }
        }
        catch (KeyNotFoundException e)
        {
            return e.Message;
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            return "can't read: " + line;
        }
    }
}

public static class Program
{
    public static void Main()
    {
        var game = new Game();
        game.Frame();
        Console.WriteLine(game.Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string answer = game.Run(line);
            if (answer != "")
                Console.WriteLine(answer);
            // Every input line, even an empty one, advances the game by one 1/60 s frame before
            // the status is printed.
            game.Frame();
            Console.WriteLine(game.Status());
        }
    }
}
