// Does the game's part so the mod can be tried from typed commands: loads the stand-in data and
// the mod's folder, spawns the gestator on a map and runs one command a line from standard input.
using System.Globalization;
using RimWorld;
using UnityEngine;
using Verse;

/// <summary>
/// Holds the map, the spawned gestator and LastFrame, the elements of the last printed frame;
/// "click" searches only LastFrame, so it sees what the last "frame", "click" or "type" printed.
/// </summary>
public sealed class Host
{
    public readonly Map Map = new Map();
    public readonly Building_MechGestator Gestator;
    public List<DrawnElement> LastFrame = new List<DrawnElement>();

    /// <summary>Loads root/stubs and the mod folder root, then spawns a powered, switched-on gestator.</summary>
    public Host(string root)
    {
        // The stubs folder and the mod folder are read in one load, so the mod's Defs can name
        // stub Defs. The window stack and posted messages are then reset, so a new host starts
        // with no windows and no messages.
        LoadedModManager.LoadMods(Path.Combine(root, "stubs"), root);
        Find.WindowStack = new WindowStack();
        Messages.Posted.Clear();
        // Needs a MaidGestator ThingDef whose thingClass is Building_MechGestator or derives from
        // it. The gestator's comps come from that def's comps list, and "power" and "switch" rely
        // on them.
        Gestator = (Building_MechGestator)GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamedSilentFail("MaidGestator")), Map);
    }

    public static void Main()
    {
        Host host = new Host(FindRoot());
        string? line;
        // Stops at end of input or at a line that is "quit" once trimmed; every other line is
        // echoed before it runs.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            host.Run(line);
        }
    }

    /// <summary>The folder that holds About/About.xml, searched upward from the program.</summary>
    public static string FindRoot()
    {
        // Climbs from the program's folder through each parent. When no ancestor holds
        // About/About.xml, the current directory is used.
        DirectoryInfo? dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "About", "About.xml"))) dir = dir.Parent;
        return dir?.FullName ?? Directory.GetCurrentDirectory();
    }

    /// <summary>Runs one command; each stands for a second of play, so 60 frames pass first.</summary>
    public void Run(string line)
    {
        // "gizmo  Switch   on" gives rest "Switch on": runs of spaces collapse, so labels are
        // matched with single spaces.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = string.Join(' ', words.Skip(1));
        // The clock moves before the command is matched, so unknown commands and failed guards
        // still take 60 frames; only a blank line takes none.
        Time.frameCount += 60;
        switch (words[0])
        {
            case "colonist" when words.Length >= 2:
                Pawn pawn = new Pawn(words[1]);
                if (words.Length > 2 && words[2] == "mechlink")
                    pawn.health.hediffSet.hediffs.Add(DefDatabase<HediffDef>.GetNamedSilentFail("MechlinkImplant"));
                GenSpawn.Spawn(pawn, Map);
                break;
            // A count that is not a whole number fails the guard and is reported as an unknown
            // command.
            case "spawn" when words.Length == 3 && int.TryParse(words[2], out int count):
                ThingDef? def = DefDatabase<ThingDef>.GetNamedSilentFail(words[1]);
                if (def == null) Console.WriteLine("no such thing: " + words[1]);
                else GenSpawn.Spawn(ThingMaker.MakeThing(def), Map).stackCount = count;
                break;
            case "research" when words.Length == 2:
                ResearchProjectDef? project = DefDatabase<ResearchProjectDef>.GetNamedSilentFail(words[1]);
                if (project == null) Console.WriteLine("no such research: " + words[1]);
                else project.IsFinished = true;
                break;
            case "power" when rest is "on" or "off":
                Gestator.GetComp<CompPowerTrader>().PowerOn = rest == "on";
                break;
            case "switch" when rest is "on" or "off":
                Gestator.GetComp<CompFlickable>().SwitchIsOn = rest == "on";
                break;
            case "draw":
                Graphic.Drawn.Clear();
                Gestator.DrawNowAt(Gestator.DrawPos);
                Graphic.Drawn.ForEach(Console.WriteLine);
                break;
            case "gizmos":
                foreach (Command_Action command in Gestator.GetGizmos().OfType<Command_Action>())
                    Console.WriteLine($"gizmo \"{command.defaultLabel}\": {command.defaultDesc}");
                break;
            case "gizmo" when words.Length >= 2:
                Command_Action? gizmo = Gestator.GetGizmos().OfType<Command_Action>().FirstOrDefault(command => command.defaultLabel == rest);
                if (gizmo == null) Console.WriteLine("no such gizmo: " + rest);
                else gizmo.ProcessInput();
                break;
            case "frame":
                PrintFrame();
                break;
            case "click" when words.Length >= 2:
                int number = 1;
                // A trailing whole number picks the nth element with that text, so "click Order 2"
                // clicks the second "Order". A label that ends in a number needs an index after
                // it, as in "click Slot 3 1".
                if (words.Length > 2 && int.TryParse(words[^1], out number)) rest = string.Join(' ', words.Skip(1).SkipLast(1));
                // Elements sort by their window's place in the stack, topmost first. The sort is
                // stable, so draw order within a window is kept. An element whose window is no
                // longer open gets index -1 and sorts last.
                DrawnElement? target = LastFrame.OrderByDescending(element => Find.WindowStack.Windows.FindIndex(window => window.GetType().Name == element.Window))
                    .Where(element => element.Text == rest).Skip(number - 1).FirstOrDefault();
                if (target == null)
                {
                    Console.WriteLine("nothing drawn as: " + rest);
                    break;
                }
                // Clicks the rect's centre: a rect at 100, 200 sized 80 by 30 is clicked at 140,
                // 215.
                UI.Click(new Vector2(target.Rect.x + target.Rect.width / 2f, target.Rect.y + target.Rect.height / 2f));
                TakeInputAndPrintFrame();
                break;
            case "type":
                UI.Type(rest);
                TakeInputAndPrintFrame();
                break;
            case "bills":
                foreach (Bill bill in Gestator.BillStack.Bills)
                {
                    Bill_Production? production = bill as Bill_Production;
                    // A bill that is not a Bill_Production shows repeat "none" and nothing after
                    // the x.
                    Console.WriteLine($"bill \"{bill.recipe.label}\" repeat {production?.repeatMode?.defName ?? "none"} x{production?.repeatCount} pawn {bill.PawnRestriction?.LabelShortCap ?? "any"}");
                }
                if (Gestator.BillStack.Bills.Count == 0) Console.WriteLine("no bills");
                break;
            default:
                Console.WriteLine("unknown command: " + line.Trim());
                break;
        }
    }

    /// <summary>The frame that takes the pending input, then the next one, which shows its result.</summary>
    private void TakeInputAndPrintFrame()
    {
        // This frame's elements are dropped, so LastFrame holds those of the frame after it.
        UI.DrawFrame();
        Time.frameCount++;
        PrintFrame();
    }

    private void PrintFrame()
    {
        LastFrame = UI.DrawFrame();
        Console.WriteLine($"frame {Time.frameCount.ToString(CultureInfo.InvariantCulture)}: {Find.WindowStack.Windows.Count} window(s)");
        LastFrame.ForEach(Console.WriteLine);
    }
}
