// Stand-in for the game (not served): the Def types the mod reads, DefDatabase, and a small
// reflection loader that reads <Defs> XML files from mod folders as the game does at start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string description;

        public TaggedString LabelCap => label.CapitalizeFirst();
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(Thing);
        public GraphicData graphicData;
        public List<CompProperties> comps = new List<CompProperties>();
        public Texture2D uiIcon;
    }

    public class GraphicData
    {
        public string texPath;
        public Type graphicClass = typeof(Graphic);
        public Vector2 drawSize = new Vector2(1f, 1f);

        /// <summary>
        /// Always uses the transparent shader and white, whereas the game's GraphicData takes the
        /// shader and colours from its own fields.
        /// </summary>
        public Graphic Graphic => GraphicDatabase.Get(graphicClass, texPath, ShaderDatabase.Transparent, drawSize, Color.white);

        /// <summary>The icon is the single texture, or the south-facing one of a multi graphic.</summary>
        public string IconPath => typeof(Graphic_Multi).IsAssignableFrom(graphicClass) ? texPath + "_south" : texPath;
    }

    public class RecipeDef : Def
    {
        public List<IngredientCount> ingredients = new List<IngredientCount>();
        public ResearchProjectDef researchPrerequisite;

        /// <summary>
        /// Only the single researchPrerequisite is checked here; the game's AvailableNow also
        /// checks the researchPrerequisites list and other conditions.
        /// </summary>
        public bool AvailableNow => researchPrerequisite == null || researchPrerequisite.IsFinished;

        public Bill MakeNewBill() => new Bill_Production(this);
    }

    public class IngredientCount
    {
        public ThingFilter filter = new ThingFilter();
        public float count = 1f;

        public float GetBaseCount() => count;
    }

    public class ThingFilter
    {
        public List<ThingDef> thingDefs = new List<ThingDef>();

        public IEnumerable<ThingDef> AllowedThingDefs => thingDefs;
    }

    public class WorkTypeDef : Def
    {
        public string labelShort;
    }

    public class HediffDef : Def
    {
    }

    /// <summary>
    /// IsFinished is a plain settable flag here, while in the game it is read-only and follows
    /// research progress.
    /// </summary>
    public class ResearchProjectDef : Def
    {
        /// <summary>Set by the host when the project is finished.</summary>
        public bool IsFinished { get; set; }
    }

    public class MessageTypeDef : Def
    {
    }

    public class BillRepeatModeDef : Def
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static List<T> AllDefsListForReading => defs;

        public static T GetNamedSilentFail(string defName) => defs.Find(def => def.defName == defName);

        public static void Add(T def) => defs.Add(def);

        public static void Clear() => defs.Clear();
    }

    /// <summary>Errors the stand-in reports instead of ignoring: they print and are kept.</summary>
    public static class Log
    {
        public static readonly List<string> Errors = new List<string>();

        public static void Error(string text)
        {
            Errors.Add(text);
            Console.WriteLine("[error] " + text);
        }
    }

    /// <summary>
    /// Loads mod folders as the game does: every DLL under Assemblies/, then every XML file under
    /// Defs/, with Def references resolved once all files are read. Textures/ is searched by
    /// ContentFinder. Loading again first empties the databases it filled.
    /// </summary>
    public static class LoadedModManager
    {
        public static readonly List<string> ModFolders = new List<string>();
        private static readonly HashSet<Type> defTypes = new HashSet<Type>();

        /// <summary>
        /// Reads only Assemblies/ and Defs/. XML patches are not applied, and Name, ParentName and
        /// Abstract attributes are ignored, so there is no def inheritance, unlike the game's mod
        /// loading.
        /// </summary>
        public static void LoadMods(params string[] folders)
        {
            foreach (Type type in defTypes)
                typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Clear").Invoke(null, null);
            Log.Errors.Clear();
            ModFolders.Clear();
            ModFolders.AddRange(folders);
            foreach (string folder in folders.Select(folder => Path.Combine(folder, "Assemblies")).Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(folder, "*.dll"))
                    Assembly.LoadFrom(file);

            DefLoader loader = new DefLoader();
            foreach (string folder in folders.Select(folder => Path.Combine(folder, "Defs")).Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.Ordinal))
                    loader.ReadFile(file);
            loader.Resolve();

            foreach (Def def in loader.Defs)
            {
                defTypes.Add(def.GetType());
                typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });
                if (def is ThingDef thingDef && thingDef.graphicData != null)
                    thingDef.uiIcon = ContentFinder<Texture2D>.Get(thingDef.graphicData.IconPath);
            }
        }
    }

    internal sealed class DefLoader
    {
        public readonly List<Def> Defs = new List<Def>();
        private readonly List<Action> resolvers = new List<Action>();
        private string file;

        public void ReadFile(string path)
        {
            file = path;
            foreach (XElement element in XDocument.Load(path).Root.Elements())
            {
                Type type = FindType(element.Name.LocalName);
                if (type == null || !typeof(Def).IsAssignableFrom(type))
                {
                    Log.Error($"{file}: unknown Def type <{element.Name.LocalName}>");
                    continue;
                }
                Def def = (Def)Activator.CreateInstance(type);
                Fill(def, element);
                Defs.Add(def);
            }
        }

        public void Resolve()
        {
            foreach (Action resolve in resolvers) resolve();
            resolvers.Clear();
        }

        private void Fill(object target, XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                FieldInfo field = target.GetType().GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (field == null)
                {
                    Log.Error($"{file}: {target.GetType().Name} has no field <{child.Name.LocalName}>");
                    continue;
                }
                field.SetValue(target, Parse(field.FieldType, child, value => field.SetValue(target, value)));
            }
        }

        /// <summary>
        /// Reads one element as the given type. A Def reference reads as null now and is set
        /// through setLater once every file is read.
        /// </summary>
        private object Parse(Type type, XElement element, Action<object> setLater)
        {
            string className = (string)element.Attribute("Class");
            if (className != null)
            {
                type = FindType(className);
                if (type == null)
                {
                    Log.Error($"{file}: unknown Class=\"{className}\"");
                    return null;
                }
            }
            string text = element.Value.Trim();
            if (type == typeof(string)) return element.Value;
            if (typeof(Def).IsAssignableFrom(type))
            {
                resolvers.Add(() => setLater(Lookup(type, text)));
                return null;
            }
            if (type == typeof(Type))
            {
                Type found = FindType(text);
                if (found == null) Log.Error($"{file}: unknown type {text}");
                return found;
            }
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2))
            {
                float[] parts = text.Trim('(', ')').Split(',').Select(part => float.Parse(part, CultureInfo.InvariantCulture)).ToArray();
                return new Vector2(parts[0], parts[1]);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                Type itemType = type.GetGenericArguments()[0];
                foreach (XElement item in element.Elements())
                {
                    int index = list.Add(null);
                    list[index] = Parse(itemType, item, value => list[index] = value);
                }
                return list;
            }
            object instance = Activator.CreateInstance(type);
            Fill(instance, element);
            return instance;
        }

        private Def Lookup(Type type, string defName)
        {
            Def def = Defs.FirstOrDefault(candidate => candidate.defName == defName && type.IsInstanceOfType(candidate));
            if (def == null) Log.Error($"could not resolve {type.Name} \"{defName}\"");
            return def;
        }

        /// <summary>Finds a type by full name, or else by its short name, in every loaded assembly.</summary>
        private static Type FindType(string name)
        {
            List<Type> types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).ToList();
            return types.FirstOrDefault(type => type.FullName == name) ?? types.FirstOrDefault(type => type.Name == name);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }
    }

    public static class ContentFinder<T> where T : class
    {
        private static readonly Dictionary<string, Texture2D> found = new Dictionary<string, Texture2D>();

        /// <summary>Finds a PNG under a loaded mod's Textures/ folder; only textures are looked up.</summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            if (!found.TryGetValue(itemPath, out Texture2D texture)
                && LoadedModManager.ModFolders.Any(folder => File.Exists(Path.Combine(folder, "Textures", itemPath + ".png"))))
            {
                texture = new Texture2D(itemPath);
                found[itemPath] = texture;
            }
            if (texture == null && reportFailure) Log.Error("could not find texture " + itemPath);
            return texture as T;
        }
    }

    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text)
        {
            this.text = text;
        }

        public static implicit operator TaggedString(string text) => new TaggedString(text);

        public static implicit operator string(TaggedString tagged) => tagged.text;

        public override string ToString() => text ?? string.Empty;
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static string CapitalizeFirst(this string text) => text.NullOrEmpty() ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
    }
}
