// Stand-in for the game (not served): the RimWorld types the mod builds on.
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public class Building_MechGestator : Building
    {
        public BillStack BillStack { get; } = new BillStack();
    }

    /// <summary>The host turns power on or off; a new building starts powered.</summary>
    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn { get; set; } = true;
    }

    public class CompProperties_Power : CompProperties
    {
    }

    public class CompFlickable : ThingComp
    {
        public bool SwitchIsOn { get; set; } = true;

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            // The gizmo flips SwitchIsOn at once; in the game toggling only sets the wanted state,
            // and a pawn must flick the switch before it changes.
            yield return new Command_Action
            {
                defaultLabel = "스위치 전환",
                defaultDesc = "전원 스위치를 켜거나 끕니다.",
                action = () => SwitchIsOn = !SwitchIsOn,
            };
        }
    }

    public class CompProperties_Flickable : CompProperties
    {
        public CompProperties_Flickable()
        {
            compClass = typeof(CompFlickable);
        }
    }

    public static class BillRepeatModeDefOf
    {
        public static readonly BillRepeatModeDef RepeatCount = new BillRepeatModeDef { defName = "RepeatCount", label = "반복 횟수" };
    }

    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef PositiveEvent = new MessageTypeDef { defName = "PositiveEvent" };
    }

    /// <summary>Shows the def's label and description.</summary>
    public class Dialog_InfoCard : Window
    {
        private readonly ThingDef thingDef;

        public Dialog_InfoCard(ThingDef thingDef)
        {
            this.thingDef = thingDef;
            doCloseX = true;
            closeOnClickedOutside = true;
        }

        public override Vector2 InitialSize => new Vector2(600f, 400f);

        public override void DoWindowContents(Rect inRect)
        {
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(0f, 0f, inRect.width, 34f), thingDef.LabelCap);
            Text.Font = GameFont.Small;
            Widgets.Label(new Rect(0f, 42f, inRect.width, inRect.height - 42f), thingDef.description);
        }
    }
}
