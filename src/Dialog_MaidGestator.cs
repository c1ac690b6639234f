/*
 * Runs a pausing window that lists available robot-maid catalog entries as cards, filters them,
 * shows the selected entry's details, and queues one production bill on the building it was opened
 * for. The catalog is read and sorted once in the constructor, and each frame DoWindowContents
 * lays out tabs, filter buttons, the card grid and the details panel from shared fields: the size
 * tab, search text, four filter keys, the selection and the chosen producer. Filter buttons open a
 * nested palette window whose callback writes back into those fields and resets the card scroll.
 * Material counts come from a per-recipe cache that is rebuilt every 30 frames, so drawing many
 * cards does not rescan the map each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace MaidGestatorAddon
{
    /// <summary>
    /// Holds the open gestator and a fixed catalog snapshot; every filter and selection lives in
    /// instance fields and is re-applied on each frame's draw, so nothing is recomputed until the
    /// next repaint.
    /// </summary>
    public sealed class Dialog_MaidGestator : Window
    {
        /// <summary>
        /// Sentinel key meaning "no filter" for the source, work, special and unique filters; it is
        /// also listed first in each palette and gets its own label, tooltip and grey colour in the
        /// lookup methods.
        /// </summary>
        private const string AllFilter = "전체";
        /// <summary>
        /// Size keys compared against a catalog entry's sizeClass; "All" here is the no-filter key
        /// for size only and is separate from AllFilter.
        /// </summary>
        private static readonly string[] SizeTabs = { "All", "Light", "Medium", "Heavy", "Ultra" };
        /// <summary>
        /// Display labels parallel to SizeTabs by index, so both arrays must keep the same length
        /// and order for DrawTabs to label tabs correctly.
        /// </summary>
        private static readonly string[] SizeLabels = { "전체", "소형", "중형", "대형", "초대형" };
        /// <summary>
        /// Number of segments in the bandwidth meter; costs above it are clamped so the meter fills
        /// completely.
        /// </summary>
        private const int BandwidthBars = 10;
        /// <summary>
        /// Smallest card width the grid accepts; DrawCards fits as many columns of at least this
        /// width as the view allows.
        /// </summary>
        private const float CardMinWidth = 228f;
        private const float CardGap = 10f;
        /// <summary>
        /// Role strings treated as work roles; SpecialTagKeys drops any role in this set, because
        /// work tags are taken from the entry's work types instead of from roles.
        /// </summary>
        private static readonly HashSet<string> WorkRoleKeys = new HashSet<string>
        {
            "Construction", "Growing", "Mining", "PlantCutting", "Plant Cutting", "Smithing",
            "Tailoring", "Art", "Crafting", "Hauling", "Cleaning", "Research", "Cooking",
            "Cook", "Doctor", "Childcare", "Hunting", "Handling", "Warden", "Firefighting",
            "Basic", "Patient", "BedRest", "Bed Rest"
        };
        /// <summary>
        /// Role strings shown as unique tags; a role in this set is never also reported as a
        /// special tag.
        /// </summary>
        private static readonly HashSet<string> UniqueRoleKeys = new HashSet<string>
        {
            "Charge", "SunspotDefense", "Artillery", "AerialAssault", "Bandwidth", "Repair",
            "Rescue", "Bomber", "Bombing"
        };
        private readonly Building_MaidGestator gestator;
        private readonly List<MaidnoidCatalogDef> catalog;
        /// <summary>
        /// Scroll position of the card grid; reset to zero whenever a filter, tab or search change
        /// could shrink the list below the current offset.
        /// </summary>
        private Vector2 cardScroll;
        private Vector2 detailScroll;
        /// <summary>
        /// Catalog entry shown in the details panel; null only when the catalog is empty.
        /// </summary>
        private MaidnoidCatalogDef selected;
        /// <summary>
        /// Pawn picked in the producer menu; it is kept when another card is selected and is
        /// required before the register button acts.
        /// </summary>
        private Pawn selectedProducer;
        /// <summary>
        /// Material rows per recipe, valid until GetMaterialRequirements clears the whole
        /// dictionary after more than 30 frames.
        /// </summary>
        private readonly Dictionary<RecipeDef, List<MaterialRequirement>> materialCache = new Dictionary<RecipeDef, List<MaterialRequirement>>();
        private string selectedSize = "All";
        private string searchText = string.Empty;
        private string sourceFilter = AllFilter;
        private string workFilter = AllFilter;
        private string specialFilter = AllFilter;
        private string uniqueFilter = AllFilter;
        /// <summary>
        /// Frame of the last cache clear; starting far in the past makes the first lookup clear and
        /// stamp the cache.
        /// </summary>
        private int materialCacheFrame = -9999;

        /// <summary>
        /// Snapshots the catalog at open time, keeping entries whose IsAvailable is true. They are
        /// ordered by size tab index, then source, then label. A sizeClass not in SizeTabs gets
        /// index -1 from Array.IndexOf and sorts before "Light". The first entry becomes the
        /// selection, so the details panel starts filled unless the catalog is empty.
        /// </summary>
        public Dialog_MaidGestator(Building_MaidGestator gestator)
        {
            this.gestator = gestator;
            catalog = DefDatabase<MaidnoidCatalogDef>.AllDefsListForReading
                .Where(def => def.IsAvailable)
                .OrderBy(def => Array.IndexOf(SizeTabs, def.sizeClass))
                .ThenBy(def => def.sourceMod)
                .ThenBy(def => def.DisplayLabel)
                .ToList();
            selected = catalog.FirstOrDefault();
            // Pauses the game while open, blocks clicks around the window and closes on the X or
            // on a click outside it.
            forcePause = true;
            absorbInputAroundWindow = true;
            doCloseX = true;
            closeOnClickedOutside = true;
        }

        public override Vector2 InitialSize => new Vector2(1180f, 760f);

        /// <summary>
        /// Splits the window into a left column for tabs, filters and cards and a fixed 340-wide
        /// details column, separated by a 20 gap; the left column takes whatever width remains.
        /// </summary>
        public override void DoWindowContents(Rect inRect)
        {
            // Text.Font is global IMGUI state, so it is set back to Small right after the title;
            // otherwise every later label would draw in the medium font.
            Text.Font = GameFont.Medium;
            Widgets.Label(new Rect(inRect.x, inRect.y, inRect.width, 34f), "실버테크 메이드 배양기");
            Text.Font = GameFont.Small;

            float rightWidth = 340f;
            float gap = 20f;
            float leftWidth = inRect.width - rightWidth - gap;

            Rect tabsRect = new Rect(inRect.x, inRect.y + 42f, leftWidth, 36f);
            DrawTabs(tabsRect);

            Rect filterRect = new Rect(inRect.x, tabsRect.yMax + 8f, leftWidth, 40f);
            DrawFilters(filterRect);

            // The card list takes all height left below the filter row, measured from the top of
            // inRect.
            Rect listRect = new Rect(inRect.x, filterRect.yMax + 8f, leftWidth, inRect.height - filterRect.yMax - 8f);
            DrawCards(listRect);

            Rect detailRect = new Rect(inRect.xMax - rightWidth, inRect.y + 42f, rightWidth, inRect.height - 42f);
            DrawDetails(detailRect);
        }

        /// <summary>
        /// Draws one equal-width tab per SizeTabs entry, highlighting the active one and tinting
        /// the hovered one. A click stores that tab's key and scrolls the grid back to the top.
        /// </summary>
        private void DrawTabs(Rect rect)
        {
            for (int i = 0; i < SizeTabs.Length; i++)
            {
                float width = rect.width / SizeTabs.Length;
                Rect tabRect = new Rect(rect.x + width * i, rect.y, width, rect.height).ContractedBy(3f, 0f);
                bool active = selectedSize == SizeTabs[i];
                if (active)
                {
                    Widgets.DrawBoxSolid(tabRect, new Color(0.43f, 0.32f, 0.17f));
                    Widgets.DrawBox(tabRect, 1);
                }
                else if (Mouse.IsOver(tabRect))
                {
                    Widgets.DrawBoxSolid(tabRect, new Color(1f, 1f, 1f, 0.05f));
                }

                // The text anchor is global and is restored to UpperLeft right after each label so
                // later widgets are not centred by accident.
                Text.Anchor = TextAnchor.MiddleCenter;
                Widgets.Label(tabRect, SizeLabels[i]);
                Text.Anchor = TextAnchor.UpperLeft;

                if (Widgets.ButtonInvisible(tabRect))
                {
                    selectedSize = SizeTabs[i];
                    cardScroll = Vector2.zero;
                }
            }
        }

        /// <summary>
        /// Lays out the search box, four filter buttons and a reset button left to right in fixed
        /// widths. Each filter button builds its option list on click from the current catalog:
        /// AllFilter first, then the distinct keys present in the catalog, ordered by displayed
        /// label. Only keys that some entry actually has can therefore be chosen.
        /// </summary>
        private void DrawFilters(Rect rect)
        {
            Rect searchRect = new Rect(rect.x, rect.y, 170f, rect.height);
            string nextSearch = Widgets.TextField(searchRect, searchText);
            // The scroll resets only when the text really changes, so typing narrows the list from
            // its top and idle frames leave the scroll alone.
            if (nextSearch != searchText)
            {
                searchText = nextSearch;
                cardScroll = Vector2.zero;
            }

            Rect sourceRect = new Rect(searchRect.xMax + 8f, rect.y, 122f, rect.height);
            if (Widgets.ButtonText(sourceRect, "출처: " + SourceLabel(sourceFilter)))
            {
                List<string> options = new List<string> { AllFilter };
                options.AddRange(catalog.Select(def => def.sourceMod).Distinct().OrderBy(SourceLabel));
                OpenFilterPalette("출처 선택", sourceFilter, options, SourceLabel, SourceColor, SourceTooltip, SetSourceFilter);
            }

            Rect workRect = new Rect(sourceRect.xMax + 8f, rect.y, 112f, rect.height);
            if (Widgets.ButtonText(workRect, "작업: " + TagLabel(workFilter)))
            {
                List<string> options = new List<string> { AllFilter };
                options.AddRange(catalog.SelectMany(WorkTagKeys).Distinct().OrderBy(TagLabel));
                OpenFilterPalette("작업 태그 선택", workFilter, options, TagLabel, WorkTagColor, WorkTagTooltip, SetWorkFilter);
            }

            Rect specialRect = new Rect(workRect.xMax + 8f, rect.y, 120f, rect.height);
            if (Widgets.ButtonText(specialRect, "특수: " + TagLabel(specialFilter)))
            {
                List<string> options = new List<string> { AllFilter };
                options.AddRange(catalog.SelectMany(SpecialTagKeys).Distinct().OrderBy(TagLabel));
                OpenFilterPalette("특수 태그 선택", specialFilter, options, TagLabel, SpecialTagColor, TagTooltip, SetSpecialFilter);
            }

            Rect uniqueRect = new Rect(specialRect.xMax + 8f, rect.y, 120f, rect.height);
            if (Widgets.ButtonText(uniqueRect, "고유: " + TagLabel(uniqueFilter)))
            {
                List<string> options = new List<string> { AllFilter };
                options.AddRange(catalog.SelectMany(UniqueTagKeys).Distinct().OrderBy(TagLabel));
                OpenFilterPalette("고유 태그 선택", uniqueFilter, options, TagLabel, UniqueTagColor, TagTooltip, SetUniqueFilter);
            }

            // Reset clears the search, sets all four filters to AllFilter and the size tab to
            // "All", restoring the full catalog view.
            Rect resetRect = new Rect(uniqueRect.xMax + 8f, rect.y, 72f, rect.height);
            if (Widgets.ButtonText(resetRect, "초기화"))
            {
                searchText = string.Empty;
                sourceFilter = AllFilter;
                workFilter = AllFilter;
                specialFilter = AllFilter;
                uniqueFilter = AllFilter;
                selectedSize = "All";
                cardScroll = Vector2.zero;
            }
        }

        /// <summary>
        /// Palette callback for the source filter; resetting the scroll keeps the grid from being
        /// left past the end of a shorter list.
        /// </summary>
        private void SetSourceFilter(string value)
        {
            sourceFilter = value;
            cardScroll = Vector2.zero;
        }

        private void SetWorkFilter(string value)
        {
            workFilter = value;
            cardScroll = Vector2.zero;
        }

        private void SetSpecialFilter(string value)
        {
            specialFilter = value;
            cardScroll = Vector2.zero;
        }

        private void SetUniqueFilter(string value)
        {
            uniqueFilter = value;
            cardScroll = Vector2.zero;
        }

        /// <summary>
        /// Opens the shared palette window with the option list and the label, colour and tooltip
        /// lookups for one filter kind. Its callback runs the given setter and then clears the card
        /// scroll again, so any setter passed here gets the scroll reset.
        /// </summary>
        private void OpenFilterPalette(
            string title,
            string current,
            List<string> options,
            Func<string, string> labelGetter,
            Func<string, Color> colorGetter,
            Func<string, string> tooltipGetter,
            Action<string> setter)
        {
            Find.WindowStack.Add(new Dialog_FilterPalette(title, current, options, labelGetter, colorGetter, tooltipGetter, value =>
            {
                setter(value);
                cardScroll = Vector2.zero;
            }));
        }

        /// <summary>
        /// Works out a column count from the view width and lays cards out row-major in a scroll
        /// view sized to fit them all. With a view width of 752: columns = floor((752 + 10) / 238)
        /// = 3, card width = floor((752 - 20) / 3) = 244, and 7 cards take ceil(7 / 3) = 3 rows,
        /// giving a view height of 3 × 180 + 10 = 550.
        /// </summary>
        private void DrawCards(Rect rect)
        {
            Widgets.DrawMenuSection(rect);
            // The filter is run once per frame into a list so the count and the indexed loop see
            // the same entries.
            List<MaidnoidCatalogDef> visible = FilteredCatalog().ToList();
            float cardHeight = 170f;
            Rect inner = rect.ContractedBy(6f);
            // Width is reduced by 20 to leave room for the vertical scrollbar inside the
            // contracted section.
            float viewWidth = inner.width - 20f;
            // Math.Max keeps at least one column when the panel is narrower than one minimum card.
            int columns = Math.Max(1, Mathf.FloorToInt((viewWidth + CardGap) / (CardMinWidth + CardGap)));
            float width = Mathf.Floor((viewWidth - CardGap * (columns - 1)) / columns);
            int rows = Mathf.CeilToInt((float)visible.Count / columns);
            Rect viewRect = new Rect(0f, 0f, viewWidth, rows * (cardHeight + CardGap) + CardGap);
            Widgets.BeginScrollView(inner, ref cardScroll, viewRect);
            for (int i = 0; i < visible.Count; i++)
            {
                int row = i / columns;
                int column = i % columns;
                Rect cardRect = new Rect(column * (width + CardGap), row * (cardHeight + CardGap), width, cardHeight);
                DrawCard(cardRect, visible[i]);
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Applies the filters as a logical AND: size tab, source, work tag, special tag, unique
        /// tag, then search text. Any filter left on its "all" key or an empty search passes every
        /// entry, and catalog order is kept.
        /// </summary>
        private IEnumerable<MaidnoidCatalogDef> FilteredCatalog()
        {
            foreach (MaidnoidCatalogDef def in catalog)
            {
                if (selectedSize != "All" && def.sizeClass != selectedSize) continue;
                if (sourceFilter != AllFilter && def.sourceMod != sourceFilter) continue;
                if (workFilter != AllFilter && !WorkTagKeys(def).Contains(workFilter)) continue;
                if (specialFilter != AllFilter && !SpecialTagKeys(def).Contains(specialFilter)) continue;
                if (uniqueFilter != AllFilter && !UniqueTagKeys(def).Contains(uniqueFilter)) continue;
                if (!searchText.NullOrEmpty() && !MatchesSearch(def, searchText)) continue;
                yield return def;
            }
        }

        /// <summary>
        /// Case-insensitive substring match against the display label, the def label and the
        /// defName; a hit on any one of them is enough.
        /// </summary>
        private static bool MatchesSearch(MaidnoidCatalogDef def, string query)
        {
            string lower = query.ToLowerInvariant();
            return def.DisplayLabel.ToLowerInvariant().Contains(lower)
                || def.label.ToLowerInvariant().Contains(lower)
                || def.defName.ToLowerInvariant().Contains(lower);
        }

        /// <summary>
        /// Draws one card: background and border, portrait, name, source and size pills, bandwidth
        /// number and meter, a tag summary and a status badge. Entries whose recipe exists but is
        /// not yet researched get a dark overlay with a notice. The invisible button is checked
        /// after the overlay, so locked entries can still be selected for viewing.
        /// </summary>
        private void DrawCard(Rect rect, MaidnoidCatalogDef def)
        {
            // The selected card gets a lighter background, and hovering blends any card 6% toward
            // white.
            Color background = selected == def ? new Color(0.23f, 0.26f, 0.30f) : new Color(0.16f, 0.17f, 0.19f);
            if (Mouse.IsOver(rect)) background = Color.Lerp(background, Color.white, 0.06f);
            Widgets.DrawBoxSolid(rect, background);
            Widgets.DrawBox(rect, 1);

            Rect portrait = new Rect(rect.x + 10f, rect.y + 12f, 66f, 92f);
            Widgets.DrawBox(portrait, 1);
            if (def.Portrait != null)
            {
                Widgets.DrawTextureFitted(portrait.ContractedBy(3f), def.Portrait, 1f);
            }

            float textX = rect.x + 84f;
            Widgets.Label(new Rect(textX, rect.y + 10f, rect.width - 104f, 24f), def.DisplayLabel);
            DrawPill(new Rect(textX, rect.y + 38f, 92f, 22f), SourceLabel(def.sourceMod), SourceColor(def.sourceMod));
            DrawPill(new Rect(textX + 98f, rect.y + 38f, 50f, 22f), SizeLabel(def.sizeClass), new Color(0.42f, 0.36f, 0.25f));
            Widgets.Label(new Rect(textX, rect.y + 64f, rect.width - 104f, 20f), "대역폭 " + def.bandwidthCost);
            DrawBandwidth(new Rect(textX, rect.y + 86f, rect.xMax - textX - 10f, 14f), def.bandwidthCost);
            Widgets.Label(new Rect(rect.x + 10f, rect.y + 112f, rect.width - 20f, 22f), TagSummary(def));

            DrawStatusBadge(new Rect(rect.x + 10f, rect.y + 138f, rect.width - 20f, 22f), GetStatus(def));

            RecipeDef recipe = def.Recipe;
            if (recipe != null && !recipe.AvailableNow)
            {
                Widgets.DrawBoxSolid(rect, new Color(0f, 0f, 0f, 0.55f));
                Text.Anchor = TextAnchor.MiddleCenter;
                Widgets.Label(rect, "연구 필요");
                Text.Anchor = TextAnchor.UpperLeft;
            }

            // Selection and the detail scroll reset happen only when a different card is clicked,
            // so clicking the selected card keeps its scroll position.
            if (Widgets.ButtonInvisible(rect) && selected != def)
            {
                selected = def;
                detailScroll = Vector2.zero;
            }
        }

        /// <summary>
        /// Wraps the details in a scroll view at least 790 tall, narrowed by 18 for the scrollbar.
        /// The tallest fixed layout, with the research banner, ends near 730, so it fits without
        /// clipping.
        /// </summary>
        private void DrawDetails(Rect rect)
        {
            Widgets.DrawMenuSection(rect);
            Rect inner = rect.ContractedBy(6f);
            Rect viewRect = new Rect(0f, 0f, inner.width - 18f, Mathf.Max(inner.height, 790f));
            Widgets.BeginScrollView(inner, ref detailScroll, viewRect);
            DrawDetailsContent(viewRect.ContractedBy(6f));
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Stacks the details top-down with a running y offset: name and info button, portrait with
        /// source, size and bandwidth, weapon line, recipe name, status, tags, optional research
        /// banner, materials, producer button and register button. The register button acts only
        /// when a recipe exists, is researched and a producer is chosen. A material shortage does
        /// not block it, although it does change the status badge.
        /// </summary>
        private void DrawDetailsContent(Rect inner)
        {
            if (selected == null)
            {
                Widgets.Label(inner, "표시할 메이드노이드가 없습니다.");
                return;
            }

            Rect nameRect = new Rect(inner.x, inner.y, inner.width - 34f, 32f);
            Text.Font = GameFont.Medium;
            Widgets.Label(nameRect, selected.DisplayLabel);
            Text.Font = GameFont.Small;

            Rect infoRect = new Rect(inner.xMax - 28f, inner.y + 2f, 26f, 26f);
            // The info-card button and its tooltip appear only when the entry has a Thing def to
            // show.
            if (selected.Thing != null)
            {
                if (Widgets.ButtonText(infoRect, "i"))
                {
                    Find.WindowStack.Add(new Dialog_InfoCard(selected.Thing));
                }
                TooltipHandler.TipRegion(infoRect, "메이드노이드 정보 카드 열기");
            }

            Rect portraitRect = new Rect(inner.x, nameRect.yMax + 8f, 110f, 136f);
            Widgets.DrawBox(portraitRect, 1);
            if (selected.Portrait != null)
            {
                Widgets.DrawTextureFitted(portraitRect.ContractedBy(4f), selected.Portrait, 1f);
            }
            // The portrait tooltip uses the Thing description and is skipped when there is no
            // Thing or the text is empty.
            if (selected.Thing != null && !selected.Thing.description.NullOrEmpty())
            {
                TooltipHandler.TipRegion(portraitRect, selected.Thing.description);
            }

            float infoX = portraitRect.xMax + 12f;
            DrawPill(new Rect(infoX, portraitRect.y, 106f, 22f), SourceLabel(selected.sourceMod), SourceColor(selected.sourceMod));
            Widgets.Label(new Rect(infoX, portraitRect.y + 28f, inner.xMax - infoX, 24f), "크기: " + SizeLabel(selected.sizeClass));
            Widgets.Label(new Rect(infoX, portraitRect.y + 54f, inner.xMax - infoX, 24f), "대역폭 " + selected.bandwidthCost);
            DrawBandwidth(new Rect(infoX, portraitRect.y + 80f, inner.xMax - infoX, 18f), selected.bandwidthCost);

            RecipeDef recipe = selected.Recipe;

            float y = portraitRect.yMax + 10f;
            DrawWeaponLine(new Rect(inner.x, y, inner.width, 42f), selected);
            y += 52f;

            Widgets.Label(new Rect(inner.x, y, inner.width, 24f), recipe == null ? "레시피 없음" : "레시피: " + recipe.label);
            y += 30f;
            DrawStatusBadge(new Rect(inner.x, y, inner.width, 28f), GetStatus(selected));
            y += 38f;

            DrawTagPanel(new Rect(inner.x, y, inner.width, 114f), selected);
            y += 126f;

            // The banner adds 44 to y only when the recipe is research-locked, shifting the
            // materials and buttons down; a missing recipe shows no banner.
            if (recipe != null && !recipe.AvailableNow)
            {
                Widgets.DrawBoxSolid(new Rect(inner.x, y, inner.width, 34f), new Color(0.25f, 0.17f, 0.08f));
                Widgets.Label(new Rect(inner.x + 8f, y + 7f, inner.width - 16f, 24f), "필요 연구에 도달하지 않았습니다.");
                y += 44f;
            }

            Rect materialsRect = new Rect(inner.x, y, inner.width, 150f);
            DrawMaterials(materialsRect, recipe);
            y = materialsRect.yMax + 12f;

            Rect producerRect = new Rect(inner.x, y, inner.width, 36f);
            if (Widgets.ButtonText(producerRect, "생산자: " + (selectedProducer == null ? "선택 필요" : selectedProducer.LabelShortCap)))
            {
                OpenProducerMenu();
            }
            y += 48f;

            Rect registerRect = new Rect(inner.x, y, inner.width, 38f);
            // The disabled look is drawn by lowering GUI.color alpha, but the button still
            // registers clicks, so canRegister is checked again alongside the click.
            bool canRegister = recipe != null && recipe.AvailableNow && selectedProducer != null;
            if (!canRegister)
            {
                GUI.color = new Color(1f, 1f, 1f, 0.45f);
            }
            if (Widgets.ButtonText(registerRect, "생산 등록") && canRegister)
            {
                TryRegisterBill(recipe, selectedProducer);
            }
            // GUI.color is reset unconditionally so the dimming cannot leak into later drawing.
            GUI.color = Color.white;
        }

        /// <summary>
        /// Shows the three tag groups in fixed 24-high rows, each with its own colour, tooltip
        /// source and empty-state text.
        /// </summary>
        private void DrawTagPanel(Rect rect, MaidnoidCatalogDef def)
        {
            Widgets.DrawMenuSection(rect);
            Rect inner = rect.ContractedBy(8f);
            Widgets.Label(new Rect(inner.x, inner.y, inner.width, 20f), "작업 가능 / 특수 / 고유 역할");
            Rect workRect = new Rect(inner.x, inner.y + 24f, inner.width, 24f);
            DrawTagRow(workRect, WorkTagKeys(def).ToList(), WorkTagColor, WorkTagTooltip, "작업 없음");

            Rect specialRect = new Rect(inner.x, inner.y + 52f, inner.width, 24f);
            DrawTagRow(specialRect, SpecialTagKeys(def).ToList(), SpecialTagColor, TagTooltip, "특수 태그 없음");

            Rect uniqueRect = new Rect(inner.x, inner.y + 80f, inner.width, 24f);
            DrawTagRow(uniqueRect, UniqueTagKeys(def).ToList(), UniqueTagColor, TagTooltip, "고유 태그 없음");
        }

        /// <summary>
        /// Draws tags as pills from left to right until less than 36 of width remains. Each pill is
        /// its text width plus 18, capped to the space left, so the last visible pill may be cut
        /// narrower and further tags are not shown. An empty list prints the dimmed placeholder
        /// instead.
        /// </summary>
        private void DrawTagRow(Rect rect, List<string> tags, Func<string, Color> colorGetter, Func<string, string> tooltipGetter, string emptyLabel)
        {
            if (tags.Count == 0)
            {
                GUI.color = new Color(1f, 1f, 1f, 0.65f);
                Widgets.Label(rect, emptyLabel);
                GUI.color = Color.white;
                return;
            }

            float x = rect.x;
            for (int i = 0; i < tags.Count && x < rect.xMax - 36f; i++)
            {
                string label = TagLabel(tags[i]);
                float chipWidth = Mathf.Min(Text.CalcSize(label).x + 18f, rect.xMax - x);
                Rect chipRect = new Rect(x, rect.y, chipWidth, rect.height);
                DrawPill(chipRect, label, colorGetter(tags[i]));
                TooltipHandler.TipRegion(chipRect, tooltipGetter(tags[i]));
                x += chipWidth + 4f;
            }
        }

        /// <summary>
        /// Lists the recipe's material rows with icon, name and an "available / required" count,
        /// tinted red when short. At most four rows fit, so up to four requirements are shown in
        /// full. Five or more show three rows and a line counting the rest; for example, 5
        /// requirements show 3 rows plus a count of 2.
        /// </summary>
        private void DrawMaterials(Rect rect, RecipeDef recipe)
        {
            Widgets.DrawMenuSection(rect);
            Rect inner = rect.ContractedBy(8f);
            Widgets.Label(new Rect(inner.x, inner.y, inner.width, 22f), "필요 재료");

            if (recipe == null)
            {
                Widgets.Label(new Rect(inner.x, inner.y + 28f, inner.width, 24f), "레시피가 없습니다.");
                return;
            }

            List<MaterialRequirement> requirements = GetMaterialRequirements(recipe);
            if (requirements.Count == 0)
            {
                Widgets.Label(new Rect(inner.x, inner.y + 28f, inner.width, 24f), "표시할 재료가 없습니다.");
                return;
            }

            float rowY = inner.y + 30f;
            float rowHeight = 24f;
            int visibleCount = Math.Min(requirements.Count, requirements.Count > 4 ? 3 : 4);
            for (int i = 0; i < visibleCount; i++)
            {
                MaterialRequirement requirement = requirements[i];
                Rect row = new Rect(inner.x, rowY, inner.width, rowHeight);
                Rect iconRect = new Rect(row.x, row.y, rowHeight, rowHeight);
                if (requirement.IconThing != null && requirement.IconThing.uiIcon != null)
                {
                    Widgets.DrawTextureFitted(iconRect, requirement.IconThing.uiIcon, 1f);
                }

                GUI.color = requirement.Enough ? Color.white : new Color(1f, 0.45f, 0.42f);
                // The name column leaves room for the icon on the left and the 76-wide count on
                // the right, and the name is shortened with an ellipsis to fit.
                Rect textRect = new Rect(row.x + rowHeight + 7f, row.y, row.width - rowHeight - 104f, row.height);
                Text.Anchor = TextAnchor.MiddleLeft;
                Widgets.Label(textRect, TruncateToWidth(requirement.Label, textRect.width));
                Text.Anchor = TextAnchor.MiddleRight;
                Widgets.Label(new Rect(row.xMax - 76f, row.y, 76f, row.height), $"{requirement.Available} / {requirement.Required}");
                Text.Anchor = TextAnchor.UpperLeft;
                GUI.color = Color.white;
                rowY += rowHeight;
            }

            if (requirements.Count > visibleCount)
            {
                Widgets.Label(new Rect(inner.x, rowY + 2f, inner.width, 20f), $"외 {requirements.Count - visibleCount}개 재료");
            }
        }

        /// <summary>
        /// Splits the width into ten bars with 3 gaps between them and fills the first min(cost,
        /// 10) bars gold. For width 200 and cost 3, each bar is (200 − 27) / 10 = 17.3 wide and
        /// three are filled. Negative costs fill none.
        /// </summary>
        private void DrawBandwidth(Rect rect, int cost)
        {
            float gap = 3f;
            float barWidth = (rect.width - gap * (BandwidthBars - 1)) / BandwidthBars;
            int filled = Mathf.Clamp(cost, 0, BandwidthBars);
            for (int i = 0; i < BandwidthBars; i++)
            {
                Rect bar = new Rect(rect.x + i * (barWidth + gap), rect.y, barWidth, rect.height);
                Widgets.DrawBoxSolid(bar, i < filled ? new Color(0.95f, 0.72f, 0.25f) : new Color(0.2f, 0.2f, 0.22f));
                Widgets.DrawBox(bar, 1);
            }
        }

        /// <summary>
        /// Shows the entry's dedicated weapon with its icon, a small caption, the truncated label
        /// and an info-card button, or a dimmed placeholder when there is none. The font is saved
        /// and restored because this line switches between Tiny and Small.
        /// </summary>
        private void DrawWeaponLine(Rect rect, MaidnoidCatalogDef def)
        {
            Widgets.DrawBoxSolid(rect, new Color(0.12f, 0.13f, 0.15f));
            Widgets.DrawBox(rect, 1);
            ThingDef weapon = def.Weapon;
            if (weapon == null)
            {
                GUI.color = new Color(1f, 1f, 1f, 0.65f);
                Text.Anchor = TextAnchor.MiddleCenter;
                Widgets.Label(rect, "전용 무장 없음");
                Text.Anchor = TextAnchor.UpperLeft;
                GUI.color = Color.white;
                return;
            }

            Rect iconRect = new Rect(rect.x + 6f, rect.y + 3f, 36f, 36f);
            if (weapon.uiIcon != null)
            {
                Widgets.DrawTextureFitted(iconRect, weapon.uiIcon, 1f);
            }

            Rect infoRect = new Rect(rect.xMax - 31f, rect.y + 8f, 24f, 24f);
            Rect titleRect = new Rect(iconRect.xMax + 8f, rect.y + 3f, infoRect.x - iconRect.xMax - 12f, 15f);
            Rect valueRect = new Rect(iconRect.xMax + 8f, rect.y + 18f, infoRect.x - iconRect.xMax - 12f, 22f);

            GameFont previousFont = Text.Font;
            Text.Font = GameFont.Tiny;
            GUI.color = new Color(1f, 1f, 1f, 0.72f);
            Widgets.Label(titleRect, "전용 무장");
            GUI.color = Color.white;

            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleLeft;
            string weaponLabel = weapon.LabelCap.ToString();
            Widgets.Label(valueRect, TruncateToWidth(weaponLabel, valueRect.width));
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = previousFont;

            if (Widgets.ButtonText(infoRect, "i"))
            {
                Find.WindowStack.Add(new Dialog_InfoCard(weapon));
            }
            // The whole line carries a tooltip with the weapon label and description; the info
            // button has its own tooltip on top of that.
            TooltipHandler.TipRegion(rect, "전용 무장: " + weapon.LabelCap + "\n\n" + weapon.description);
            TooltipHandler.TipRegion(infoRect, "무기 정보 카드 열기");
        }

        /// <summary>
        /// Returns the text unchanged when it fits; otherwise it drops one character at a time from
        /// the end, trims trailing spaces and appends "..." until the result fits. If even the
        /// first character plus "..." is too wide, it returns "..." alone. Each step measures with
        /// the current font, so the caller must set the font before calling.
        /// </summary>
        private static string TruncateToWidth(string text, float width)
        {
            if (text.NullOrEmpty() || Text.CalcSize(text).x <= width) return text;
            for (int i = text.Length - 1; i > 0; i--)
            {
                string candidate = text.Substring(0, i).TrimEnd() + "...";
                if (Text.CalcSize(candidate).x <= width) return candidate;
            }
            return "...";
        }

        /// <summary>
        /// Filled, outlined rectangle with a centred Tiny-font label; the font and anchor are
        /// restored afterwards.
        /// </summary>
        private void DrawPill(Rect rect, string label, Color color)
        {
            Widgets.DrawBoxSolid(rect, color);
            Widgets.DrawBox(rect, 1);
            Text.Anchor = TextAnchor.MiddleCenter;
            GameFont previous = Text.Font;
            Text.Font = GameFont.Tiny;
            Widgets.Label(rect.ContractedBy(2f), label);
            Text.Font = previous;
            Text.Anchor = TextAnchor.UpperLeft;
        }

        private void DrawStatusBadge(Rect rect, MaidStatus status)
        {
            Widgets.DrawBoxSolid(rect, StatusColor(status));
            Widgets.DrawBox(rect, 1);
            Text.Anchor = TextAnchor.MiddleCenter;
            Widgets.Label(rect, StatusLabel(status));
            Text.Anchor = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// The checks run in priority order: no recipe, then research lock, then materials. For
        /// example, a locked recipe reports ResearchLocked even when materials are short.
        /// </summary>
        private MaidStatus GetStatus(MaidnoidCatalogDef def)
        {
            RecipeDef recipe = def.Recipe;
            if (recipe == null) return MaidStatus.MissingRecipe;
            if (!recipe.AvailableNow) return MaidStatus.ResearchLocked;
            return HasEnoughMaterials(recipe) ? MaidStatus.Ready : MaidStatus.MissingMaterials;
        }

        /// <summary>
        /// True when every requirement row is met, including when the recipe yields no rows at all.
        /// </summary>
        private bool HasEnoughMaterials(RecipeDef recipe)
        {
            return GetMaterialRequirements(recipe).All(requirement => requirement.Enough);
        }

        /// <summary>
        /// Builds one row per ingredient with its allowed thing defs, dropping ingredients whose
        /// filter allows none. The required count is the base count rounded up. The available count
        /// is the sum of map stock over every allowed def, and the first allowed def supplies the
        /// icon. Results are cached per recipe, and the cache is cleared once more than 30 frames
        /// have passed since the last clear. At 60 frames per second, counts therefore refresh
        /// about every half second.
        /// </summary>
        private List<MaterialRequirement> GetMaterialRequirements(RecipeDef recipe)
        {
            if (recipe == null) return new List<MaterialRequirement>();
            if (Time.frameCount - materialCacheFrame > 30)
            {
                materialCache.Clear();
                materialCacheFrame = Time.frameCount;
            }

            if (materialCache.TryGetValue(recipe, out List<MaterialRequirement> cached)) return cached;

            List<MaterialRequirement> list = new List<MaterialRequirement>();
            if (recipe.ingredients != null)
            {
                foreach (IngredientCount ingredient in recipe.ingredients)
                {
                    List<ThingDef> allowedThingDefs = ingredient.filter.AllowedThingDefs.Where(def => def != null).ToList();
                    if (allowedThingDefs.Count == 0) continue;
                    int required = Mathf.CeilToInt(ingredient.GetBaseCount());
                    int available = allowedThingDefs.Sum(CountAvailableOnMap);
                    list.Add(new MaterialRequirement(IngredientLabel(allowedThingDefs), required, available, allowedThingDefs[0]));
                }
            }
            materialCache[recipe] = list;
            return list;
        }

        /// <summary>
        /// Adds up stack counts of every spawned, undestroyed thing of this def listed on the
        /// gestator's map. It returns 0 when the building has no map.
        /// </summary>
        private int CountAvailableOnMap(ThingDef thingDef)
        {
            if (gestator.Map == null || thingDef == null) return 0;
            int count = 0;
            foreach (Thing thing in gestator.Map.listerThings.ThingsOfDef(thingDef))
            {
                if (thing != null && !thing.Destroyed && thing.Spawned) count += thing.stackCount;
            }
            return count;
        }

        /// <summary>
        /// One allowed def gives its label, two give "A / B", and three or more give the first two
        /// joined and followed by "...".
        /// </summary>
        private static string IngredientLabel(List<ThingDef> allowedThingDefs)
        {
            if (allowedThingDefs.Count == 1) return allowedThingDefs[0].LabelCap;
            string joined = string.Join(" / ", allowedThingDefs.Take(2).Select(def => def.LabelCap.ToString()).ToArray());
            return allowedThingDefs.Count > 2 ? joined + "..." : joined;
        }

        /// <summary>
        /// Offers each mechlinked colonist as a float-menu choice that sets selectedProducer. When
        /// none exist, a single option with no action is shown, which the float menu displays as
        /// disabled.
        /// </summary>
        private void OpenProducerMenu()
        {
            List<FloatMenuOption> options = MechanitorCandidates()
                .Select(pawn => new FloatMenuOption(pawn.LabelShortCap, () => selectedProducer = pawn))
                .ToList();
            if (options.Count == 0) options.Add(new FloatMenuOption("메크링크 보유 림 없음", null));
            Find.WindowStack.Add(new FloatMenu(options));
        }

        /// <summary>
        /// Yields free spawned colonists on the gestator's map that have the hediff named
        /// "MechlinkImplant". It yields nothing when that hediff def is not loaded or the building
        /// has no map.
        /// </summary>
        private IEnumerable<Pawn> MechanitorCandidates()
        {
            HediffDef mechlink = DefDatabase<HediffDef>.GetNamedSilentFail("MechlinkImplant");
            if (gestator.Map == null || mechlink == null) yield break;
            foreach (Pawn pawn in gestator.Map.mapPawns.FreeColonistsSpawned)
            {
                if (pawn.health?.hediffSet?.HasHediff(mechlink) == true) yield return pawn;
            }
        }

        /// <summary>
        /// Creates the recipe's bill, sets production bills to repeat exactly once so a single maid
        /// is made, and restricts the bill to the chosen pawn. It then adds the bill to the
        /// building, posts a message naming the selected entry and closes the window.
        /// </summary>
        private void TryRegisterBill(RecipeDef recipe, Pawn producer)
        {
            Bill bill = recipe.MakeNewBill();
            if (bill is Bill_Production production)
            {
                production.repeatMode = BillRepeatModeDefOf.RepeatCount;
                production.repeatCount = 1;
            }
            bill.SetPawnRestriction(producer);
            gestator.BillStack.AddBill(bill);
            Messages.Message(selected.DisplayLabel + " 배양 작업을 등록했습니다.", gestator, MessageTypeDefOf.PositiveEvent, true);
            Close();
        }

        /// <summary>
        /// Work, special and unique keys in that order with duplicates removed; TagSummary depends
        /// on this order when it keeps the first four.
        /// </summary>
        private static IEnumerable<string> AllTagKeys(MaidnoidCatalogDef def)
        {
            return WorkTagKeys(def).Concat(SpecialTagKeys(def)).Concat(UniqueTagKeys(def)).Distinct();
        }

        /// <summary>
        /// Work tags come from the entry's work type defNames, skipping null work types and
        /// duplicates, not from its role strings.
        /// </summary>
        private static IEnumerable<string> WorkTagKeys(MaidnoidCatalogDef def)
        {
            return def.WorkTypes
                .Where(workType => workType != null)
                .Select(workType => workType.defName)
                .Distinct();
        }

        /// <summary>
        /// Normalizes and deduplicates roles, then drops empty roles and any in the work or unique
        /// sets. For roles Combat, Hauling, Exploration, Scanning and Charge, this yields Combat
        /// and Recon: both Exploration and Scanning normalize to Recon, Hauling is a work role and
        /// Charge is unique.
        /// </summary>
        private static IEnumerable<string> SpecialTagKeys(MaidnoidCatalogDef def)
        {
            if (def.roles == null) yield break;
            foreach (string role in def.roles.Select(NormalizeTag).Distinct())
            {
                if (role.NullOrEmpty() || WorkRoleKeys.Contains(role) || UniqueRoleKeys.Contains(role)) continue;
                yield return role;
            }
        }

        /// <summary>
        /// Uses the same normalization and deduplication as SpecialTagKeys but keeps only roles in
        /// UniqueRoleKeys, so the two sets never overlap.
        /// </summary>
        private static IEnumerable<string> UniqueTagKeys(MaidnoidCatalogDef def)
        {
            if (def.roles == null) yield break;
            foreach (string role in def.roles.Select(NormalizeTag).Distinct())
            {
                if (!role.NullOrEmpty() && UniqueRoleKeys.Contains(role))
                {
                    yield return role;
                }
            }
        }

        /// <summary>
        /// Merges Exploration and Scanning into Recon so they count as one tag for filtering and
        /// display.
        /// </summary>
        private static string NormalizeTag(string tag)
        {
            switch (tag)
            {
                case "Exploration":
                case "Scanning":
                    return "Recon";
                default:
                    return tag;
            }
        }

        /// <summary>
        /// Labels up to the first four tags; with no tags at all it prints a fixed placeholder.
        /// </summary>
        private static string TagSummary(MaidnoidCatalogDef def)
        {
            List<string> tags = AllTagKeys(def).Select(TagLabel).Take(4).ToList();
            return tags.Count == 0 ? "역할 없음" : string.Join(" / ", tags.ToArray());
        }

        private static string SizeLabel(string sizeClass)
        {
            switch (sizeClass)
            {
                case "Light": return "소형";
                case "Medium": return "중형";
                case "Heavy": return "대형";
                case "Ultra": return "초대형";
                default: return sizeClass;
            }
        }

        /// <summary>
        /// Known source keys map to fixed display names, AllFilter maps to itself, and any other
        /// key is shown as it is.
        /// </summary>
        private static string SourceLabel(string sourceMod)
        {
            switch (sourceMod)
            {
                case AllFilter: return AllFilter;
                case "Maidnoid": return "메이드노이드";
                case "Sortie": return "솔티라이온";
                case "Azur": return "아주르트레일";
                case "SteelVivian": return "스틸비비안";
                case "Marina": return "스톰마리나";
                default: return sourceMod;
            }
        }

        /// <summary>
        /// Known keys map to fixed labels. Any other key is looked up as a WorkTypeDef defName and
        /// shown with its capitalized short label, and falls back to the raw key when there is no
        /// such def or label.
        /// </summary>
        private static string TagLabel(string tag)
        {
            switch (tag)
            {
                case AllFilter: return AllFilter;
                case "Construction": return "건설";
                case "Growing": return "재배";
                case "Mining": return "채굴";
                case "PlantCutting":
                case "Plant Cutting":
                    return "제초/벌목";
                case "Smithing": return "가공";
                case "Tailoring": return "재봉";
                case "Art": return "예술";
                case "Crafting": return "제작";
                case "Hauling": return "운반";
                case "Cleaning": return "청소";
                case "Research": return "연구";
                case "Cooking":
                case "Cook":
                    return "조리";
                case "Doctor": return "치료";
                case "Childcare": return "육아";
                case "Hunting": return "사냥";
                case "Handling": return "조련";
                case "Combat": return "전투";
                case "Ranged": return "원거리";
                case "Melee": return "근접";
                case "Support": return "지원";
                case "Command": return "지휘";
                case "Defense": return "방어";
                case "Assault": return "돌격";
                case "AerialAssault": return "강습";
                case "Transport": return "수송";
                case "Recon":
                case "Exploration":
                    return "정찰";
                case "Scanning": return "조사";
                case "Rescue": return "구조";
                case "Repair": return "수리";
                case "Charge": return "충전";
                case "SunspotDefense": return "흑점 방어";
                case "Artillery": return "포격";
                case "Bandwidth": return "대역폭";
                case "Heavy Arms": return "중화기";
                case "Bombing": return "폭격";
                case "Bomber": return "폭격기";
                case "Sniping": return "저격";
                case "Communication": return "통신";
                default:
                    WorkTypeDef workType = DefDatabase<WorkTypeDef>.GetNamedSilentFail(tag);
                    return workType?.labelShort?.CapitalizeFirst() ?? tag;
            }
        }

        private static string SourceTooltip(string sourceMod)
        {
            return sourceMod == AllFilter ? "모든 출처의 메이드노이드를 표시합니다." : SourceLabel(sourceMod) + " 출신 메이드노이드만 표시합니다.";
        }

        /// <summary>
        /// Prefers the work type's description when the key names a WorkTypeDef and falls back to
        /// its label when that description is empty. Keys that are not work types use the general
        /// tag tooltips.
        /// </summary>
        private static string WorkTagTooltip(string tag)
        {
            WorkTypeDef workType = DefDatabase<WorkTypeDef>.GetNamedSilentFail(tag);
            return workType == null ? TagTooltip(tag) : workType.description.NullOrEmpty() ? TagLabel(tag) : workType.description;
        }

        /// <summary>
        /// Fixed descriptions for known special and unique tags; other keys fall back to their
        /// display label.
        /// </summary>
        private static string TagTooltip(string tag)
        {
            switch (tag)
            {
                case AllFilter: return "필터를 적용하지 않습니다.";
                case "Combat": return "전투 능력이 있는 메이드노이드입니다.";
                case "Ranged": return "총기류 또는 원거리 화기를 사용하는 메이드노이드입니다.";
                case "Melee": return "근접 무장이나 근접 도구 중심의 메이드노이드입니다.";
                case "Support": return "직접 전투나 생산 외의 보조 역할에 어울리는 메이드노이드입니다.";
                case "Command": return "메크 운용, 소환 등 지휘 보조와 관련된 특징을 가진 메이드노이드입니다.";
                case "Defense": return "방어, 보호, 전선 유지에 어울리는 메이드노이드입니다.";
                case "Assault": return "샷건 계열 무기로 근거리 교전에 특화된 메이드노이드입니다.";
                case "Transport": return "운반 이상의 이동, 수송, 전개 역할에 어울리는 메이드노이드입니다.";
                case "Recon":
                case "Exploration":
                case "Scanning":
                    return "탐색, 조사, 수색, 빠른 전개에 어울리는 메이드노이드입니다.";
                case "Heavy Arms": return "일반 총기보다 강한 대형 화력 운용에 어울리는 메이드노이드입니다.";
                case "Sniping": return "저격총 계열 무기로 장거리 정밀 사격에 특화된 메이드노이드입니다.";
                case "Communication": return "통신, 신호, 연결, 호출 계열 보조 기능과 관련된 메이드노이드입니다.";
                case "Charge": return "충전 설비나 충전 보조와 관련된 고유 기능입니다.";
                case "SunspotDefense": return "스틸비비안의 흑점 방어 고유 기능입니다.";
                case "Artillery": return "장거리 포격 또는 광역 화력 운용에 특화된 고유 기능입니다.";
                case "AerialAssault": return "빠른 진입과 강습전에 특화된 고유 기능입니다.";
                case "Bandwidth": return "메크 대역폭 운용과 관련된 고유 기능입니다.";
                case "Repair": return "메이드노이드 수리와 관련된 고유 기능입니다.";
                case "Rescue": return "아군 구조와 보호에 특화된 고유 기능입니다.";
                case "Bomber": return "폭격기 운용에 특화된 고유 기능입니다.";
                case "Bombing": return "착탄 폭발이나 폭격성 화력 운용에 특화된 고유 기능입니다.";
                default: return TagLabel(tag);
            }
        }

        private static string StatusLabel(MaidStatus status)
        {
            switch (status)
            {
                case MaidStatus.Ready: return "지금 생산 가능";
                case MaidStatus.MissingMaterials: return "재료 부족";
                case MaidStatus.ResearchLocked: return "연구 필요";
                default: return "레시피 없음";
            }
        }

        private static Color StatusColor(MaidStatus status)
        {
            switch (status)
            {
                case MaidStatus.Ready: return new Color(0.16f, 0.42f, 0.25f);
                case MaidStatus.MissingMaterials: return new Color(0.48f, 0.18f, 0.16f);
                case MaidStatus.ResearchLocked: return new Color(0.46f, 0.31f, 0.10f);
                default: return new Color(0.25f, 0.25f, 0.25f);
            }
        }

        private static Color SourceColor(string sourceMod)
        {
            switch (sourceMod)
            {
                case "Maidnoid": return new Color(0.35f, 0.42f, 0.50f);
                case "Sortie": return new Color(0.43f, 0.34f, 0.16f);
                case "Azur": return new Color(0.16f, 0.32f, 0.48f);
                case "SteelVivian": return new Color(0.42f, 0.42f, 0.46f);
                case "Marina": return new Color(0.18f, 0.40f, 0.42f);
                default: return new Color(0.32f, 0.32f, 0.36f);
            }
        }

        /// <summary>
        /// The "all" option gets the same neutral grey in all three tag palettes, so it stands
        /// apart from real tags.
        /// </summary>
        private static Color WorkTagColor(string tag)
        {
            if (tag == AllFilter) return new Color(0.32f, 0.32f, 0.36f);
            return new Color(0.24f, 0.36f, 0.45f);
        }

        private static Color SpecialTagColor(string tag)
        {
            if (tag == AllFilter) return new Color(0.32f, 0.32f, 0.36f);
            return new Color(0.42f, 0.32f, 0.16f);
        }

        private static Color UniqueTagColor(string tag)
        {
            if (tag == AllFilter) return new Color(0.32f, 0.32f, 0.36f);
            return new Color(0.55f, 0.16f, 0.14f);
        }

        /// <summary>
        /// One material row for display: a label, the rounded-up required count, the counted stock
        /// on the map and the def whose icon is drawn.
        /// </summary>
        private sealed class MaterialRequirement
        {
            public readonly string Label;
            public readonly int Required;
            public readonly int Available;
            public readonly ThingDef IconThing;

            public MaterialRequirement(string label, int required, int available, ThingDef iconThing)
            {
                Label = label;
                Required = required;
                Available = available;
                IconThing = iconThing;
            }

            /// <summary>
            /// Met when stock is at least the requirement, so a requirement of 0 is always met.
            /// </summary>
            public bool Enough => Available >= Required;
        }

        /// <summary>
        /// Modal picker that shows the options as a two-column grid of coloured chips and outlines
        /// the current value more heavily. Clicking a chip passes its key to the setter and closes
        /// the window, so only one choice is made per opening.
        /// </summary>
        private sealed class Dialog_FilterPalette : Window
        {
            private readonly string title;
            private readonly string current;
            private readonly List<string> options;
            private readonly Func<string, string> labelGetter;
            private readonly Func<string, Color> colorGetter;
            private readonly Func<string, string> tooltipGetter;
            private readonly Action<string> setter;
            private Vector2 scroll;

            public Dialog_FilterPalette(string title, string current, List<string> options, Func<string, string> labelGetter, Func<string, Color> colorGetter, Func<string, string> tooltipGetter, Action<string> setter)
            {
                this.title = title;
                this.current = current;
                this.options = options;
                this.labelGetter = labelGetter;
                this.colorGetter = colorGetter;
                this.tooltipGetter = tooltipGetter;
                this.setter = setter;
                forcePause = true;
                doCloseX = true;
                absorbInputAroundWindow = true;
                closeOnClickedOutside = true;
            }

            public override Vector2 InitialSize => new Vector2(390f, 360f);

            public override void DoWindowContents(Rect inRect)
            {
                Text.Font = GameFont.Medium;
                Widgets.Label(new Rect(inRect.x, inRect.y, inRect.width, 32f), title);
                Text.Font = GameFont.Small;

                Rect list = new Rect(inRect.x, inRect.y + 42f, inRect.width, inRect.height - 42f);
                // Two chips plus an 8 gap fit inside the view width, which is reduced by 18 for
                // the scrollbar.
                float chipWidth = (list.width - 28f) / 2f;
                float chipHeight = 30f;
                int columns = 2;
                // Rows are rounded up for an odd option count. For example, 9 options need 5 rows
                // and a view height of 5 × 38 + 8 = 198.
                int rows = Mathf.CeilToInt((float)options.Count / columns);
                Rect view = new Rect(0f, 0f, list.width - 18f, rows * (chipHeight + 8f) + 8f);
                Widgets.BeginScrollView(list, ref scroll, view);
                for (int i = 0; i < options.Count; i++)
                {
                    int row = i / columns;
                    int column = i % columns;
                    Rect chip = new Rect(column * (chipWidth + 8f), row * (chipHeight + 8f), chipWidth, chipHeight);
                    DrawChip(chip, labelGetter(options[i]), colorGetter(options[i]), options[i] == current);
                    TooltipHandler.TipRegion(chip, tooltipGetter(options[i]));
                    if (Widgets.ButtonInvisible(chip))
                    {
                        setter(options[i]);
                        Close();
                    }
                }
                Widgets.EndScrollView();
            }

            /// <summary>
            /// The selected chip gets a 2-pixel border and the others get 1; font and anchor are
            /// restored after the label.
            /// </summary>
            private static void DrawChip(Rect rect, string label, Color color, bool selected)
            {
                Widgets.DrawBoxSolid(rect, color);
                if (selected)
                {
                    Widgets.DrawBox(rect, 2);
                }
                else
                {
                    Widgets.DrawBox(rect, 1);
                }
                Text.Anchor = TextAnchor.MiddleCenter;
                GameFont previous = Text.Font;
                Text.Font = GameFont.Small;
                Widgets.Label(rect.ContractedBy(4f), label);
                Text.Font = previous;
                Text.Anchor = TextAnchor.UpperLeft;
            }
        }

        /// <summary>
        /// Production readiness of an entry, chosen in GetStatus and mapped to a badge label and
        /// colour; any value not matched by the label and colour switches gets the "no recipe" text
        /// and grey.
        /// </summary>
        private enum MaidStatus
        {
            Ready,
            MissingMaterials,
            ResearchLocked,
            MissingRecipe,
        }
    }
}
