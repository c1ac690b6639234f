/*
 * Draws the building with its normal graphic and, while it has bills and neither power nor switch
 * is off, a glow layer on top. The glow graphic is loaded once, when first needed, and shared by
 * every instance.
 */
#nullable enable
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace MaidGestatorAddon
{
    public sealed class Building_MaidGestator : Building_MechGestator
    {
        private const string GlowTexPath = "Things/Building/Production/MaidGestator/MaidGestator_Glow";
        /// <summary>
        /// Static, so all instances share it; its draw size comes from the def of whichever
        /// building first draws a glow.
        /// </summary>
        private static Graphic? glowGraphic;

        protected override void DrawAt(Vector3 drawLoc, bool flip = false)
        {
            Graphic.Draw(drawLoc, Rotation, this);
            if (!ShouldDrawGlow) return;
            if (glowGraphic == null)
                glowGraphic = GraphicDatabase.Get<Graphic_Multi>(GlowTexPath, ShaderDatabase.Transparent, def.graphicData.drawSize, Color.white);
            // The small y offset lifts the glow above the base graphic so it renders on top.
            glowGraphic.Draw(drawLoc + new Vector3(0f, 0.03f, 0f), Rotation, this);
        }

        private bool ShouldDrawGlow
        {
            get
            {
                // A null stack or zero bills means nothing is queued, so there is no glow.
                if (BillStack == null || BillStack.Bills.Count == 0)
                    return false;
                // A missing power or flick comp does not block the glow; only a present comp that
                // reports off does.
                CompPowerTrader power = GetComp<CompPowerTrader>();
                if (power != null && !power.PowerOn)
                    return false;
                CompFlickable flick = GetComp<CompFlickable>();
                return flick == null || flick.SwitchIsOn;
            }
        }

        private void OpenGestatorDialog() => Find.WindowStack.Add(new Dialog_MaidGestator(this));

        public override IEnumerable<Gizmo> GetGizmos()
        {
            // The base gizmos are passed through unchanged.
            foreach (Gizmo gizmo in base.GetGizmos())
                yield return gizmo;
            yield return new Command_Action
            {
                defaultLabel = "메이드 배양",
                defaultDesc = "메이드노이드 카탈로그를 열어 배양할 메이드와 생산자를 고르고 배양 작업을 등록합니다.",
                icon = def.uiIcon,
                action = OpenGestatorDialog,
            };
        }
    }
}
