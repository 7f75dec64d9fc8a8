// The start: plays Unity's part (scenes, the animation event that leaves LoadingScene, frames, input, contacts)
// and prints the screen: the scene, the open dialogs top first and every active Text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Seconds of game time run after the start and after each command, so delayed work has
    /// happened before the screen is printed.
    /// </summary>
    public const float Settle = 0.35f;

    public static void RegisterScenes()
    {
        // Each scene name maps to a JSON file in a Scenes folder beside the executable; LoadScene
        // below needs these entries first.
        foreach (string scene in new[] { "LoadingScene", "GameScene", "MergeScene" })
            Engine.Scenes[scene] = System.IO.Path.Combine(AppContext.BaseDirectory, "Scenes", scene + ".json");
    }

    /// <summary>Loads LoadingScene and fires its animation event OnEnterGameScene, as the loading animation does.</summary>
    public static void Start()
    {
        RegisterScenes();
        // Register, load, run one frame, then find the loader: FindObjectOfType only sees active
        // objects, so the message would fail with a null if the scene were not yet in place.
        SceneManager.LoadScene("LoadingScene");
        Engine.Frame(1f / 30f);
        UnityEngine.Object.FindObjectOfType<LoadingScene>().SendMessage("OnEnterGameScene");
        Engine.Advance(Settle);
    }

    /// <summary>Runs one command line; returns false on quit.</summary>
    public static bool Run(string line)
    {
        // Empty entries are dropped, so repeated spaces between words do no harm; a missing
        // argument throws, which the caller reports.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line runs no time, but the caller still prints the screen.
        if (w.Length == 0) return true;
        switch (w[0]) {
            case "quit":
                return false;
            case "wait":
                // Invariant culture, so "0.5" parses the same whatever the machine's locale; wait
                // returns here and so skips the extra Settle.
                Engine.Advance(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture));
                return true;
            case "click":
                // The optional number picks the nth active instance, counted from 0.
                Click(w[1], w.Length > 2 ? int.Parse(w[2]) : 0);
                break;
            case "tap":
                if (w.Length == 1) {
                    // Without a slot, a single touch begins at the screen centre and one frame
                    // runs.
                    Input.AddTouch(new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2), TouchPhase.Began);
                    Engine.Frame(1f / 30f);
                } else {
                    // Press and release on the same slot, each in its own frame.
                    Mouse(true, SlotPosition(w[1]));
                    Mouse(false, SlotPosition(w[1]));
                }
                break;
            case "drag":
                // Four frames: press on the source, move to the midpoint, move to the target,
                // release. Slots at x 100 and 300 give a midpoint at x 200.
                Mouse(true, SlotPosition(w[1]));
                Mouse(true, (SlotPosition(w[1]) + SlotPosition(w[2])) / 2);
                Mouse(true, SlotPosition(w[2]));
                Mouse(false, SlotPosition(w[2]));
                break;
            case "key":
                // Whatever follows "key", only Escape is pressed.
                Input.PressKey(KeyCode.Escape);
                Engine.Frame(1f / 30f);
                break;
            case "contact":
                Contact(w[1], w.Length > 2 ? w[2] : "bird");
                break;
            case "swipe":
                Swipe(int.Parse(w[1]), int.Parse(w[2]));
                break;
            case "pause":
            case "resume":
                // One name, two commands: the bool is true for pause and false for resume.
                Engine.Broadcast("OnApplicationPause", w[0] == "pause");
                break;
            case "skipad":
                com.galvitor.onesdk.OneSDKJNIBridge.SkipNextVideo = true;
                break;
            default:
                // Unknown commands run no time and keep the loop going.
                Console.WriteLine("unknown command: " + line);
                return true;
        }
        // Each command except wait, quit and unknown ones then runs Settle seconds more; the loop
        // stops once the game itself has asked to quit.
        Engine.Advance(Settle);
        return !Application.quitRequested;
    }

    /// <summary>
    /// Sets the mouse state and runs one frame so the game's input checks see it before the next
    /// change.
    /// </summary>
    private static void Mouse(bool down, Vector3 position)
    {
        Input.SetMouse(down, position);
        Engine.Frame(1f / 30f);
    }

    /// <summary>A button: calls the public method on the nth active object of the type.</summary>
    public static void Click(string target, int n = 0)
    {
        // Only a Button whose click matches the target can block the call; with no matching button
        // the method is still invoked.
        Button button = Actives(typeof(Button)).Cast<Button>().FirstOrDefault(b => b.click == target);
        if (button != null && !button.interactable) {
            Console.WriteLine("(the button is not interactable)");
            return;
        }
        // The target reads "Type.Method"; a target without a dot throws here when parts[1] is
        // read.
        string[] parts = target.Split('.');
        Type type = Prefabs.FindType(parts[0]);
        // ElementAt throws when there are fewer than n + 1 active instances.
        object component = Actives(type).ElementAt(n);
        MethodInfo method = type.GetMethods().First(m => m.Name == parts[1]);
        // Each parameter gets its default value if it has one, else null; with overloads, the
        // first method of that name found is the one called.
        method.Invoke(component, method.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
    }

    /// <summary>
    /// In Engine.AllLive order, one component per active object (the first of that type on it).
    /// </summary>
    private static IEnumerable<Component> Actives(Type type)
    {
        return Engine.AllLive().Where(g => g.activeInHierarchy).Select(g => g.GetComponent(type)).Where(c => c != null);
    }

    /// <summary>
    /// Throws instead of returning null, so a wrong name ends the command with a readable message.
    /// </summary>
    private static GameObject Find(string name)
    {
        return Engine.AllLive().FirstOrDefault(g => g.activeInHierarchy && g.name == name)
            ?? throw new ArgumentException("no active object named " + name);
    }

    /// <summary>Screen position of merge slot N (from 1) or of the bin.</summary>
    private static Vector3 SlotPosition(string slot)
    {
        MergeScene scene = UnityEngine.Object.FindObjectOfType<MergeScene>();
        if (slot == "bin") return scene.ndDelete.transform.position;
        // Reads the private slotList by reflection; slots are numbered from 1, so "3" is
        // slotList[2], and "bin" gives ndDelete instead.
        var slots = (List<GameObject>)typeof(MergeScene).GetField("slotList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene);
        return slots[int.Parse(slot) - 1].transform.position;
    }

    /// <summary>The physics stand-in's contact of the bird (or an egg or a bullet) with the object named NAME.</summary>
    public static void Contact(string name, string who)
    {
        GameObject other = Find(name);
        Type type = who == "egg" ? typeof(EggComponent) : who == "bullet" ? typeof(BulletComponent) : typeof(BirdComponent);
        // The mover is the last active bird, egg or bullet in AllLive order; with none the command
        // fails.
        GameObject mover = Actives(type).Select(c => c.gameObject).LastOrDefault()
            ?? throw new ArgumentException("no active " + who);
        // Both sides get the contact, as both would from real physics.
        Touch(mover, other);
        Touch(other, mover);
    }

    private static void Touch(GameObject receiver, GameObject other)
    {
        // A BoxCollider2D is added when the other object has no collider, and it stays there
        // afterwards.
        Collider2D collider = other.GetComponent<Collider2D>() ?? other.AddComponent<BoxCollider2D>();
        receiver.SendMessage("OnTriggerEnter2D", collider, SendMessageOptions.DontRequireReceiver);
        // Trigger and collision messages are both sent; DontRequireReceiver keeps either from
        // logging an error when nobody handles it.
        receiver.SendMessage("OnCollisionEnter2D", new Collision2D(collider), SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>A finished drag on the Nth PageView that ends on PAGE.</summary>
    public static void Swipe(int n, int page)
    {
        var view = (PageView)Actives(typeof(PageView)).ElementAt(n);
        ScrollRect scroll = view.GetComponent<ScrollRect>();
        int last = scroll.content.childCount - 1;
        // Pages map evenly onto 0..1: five pages and page 2 give 2 / 4 = 0.5; a single page gives
        // 0.
        scroll.horizontalNormalizedPosition = last > 0 ? (float)page / last : 0;
        // The drag-end handler then settles on the page it finds from that position.
        view.OnEndDrag(new PointerEventData(EventSystem.current));
    }

    public static string Screen()
    {
        var sb = new StringBuilder();
        sb.AppendLine("== " + SceneManager.GetActiveScene().name);
        var dialogs = (List<GameObject>)typeof(DialogManager).GetField("dialogStack", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(UnitySingleton<DialogManager>.Instance);
        // The private dialog stack is reversed so the top dialog comes first; destroyed entries
        // are skipped and "(Clone)" is stripped from names.
        sb.AppendLine("dialogs: " + string.Join(", ", dialogs.Where(d => d != null).Reverse().Select(d => d.name.Replace("(Clone)", ""))));
        MergeCell[] cells = UnityEngine.Object.FindObjectsOfType<MergeCell>();
        // The board line appears only while merge cells are active, ordered by slot id.
        if (cells.Length > 0)
            sb.AppendLine("board: " + string.Join(" | ", cells.OrderBy(c => c.getSlotId()).Select(Cell)));
        // Every active object with non-empty Text, by its full path, newlines flattened so each
        // stays on one line.
        foreach (GameObject go in Engine.AllLive())
            if (go.activeInHierarchy && go.GetComponent<Text>() is Text text && !string.IsNullOrEmpty(text.text))
                sb.AppendLine(Path(go.transform) + ": " + text.text.Replace("\n", " "));
        return sb.ToString();
    }

    private static string Cell(MergeCell cell)
    {
        // Checks run in order lock, gift box, level text, else "-"; slot 4 showing level 3 prints
        // "4:L3".
        string state = cell.ndLock.activeSelf ? "lock" : cell.ndGift.activeSelf ? "box"
            : cell.mergeCellSkinId.activeSelf ? "L" + cell.mergeCellSkinId.GetComponentInChildren<Text>().text : "-";
        return cell.getSlotId() + ":" + state;
    }

    private static string Path(Transform t)
    {
        // Walks up to the root, giving names such as "Canvas/Panel/Label".
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
