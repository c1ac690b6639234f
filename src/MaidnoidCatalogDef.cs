/*
 * One robot-maid entry of the gestator's catalog, read from the mod's XML. The maid, its recipe,
 * weapon and work types are named by defName and looked up when asked for, because the maid mod
 * an entry points at may not be loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace MaidGestatorAddon
{
    public class MaidnoidCatalogDef : Def
    {
        /// <summary>Light, Medium, Heavy or Ultra.</summary>
        public string sizeClass;
        /// <summary>Maidnoid, Sortie, Azur, SteelVivian or Marina.</summary>
        public string sourceMod;
        public int bandwidthCost;
        public List<string> roles = new List<string>();
        public string thingDef;
        public string recipeDef;
        public string weaponDef;
        public List<string> workTypes = new List<string>();

        public ThingDef Thing => DefDatabase<ThingDef>.GetNamedSilentFail(thingDef);
        public RecipeDef Recipe => DefDatabase<RecipeDef>.GetNamedSilentFail(recipeDef);
        public ThingDef Weapon => DefDatabase<ThingDef>.GetNamedSilentFail(weaponDef);
        /// <summary>One per listed defName, null where that work type is not loaded.</summary>
        public List<WorkTypeDef> WorkTypes => workTypes.Select(DefDatabase<WorkTypeDef>.GetNamedSilentFail).ToList();
        public bool IsAvailable => Thing != null;
        public string DisplayLabel => label.NullOrEmpty() ? Thing?.label ?? defName : label;
        public Texture2D Portrait => Thing?.uiIcon;
    }
}
