// Stand-in for the game (not served): things and their comps, a map of spawned things and pawns,
// graphics that record what they draw, bills, gizmos and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public struct Rot4
    {
        private static readonly string[] Names = { "north", "east", "south", "west" };
        private readonly int index;

        private Rot4(int index)
        {
            this.index = index;
        }

        public static IEnumerable<Rot4> All => Enumerable.Range(0, 4).Select(i => new Rot4(i));

        public override string ToString() => Names[index];
    }

    public class Thing
    {
        public ThingDef def;
        public int stackCount = 1;

        public Map Map { get; internal set; }
        public bool Destroyed { get; set; }
        public bool Spawned => Map != null && !Destroyed;
        public Rot4 Rotation { get; set; }
        public Vector3 DrawPos { get; set; }

        public virtual Graphic Graphic => def?.graphicData?.Graphic;

        /// <summary>
        /// flip is ignored here, so nothing is drawn mirrored, unlike the game's DrawAt.
        /// </summary>
        protected virtual void DrawAt(Vector3 drawLoc, bool flip = false) => Graphic?.Draw(drawLoc, Rotation, this);

        /// <summary>What the renderer calls each frame for this thing.</summary>
        public void DrawNowAt(Vector3 drawLoc, bool flip = false) => DrawAt(drawLoc, flip);

        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield break;
        }
    }

    public class ThingWithComps : Thing
    {
        public readonly List<ThingComp> comps = new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public override IEnumerable<Gizmo> GetGizmos() => comps.SelectMany(comp => comp.CompGetGizmosExtra());
    }

    public class Building : ThingWithComps
    {
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            yield break;
        }
    }

    public static class ThingMaker
    {
        /// <summary>Creates the def's thingClass with one comp for each entry of its comps list.</summary>
        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            if (thing is ThingWithComps withComps)
            {
                foreach (CompProperties props in def.comps)
                {
                    ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
            }
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, Map map)
        {
            thing.Map = map;
            // Every spawned pawn counts as a free colonist, whatever its faction, and no cell is
            // taken, unlike the game's GenSpawn.Spawn.
            if (thing is Pawn pawn) map.mapPawns.FreeColonistsSpawned.Add(pawn);
            else map.listerThings.Add(thing);
            return thing;
        }
    }

    public sealed class Map
    {
        public readonly ListerThings listerThings = new ListerThings();
        public readonly MapPawns mapPawns = new MapPawns();
    }

    public sealed class ListerThings
    {
        private readonly Dictionary<ThingDef, List<Thing>> byDef = new Dictionary<ThingDef, List<Thing>>();

        public List<Thing> ThingsOfDef(ThingDef def) => byDef.TryGetValue(def, out List<Thing> things) ? things : new List<Thing>();

        internal void Add(Thing thing)
        {
            if (!byDef.ContainsKey(thing.def)) byDef[thing.def] = new List<Thing>();
            byDef[thing.def].Add(thing);
        }
    }

    public sealed class MapPawns
    {
        public List<Pawn> FreeColonistsSpawned { get; } = new List<Pawn>();
    }

    public class Pawn : ThingWithComps
    {
        public readonly string nameShort;
        public Pawn_HealthTracker health = new Pawn_HealthTracker();

        public Pawn(string nameShort)
        {
            this.nameShort = nameShort;
        }

        public string LabelShortCap => nameShort.CapitalizeFirst();
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();
    }

    public class HediffSet
    {
        /// <summary>
        /// Holds HediffDefs rather than the Hediff instances the game keeps, so HasHediff compares
        /// defs directly.
        /// </summary>
        public readonly List<HediffDef> hediffs = new List<HediffDef>();

        public bool HasHediff(HediffDef def) => hediffs.Contains(def);
    }

    /// <summary>
    /// A graphic knows its texture path; drawing records which texture was drawn where, facing
    /// which way, in Drawn.
    /// </summary>
    public class Graphic
    {
        public static readonly List<string> Drawn = new List<string>();
        public string path;

        public virtual string TexPathFor(Rot4 rot) => path;

        /// <summary>
        /// Adds a text line to Drawn instead of rendering a mesh.
        /// </summary>
        public void Draw(Vector3 loc, Rot4 rot, Thing thing) => Drawn.Add($"{TexPathFor(rot)} at {loc} facing {rot}");
    }

    public class Graphic_Multi : Graphic
    {
        /// <summary>
        /// Each facing needs its own texture file here, whereas the game's Graphic_Multi can mirror
        /// the _east texture when no _west one exists.
        /// </summary>
        public override string TexPathFor(Rot4 rot) => path + "_" + rot;
    }

    public static class GraphicDatabase
    {
        private static readonly Dictionary<string, Graphic> graphics = new Dictionary<string, Graphic>();

        public static T Get<T>(string path, Shader shader, Vector2 drawSize, Color color) where T : Graphic
            => (T)Get(typeof(T), path, shader, drawSize, color);

        /// <summary>Reports every texture the graphic needs that no Textures/ folder holds.</summary>
        public static Graphic Get(Type graphicClass, string path, Shader shader, Vector2 drawSize, Color color)
        {
            string key = graphicClass.Name + ":" + path;
            if (graphics.TryGetValue(key, out Graphic graphic)) return graphic;
            graphic = (Graphic)Activator.CreateInstance(graphicClass);
            graphic.path = path;
            List<string> missing = Rot4.All.Select(graphic.TexPathFor).Distinct()
                .Where(texPath => ContentFinder<Texture2D>.Get(texPath, false) == null).ToList();
            if (missing.Count > 0) Log.Error($"{graphicClass.Name} {path} is missing textures: {string.Join(", ", missing)}");
            graphics[key] = graphic;
            return graphic;
        }
    }

    public static class ShaderDatabase
    {
        public static readonly Shader Transparent = new Shader("Transparent");
    }

    public class Bill
    {
        public readonly RecipeDef recipe;

        public Bill(RecipeDef recipe)
        {
            this.recipe = recipe;
        }

        public Pawn PawnRestriction { get; private set; }

        public void SetPawnRestriction(Pawn pawn) => PawnRestriction = pawn;
    }

    public class Bill_Production : Bill
    {
        public BillRepeatModeDef repeatMode;
        public int repeatCount;

        public Bill_Production(RecipeDef recipe) : base(recipe)
        {
        }
    }

    public class BillStack
    {
        public List<Bill> Bills { get; } = new List<Bill>();

        public void AddBill(Bill bill) => Bills.Add(bill);
    }

    public abstract class Gizmo
    {
    }

    public class Command_Action : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture2D icon;
        public Action action;

        /// <summary>What the gizmo bar calls when the command is clicked.</summary>
        public void ProcessInput() => action();
    }

    public static class Messages
    {
        public static readonly List<string> Posted = new List<string>();

        public static void Message(string text, Thing lookTarget, MessageTypeDef def, bool historical = true)
        {
            // lookTarget, def and historical are ignored; the text is only kept and printed rather
            // than shown on screen.
            Posted.Add(text);
            Console.WriteLine("[message] " + text);
        }
    }
}
