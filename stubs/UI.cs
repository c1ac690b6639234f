// Stand-in for the game (not served): windows and an immediate-mode UI. A frame draws every open
// window and records each label, button, text field, texture and tooltip under the mouse with
// its screen rect; clicks and typing are simulated by the host and taken during the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public enum GameFont
    {
        Tiny,
        Small,
        Medium,
    }

    public static class Text
    {
        public static GameFont Font { get; set; } = GameFont.Small;
        public static TextAnchor Anchor { get; set; } = TextAnchor.UpperLeft;

        /// <summary>Every character is as wide as the font's fixed width.</summary>
        public static Vector2 CalcSize(string text)
        {
            // The game measures text with the font's glyphs; here a five-letter string in Small
            // font is always 40 by 22.
            float width = Font == GameFont.Tiny ? 6f : Font == GameFont.Small ? 8f : 11f;
            float height = Font == GameFont.Tiny ? 16f : Font == GameFont.Small ? 22f : 30f;
            return new Vector2((text ?? string.Empty).Length * width, height);
        }
    }

    public sealed class DrawnElement
    {
        public string Window;
        public string Kind;
        public string Text;
        public Rect Rect;
        public bool Dimmed;

        public override string ToString() => $"[{Window}] {Kind} \"{Text}\" {Rect}{(Dimmed ? " dimmed" : "")}";
    }

    /// <summary>The host's side of the screen: the mouse, the pending input and the last frame.</summary>
    public static class UI
    {
        public const float ScreenWidth = 1920f;
        public const float ScreenHeight = 1080f;
        public const float WindowMargin = 18f;
        public static Vector2? MousePosition;
        private static Vector2? pendingClick;
        private static string pendingText;
        private static float pendingScroll;
        private static List<DrawnElement> drawn = new List<DrawnElement>();
        private static Window current;
        private static Window clickWindow;
        private static Vector2 origin;
        private static Rect clip;
        private static readonly Stack<KeyValuePair<Vector2, Rect>> scrolls = new Stack<KeyValuePair<Vector2, Rect>>();

        /// <summary>A click at a screen point, taken during the next frame; the mouse stays there.</summary>
        public static void Click(Vector2 point)
        {
            pendingClick = point;
            MousePosition = point;
        }

        /// <summary>Text that replaces the topmost window's text field content on the next frame.</summary>
        public static void Type(string text) => pendingText = text;

        /// <summary>A mouse-wheel turn, taken by the scroll view under the mouse on the next frame.</summary>
        public static void Scroll(float delta) => pendingScroll = delta;

        public static List<DrawnElement> DrawFrame()
        {
            drawn = new List<DrawnElement>();
            List<Window> windows = Find.WindowStack.Windows;
            clickWindow = null;
            if (pendingClick is Vector2 point)
            {
                clickWindow = windows.LastOrDefault(window => window.windowRect.Contains(point));
                Window top = windows.LastOrDefault();
                if (top != null && clickWindow != top && (top.closeOnClickedOutside || top.absorbInputAroundWindow))
                {
                    if (top.closeOnClickedOutside) top.Close();
                    clickWindow = null;
                }
            }
            foreach (Window window in windows.ToList())
            {
                if (!windows.Contains(window)) continue;
                current = window;
                clip = window.windowRect;
                origin = new Vector2(window.windowRect.x + WindowMargin, window.windowRect.y + WindowMargin);
                Text.Font = GameFont.Small;
                Text.Anchor = TextAnchor.UpperLeft;
                GUI.color = Color.white;
                window.DoWindowContents(new Rect(0f, 0f, window.windowRect.width - WindowMargin * 2f, window.windowRect.height - WindowMargin * 2f));
                if (window.doCloseX)
                {
                    origin = new Vector2(window.windowRect.x, window.windowRect.y);
                    if (Widgets.ButtonText(new Rect(window.windowRect.width - 26f, 4f, 22f, 22f), "X")) window.Close();
                }
            }
            current = null;
            pendingClick = null;
            pendingText = null;
            pendingScroll = 0f;
            return drawn;
        }

        internal static Rect ToScreen(Rect rect) => new Rect(rect.x + origin.x, rect.y + origin.y, rect.width, rect.height);

        internal static void Record(string kind, string text, Rect rect)
        {
            Rect screen = ToScreen(rect);
            if (!screen.Overlaps(clip)) return;
            drawn.Add(new DrawnElement { Window = current.GetType().Name, Kind = kind, Text = text, Rect = screen, Dimmed = GUI.color.a < 1f });
        }

        /// <summary>True once, for the first button of the clicked window that holds the click.</summary>
        internal static bool TakeClick(Rect rect)
        {
            if (!(pendingClick is Vector2 point) || current != clickWindow || !Hits(rect, point)) return false;
            pendingClick = null;
            return true;
        }

        /// <summary>The mouse is over a rect when no window above the current one holds it.</summary>
        internal static bool MouseOver(Rect rect)
            => MousePosition is Vector2 mouse && Hits(rect, mouse)
               && Find.WindowStack.Windows.LastOrDefault(window => window.windowRect.Contains(mouse)) == current;

        private static bool Hits(Rect rect, Vector2 point) => ToScreen(rect).Contains(point) && clip.Contains(point);

        internal static string TakeTypedText()
        {
            if (pendingText == null || current != Find.WindowStack.Windows.LastOrDefault()) return null;
            string text = pendingText;
            pendingText = null;
            return text;
        }

        internal static void BeginScroll(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
            if (pendingScroll != 0f && MouseOver(outRect))
            {
                scrollPosition.y = Math.Max(0f, Math.Min(scrollPosition.y + pendingScroll, viewRect.height - outRect.height));
                pendingScroll = 0f;
            }
            scrolls.Push(new KeyValuePair<Vector2, Rect>(origin, clip));
            Rect screen = ToScreen(outRect);
            float x = Math.Max(screen.x, clip.x);
            float y = Math.Max(screen.y, clip.y);
            clip = new Rect(x, y, Math.Min(screen.xMax, clip.xMax) - x, Math.Min(screen.yMax, clip.yMax) - y);
            origin = new Vector2(screen.x - scrollPosition.x, screen.y - scrollPosition.y);
        }

        internal static void EndScroll()
        {
            KeyValuePair<Vector2, Rect> saved = scrolls.Pop();
            origin = saved.Key;
            clip = saved.Value;
        }
    }

    public static class Widgets
    {
        public static void Label(Rect rect, string label) => UI.Record("label", label, rect);

        /// <summary>
        /// These three have empty bodies and record nothing, so unlike the game they draw nothing
        /// and never appear in a frame.
        /// </summary>
        public static void DrawBoxSolid(Rect rect, Color color)
        {
        }

        public static void DrawBox(Rect rect, int thickness = 1)
        {
        }

        public static void DrawMenuSection(Rect rect)
        {
        }

        public static bool ButtonInvisible(Rect rect) => UI.TakeClick(rect);

        public static bool ButtonText(Rect rect, string label)
        {
            UI.Record("button", label, rect);
            return UI.TakeClick(rect);
        }

        public static string TextField(Rect rect, string text)
        {
            // The game edits a field through keyboard focus; here text sent by UI.Type replaces
            // the whole content, and only in the topmost window.
            text = UI.TakeTypedText() ?? text;
            UI.Record("textfield", text, rect);
            return text;
        }

        /// <summary>
        /// scale is ignored, and the texture's name is recorded instead of being drawn.
        /// </summary>
        public static void DrawTextureFitted(Rect outerRect, Texture2D tex, float scale) => UI.Record("texture", tex.name, outerRect);

        /// <summary>
        /// showScrollbars is ignored and no scrollbar is drawn, unlike the game's scroll view.
        /// </summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true)
            => UI.BeginScroll(outRect, ref scrollPosition, viewRect);

        public static void EndScrollView() => UI.EndScroll();
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin) => rect.ContractedBy(margin, margin);

        public static Rect ContractedBy(this Rect rect, float marginX, float marginY)
            => new Rect(rect.x + marginX, rect.y + marginY, rect.width - marginX * 2f, rect.height - marginY * 2f);
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => UI.MouseOver(rect);
    }

    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string tip)
        {
            if (UI.MouseOver(rect)) UI.Record("tooltip", tip, rect);
        }
    }

    public abstract class Window
    {
        public bool forcePause;
        public bool absorbInputAroundWindow;
        public bool doCloseX;
        public bool closeOnClickedOutside;
        public Rect windowRect;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public abstract void DoWindowContents(Rect inRect);

        public virtual void Close() => Find.WindowStack.TryRemove(this);
    }

    public sealed class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        /// <summary>Windows open centred on the screen, on top of the others.</summary>
        public void Add(Window window)
        {
            Vector2 size = window.InitialSize;
            window.windowRect = new Rect((UI.ScreenWidth - size.x) / 2f, (UI.ScreenHeight - size.y) / 2f, size.x, size.y);
            Windows.Add(window);
        }

        public bool TryRemove(Window window) => Windows.Remove(window);
    }

    public static class Find
    {
        public static WindowStack WindowStack { get; set; } = new WindowStack();
    }

    public class FloatMenuOption
    {
        public readonly string Label;
        public readonly Action action;

        public FloatMenuOption(string label, Action action)
        {
            Label = label;
            this.action = action;
        }

        public bool Disabled => action == null;
    }

    /// <summary>One button per option; a disabled option is drawn dimmed and does nothing.</summary>
    public class FloatMenu : Window
    {
        private readonly List<FloatMenuOption> options;

        /// <summary>
        /// The game opens a float menu at the mouse; here WindowStack.Add centres it on the screen,
        /// with one 34-unit row per option.
        /// </summary>
        public FloatMenu(List<FloatMenuOption> options)
        {
            this.options = options;
            closeOnClickedOutside = true;
        }

        public override Vector2 InitialSize => new Vector2(300f, options.Count * 34f + UI.WindowMargin * 2f);

        public override void DoWindowContents(Rect inRect)
        {
            for (int i = 0; i < options.Count; i++)
            {
                FloatMenuOption option = options[i];
                if (option.Disabled) GUI.color = new Color(1f, 1f, 1f, 0.5f);
                bool clicked = Widgets.ButtonText(new Rect(0f, i * 34f, inRect.width, 30f), option.Label);
                GUI.color = Color.white;
                if (clicked && !option.Disabled)
                {
                    option.action();
                    Close();
                }
            }
        }
    }
}
