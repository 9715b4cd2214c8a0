/*
 * Builds an on-screen list of favorite portals as clickable rows. Show removes any earlier panel,
 * adds this component to a new GameObject and calls Build, which borrows the game's font and click
 * sound from TextInput, sets up a scaled overlay canvas, and lays out a title plus either an empty
 * message or one row per favorite. Clicking a row plays a click and calls PortalMap.TravelTo,
 * except on the row whose Id equals the current portal. The static _instance holds the only live
 * panel.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimPortals;

public class FavoritesPanel : MonoBehaviour
{
    public const int MaxShown = 9;

    private static readonly Color Bg = new Color(0.07f, 0.05f, 0.04f, 0.88f);
    private static readonly Color Border = new Color(0.85f, 0.6f, 0.25f, 0.45f);
    private static readonly Color Title = new Color(1f, 0.75f, 0.35f, 1f);
    private static readonly Color Dim = new Color(0.75f, 0.7f, 0.62f, 1f);

    private const float Width = 250f;
    private const float RowHeight = 28f;
    private const float Pad = 8f;
    private const float TitleHeight = 26f;

    /// <summary>
    /// Show and Hide keep this pointing at the live panel, or null when none is shown.
    /// </summary>
    private static FavoritesPanel _instance;

    private TMP_FontAsset _font;
    /// <summary>
    /// Compared with each row's Id in AddRow, so it has to be set before Build runs.
    /// </summary>
    private ZDOID _current = ZDOID.None;

    public static void Show(List<PortalInfo> favorites, ZDOID current)
    {
        // Clearing first means repeated Show calls replace the panel instead of stacking copies.
        Hide();
        var go = new GameObject("ValheimPortals_Favorites");
        _instance = go.AddComponent<FavoritesPanel>();
        _instance._current = current;
        _instance.Build(favorites);
    }

    public static void Hide()
    {
        if (_instance != null)
            Destroy(_instance.gameObject);
        // Reset even when nothing was destroyed, so the next Show starts clean.
        _instance = null;
    }

    private void Build(List<PortalInfo> favorites)
    {
        // Pick up the game's UI click sound and font from an existing dialog.
        TextInput ui = TextInput.instance;
        if (ui != null)
        {
            // Traverse reads the private field by name; if it isn't found, _font stays null and
            // Label keeps the default TMP font.
            var topic = Traverse.Create(ui).Field("m_topic").GetValue() as TMP_Text;
            _font = topic != null ? topic.font : null;
            var uiPanel = Traverse.Create(ui).Field("m_panel").GetValue<GameObject>();
            if (uiPanel != null)
                PortalConfigUI.FindClickSfx(uiPanel.GetComponentInChildren<Button>(true));
        }

        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The high sorting order draws this canvas above overlay canvases that have a lower order.
        canvas.sortingOrder = 29000;

        // Fixed resolution so the panel reads the same on every display, 4K included.
        var scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        // Without a raycaster the row buttons would get no clicks.
        gameObject.AddComponent<GraphicRaycaster>();

        // With 3 favorites contentH is 84 and height is 26 + 8 + 84 + 8 = 126; with none it is 26
        // + 8 + 40 + 8 = 82.
        float contentH = favorites.Count == 0 ? 40f : favorites.Count * RowHeight;
        float height = TitleHeight + Pad + contentH + Pad;

        var panelGo = new GameObject("Panel", typeof(RectTransform));
        panelGo.transform.SetParent(transform, false);
        var panel = (RectTransform)panelGo.transform;
        panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0f, 1f);
        // Measured in reference-resolution units: 160 right of and 112 down from the screen's
        // top-left corner.
        panel.anchoredPosition = new Vector2(160f, -112f);
        panel.sizeDelta = new Vector2(Width, height);

        panelGo.AddComponent<Image>().color = Bg;
        var border = panelGo.AddComponent<Outline>();
        border.effectColor = Border;
        border.effectDistance = new Vector2(1f, -1f);

        TMP_Text title = Label(panel, Texts.T("fav_title"), 18f, Title, TextAlignmentOptions.MidlineLeft);
        Box(title.rectTransform, 10f, -Pad, Width - Pad * 2f, TitleHeight);

        if (favorites.Count == 0)
        {
            TMP_Text empty = Label(panel, Texts.T("fav_empty"), 14f, Dim, TextAlignmentOptions.TopLeft);
            empty.fontStyle = FontStyles.Italic;
            empty.textWrappingMode = TextWrappingModes.Normal;
            Box(empty.rectTransform, 10f, -(TitleHeight + Pad), 230f, contentH);
            return;
        }

        // Row i sits at y = -(34 + 28i), so row 0 is at -34 and row 2 at -90. The number shown
        // starts at 1.
        for (int i = 0; i < favorites.Count; i++)
            AddRow(panel, favorites[i], i + 1, -(TitleHeight + Pad + i * RowHeight));
    }

    private void AddRow(RectTransform panel, PortalInfo info, int number, float y)
    {
        var rowGo = new GameObject("Fav_" + number, typeof(RectTransform));
        rowGo.transform.SetParent(panel, false);
        var row = (RectTransform)rowGo.transform;
        Box(row, 4f, y, Width - 8f, RowHeight);

        var hit = rowGo.AddComponent<Image>();
        // The white image is the button's target graphic and catches clicks; the colors below keep
        // it transparent until hover or press.
        hit.color = Color.white;

        var btn = rowGo.AddComponent<Button>();
        btn.targetGraphic = hit;
        var colors = btn.colors;
        colors.normalColor = new Color(1f, 1f, 1f, 0f);
        colors.highlightedColor = new Color(1f, 0.8f, 0.4f, 0.18f);
        colors.pressedColor = new Color(1f, 0.8f, 0.4f, 0.3f);
        colors.selectedColor = colors.normalColor;
        colors.disabledColor = new Color(1f, 1f, 1f, 0f);
        colors.fadeDuration = 0.05f;
        btn.colors = colors;
        // Setting the renderer color now makes the row start transparent instead of white before
        // the button applies a transition.
        hit.canvasRenderer.SetColor(colors.normalColor);

        // The portal you're standing in can't be travelled to — greyed out.
        bool here = info.Id == _current;
        // A disabled row uses disabledColor, which is transparent, so hovering it shows nothing.
        btn.interactable = !here;
        // Each lambda captures its own info, so every row travels to its own portal.
        btn.onClick.AddListener(() => { PortalConfigUI.PlayClick(); PortalMap.TravelTo(info); });

        // Number, icon and name share one row.
        TMP_Text num = Label(row, number.ToString(), 14f, Dim, TextAlignmentOptions.Center);
        Box(num.rectTransform, 2f, 0f, 16f, RowHeight);

        var iconGo = new GameObject("Icon", typeof(RectTransform));
        iconGo.transform.SetParent(row, false);
        Box((RectTransform)iconGo.transform, 20f, -3f, 22f, 22f);
        var icon = iconGo.AddComponent<Image>();
        icon.sprite = IconRegistry.Get(info.Icon, true);
        Color iconColor = info.GetColor();
        // The name label reuses iconColor, so on the current portal both the icon and the name are
        // dimmed.
        if (here)
            iconColor.a = 0.45f;
        icon.color = iconColor;
        icon.preserveAspect = true;
        icon.raycastTarget = false;

        // A "here" marker flagging the portal you're in, grey like everything else
        // unavailable so it reads as a state rather than competing with the name.
        string nameText = here
            ? info.Name + " <size=12><color=#A89880>(" + Texts.T("map_here") + ")</color></size>"
            : info.Name;

        TMP_Text name = Label(row, nameText, 16f, iconColor, TextAlignmentOptions.MidlineLeft);
        name.richText = true;
        name.overflowMode = TextOverflowModes.Ellipsis;
        Box(name.rectTransform, 48f, 0f, 190f, RowHeight);
    }

    private TMP_Text Label(Transform parent, string text, float size, Color color, TextAlignmentOptions align)
    {
        var go = new GameObject("Text", typeof(RectTransform));
        go.SetActive(false); // set the font before the component wakes up
        go.transform.SetParent(parent, false);
        var t = go.AddComponent<TextMeshProUGUI>();
        if (_font != null)
            t.font = _font;
        t.text = text;
        t.fontSize = size;
        t.color = color;
        t.alignment = align;
        t.textWrappingMode = TextWrappingModes.NoWrap;
        // Labels don't block raycasts, so clicks pass through them to the row's button.
        t.raycastTarget = false;
        go.SetActive(true);
        return t;
    }

    private static void Box(RectTransform rt, float x, float y, float w, float h)
    {
        // Anchor and pivot both sit at the parent's top-left, so x moves right and a negative y
        // moves down from that corner.
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
    }
}
