/*
 * A code-built editor window for a portal's name, access type, color and icon. Open replaces any
 * existing editor with a fresh GameObject carrying this component. Init then reads the portal's
 * ZDO through PortalInfo, borrows UI templates from the game's TextInput, builds its own overlay
 * canvas and pushes the current values into the widgets. Every edit lands in private working
 * fields and funnels through Refresh and RefreshPreview. OK packs those fields into a ZPackage for
 * ServerSync, and on the ZDO owner RPC_SetConfig accepts only server packets and lets ApplyConfig
 * write sanitized values. A Harmony prefix routes TeleportWorld.Interact to this editor when
 * PortalPerms.CanEdit allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimPortals
{
    // Editor de cor/nome/icone do portal. Construido por codigo (Canvas proprio).
    public class PortalConfigUI : MonoBehaviour
    {
        public const string RpcSetConfig = "VP_SetConfig";

        /// <summary>
        /// The single open editor. Open replaces it, OnDestroy clears it and IsOpen reads it.
        /// </summary>
        private static PortalConfigUI _instance;

        private ZNetView _nview;
        /// <summary>
        /// True only when the portal records a nonzero creator equal to the local id. It decides
        /// whose guild GuildAvailable checks and whether OnOk sends guild fields.
        /// </summary>
        private bool _isCreator;
        private string _myGuild;
        private string _portalGuild;
        /// <summary>
        /// Unscaled time at opening. Update and every MakeButton click ignore input for the first
        /// 0.3 seconds after this.
        /// </summary>
        private float _openedAt;

        /// <summary>
        /// Working copies edited by the widgets. Nothing reaches the portal until OnOk packs them.
        /// </summary>
        private string _name;
        private PortalType _type;
        private Color _color;
        private string _icon;

        /// <summary>
        /// Index 0, 1 and 2 hold the R, G and B slider and its numeric readout.
        /// </summary>
        private readonly Slider[] _sliders = new Slider[3];
        private readonly TMP_Text[] _sliderValues = new TMP_Text[3];
        /// <summary>
        /// Raised while SetColor writes into the widgets, so the slider and hex handlers return at
        /// once instead of echoing the change back.
        /// </summary>
        private bool _syncing;

        // modelos de UI reaproveitados do jogo
        private TMP_Text _topicT;
        /// <summary>
        /// Templates captured by LoadTemplates. When one is null, Label, CloneInput and MakeButton
        /// build a plain fallback widget instead.
        /// </summary>
        private TMP_InputField _inputT;
        private Button _buttonT;
        private Image _bgT;

        private TMP_InputField _input;
        private TMP_InputField _hexInput;
        private TMP_Text _typeDesc;
        private Image _colorPreview;
        private Image _previewIcon;
        private TMP_Text _previewName;
        /// <summary>
        /// Kept so Refresh can recolor every type button and icon frame after each change.
        /// </summary>
        private readonly List<KeyValuePair<PortalType, Button>> _typeButtons = new List<KeyValuePair<PortalType, Button>>();
        private readonly List<KeyValuePair<string, Image>> _iconFrames = new List<KeyValuePair<string, Image>>();

        // som de clique do jogo (ButtonSfx.m_sfxPrefab).
        private static GameObject _clickSfx;
        /// <summary>
        /// Marks the sound search as done, so FindClickSfx runs at most once even when it finds
        /// nothing.
        /// </summary>
        private static bool _sfxSearched;

        /// <summary>
        /// Text tints for selected and unselected type buttons. UnselectedTint also darkens an
        /// unselected button's graphic.
        /// </summary>
        private static readonly Color SelectedTint = new Color(1f, 0.85f, 0.45f);
        private static readonly Color UnselectedTint = new Color(0.55f, 0.55f, 0.55f);
        /// <summary>
        /// Icon cell backgrounds. FrameOn marks the chosen icon.
        /// </summary>
        private static readonly Color FrameOff = new Color(0f, 0f, 0f, 0.45f);
        private static readonly Color FrameOn = new Color(1f, 0.80f, 0.30f, 1f);
        private static readonly Color SoftText = new Color(0.92f, 0.86f, 0.74f, 1f);
        private static readonly Color DimText = new Color(0.78f, 0.70f, 0.58f, 1f);

        public static bool IsOpen { get { return _instance != null; } }

        /// <summary>
        /// Destroy is deferred until the end of the frame, so the old editor's OnDestroy runs after
        /// _instance already points at the new one.
        /// </summary>
        public static void Open(ZNetView nview)
        {
            if (_instance != null) Destroy(_instance.gameObject);
            // An invalid view still closes the previous editor but opens nothing.
            if (nview == null || !nview.IsValid()) return;
            var go = new GameObject("ValheimPortals_ConfigUI");
            _instance = go.AddComponent<PortalConfigUI>();
            _instance.Init(nview);
        }

        public static void Close()
        {
            if (_instance != null) Destroy(_instance.gameObject);
        }

        private void OnDestroy()
        {
            // The identity check keeps a replaced editor's late OnDestroy from clearing the newer
            // instance.
            if (_instance == this) _instance = null;
        }

        private void Init(ZNetView nview)
        {
            _nview = nview;
            PortalInfo info = PortalInfo.FromZDO(nview.GetZDO());
            // A creator value of 0 never counts, even if the local id is also 0.
            _isCreator = info.Creator != 0 && info.Creator == PortalPerms.MyId;
            _myGuild = GuildBridge.MyGuild();
            _portalGuild = info.Guild;

            _name = info.Name;
            _type = info.Type;
            _color = info.GetColor();
            _icon = info.Icon;
            _openedAt = Time.unscaledTime;

            // The order matters. Widgets need an EventSystem for input, and Build clones the
            // templates that LoadTemplates must fetch first.
            EnsureEventSystem();
            LoadTemplates();
            Build(Texts.T("ui_title"));

            if (_input != null)
            {
                _input.text = _name;
                // The listener is attached after the initial text is set, so filling the field
                // does not trigger a preview refresh.
                _input.onValueChanged.AddListener(_ => RefreshPreview());
                _input.ActivateInputField();
                _input.Select();
            }
            // The true flag also writes the hex box. SetColor itself ends with a Refresh.
            SetColor(_color, true);
            Refresh();
        }

        private void Update()
        {
            // The editor closes itself when the portal's view becomes invalid or the local player
            // disappears.
            if (_nview == null || !_nview.IsValid() || Player.m_localPlayer == null) { Close(); return; }
            if (Time.unscaledTime - _openedAt < 0.30f) return;
            // Escape cancels and Enter confirms, both only after the 0.3 second grace period.
            if (Input.GetKeyDown(KeyCode.Escape)) Close();
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) OnOk();
        }

        private void LateUpdate()
        {
            // mantem o cursor livre e visivel enquanto o editor esta aberto
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private static void EnsureEventSystem()
        {
            // An existing EventSystem is reused. One created here is marked DontDestroyOnLoad and
            // is not removed when the editor closes.
            if (EventSystem.current != null) return;
            GameObject go = new GameObject("ValheimPortals_EventSystem");
            go.AddComponent<EventSystem>();
            go.AddComponent<StandaloneInputModule>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        // ------------------------------------------------------------------ modelos do jogo

        private void LoadTemplates()
        {
            // Without a TextInput instance all templates stay null and every widget uses its
            // fallback.
            TextInput ti = TextInput.instance;
            if (ti == null) return;
            // Traverse reads the private fields by name.
            Traverse ttr = Traverse.Create(ti);
            GameObject panel = ttr.Field("m_panel").GetValue<GameObject>();
            _topicT = ttr.Field("m_topic").GetValue() as TMP_Text;
            _inputT = ttr.Field("m_inputField").GetValue() as TMP_InputField;
            if (panel != null)
            {
                // Takes the last Button in hierarchy order, inactive ones included, and also uses
                // it to locate the click sound.
                _buttonT = panel.GetComponentsInChildren<Button>(true).LastOrDefault();
                FindClickSfx(_buttonT);
                // The background template is the largest sprite-bearing Image by area, compared on
                // rect width times height.
                _bgT = panel.GetComponentsInChildren<Image>(true)
                    .Where(i => i.sprite != null)
                    .OrderByDescending(i => i.rectTransform.rect.width * i.rectTransform.rect.height)
                    .FirstOrDefault();
            }
        }

        private void Build(string title)
        {
            // The canvas lives on the editor's own GameObject, so destroying the editor removes
            // the whole UI. A sorting order of 30000 places it above overlay canvases with lower
            // orders.
            Canvas canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30000;
            CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
            // Layout numbers are in 1920x1080 units. A match of 0.5 weights width and height
            // scaling equally.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            gameObject.AddComponent<GraphicRaycaster>();

            // A full-screen 35% black Image drawn before the panel. As a raycast target it also
            // catches clicks outside the panel.
            RectTransform dim = NewRect("Dim", transform, Vector2.zero, Vector2.zero);
            dim.anchorMin = Vector2.zero; dim.anchorMax = Vector2.one; dim.sizeDelta = Vector2.zero;
            dim.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.35f);

            // Panel children are placed as offsets from its center. With a height of 836 the top
            // edge sits at y 418, just above the title at 373.
            RectTransform p = NewRect("Panel", transform, Vector2.zero, new Vector2(720f, 836f));
            Image bg = p.gameObject.AddComponent<Image>();
            if (_bgT != null)
            {
                bg.sprite = _bgT.sprite; bg.type = _bgT.type;
                bg.pixelsPerUnitMultiplier = _bgT.pixelsPerUnitMultiplier; bg.color = _bgT.color;
            }
            else bg.color = new Color(0.22f, 0.15f, 0.1f, 0.97f);

            Label(p, title, 34f, new Vector2(0f, 373f), new Vector2(640f, 46f), TextAlignmentOptions.Center);
            Separator(p, 343f);

            Label(p, Texts.T("ui_name"), 22f, new Vector2(0f, 313f), new Vector2(640f, 30f), TextAlignmentOptions.Left);
            _input = CloneInput(p, "NameInput", new Vector2(0f, 276f), new Vector2(640f, 42f), 22f);
            // The name field cannot exceed PortalInfo.MaxNameLength characters.
            if (_input != null) _input.characterLimit = PortalInfo.MaxNameLength;

            Label(p, Texts.T("ui_type"), 22f, new Vector2(0f, 233f), new Vector2(640f, 30f), TextAlignmentOptions.Left);
            // Five buttons 129 units apart, centered on 0, so they span x -258 to 258.
            AddTypeButton(p, PortalType.Pessoal, Texts.T("type_personal"), new Vector2(-258f, 196f));
            AddTypeButton(p, PortalType.Publico, Texts.T("type_public"), new Vector2(-129f, 196f));
            // Unavailable types show their "none" text. AddTypeButton also disables them.
            AddTypeButton(p, PortalType.Guilda, GuildAvailable() ? Texts.T("type_guild") : Texts.T("type_guild_none"), new Vector2(0f, 196f));
            AddTypeButton(p, PortalType.Alianca, AllianceAvailable() ? Texts.T("type_alliance") : Texts.T("type_alliance_none"), new Vector2(129f, 196f));
            AddTypeButton(p, PortalType.Grupo, GroupBridge.Available ? Texts.T("type_group") : Texts.T("type_group_none"), new Vector2(258f, 196f));
            _typeDesc = Label(p, "", 17f, new Vector2(0f, 161f), new Vector2(640f, 24f), TextAlignmentOptions.Center);
            _typeDesc.color = DimText; _typeDesc.fontStyle = FontStyles.Italic;
            Separator(p, 140f);

            // cor: preview + 3 sliders + hex
            Label(p, Texts.T("ui_color"), 22f, new Vector2(0f, 115f), new Vector2(640f, 30f), TextAlignmentOptions.Left);
            // A dark 96x60 frame around an 86x50 swatch, leaving a 5 unit border on each side.
            RectTransform pv = NewRect("ColorPreviewFrame", p, new Vector2(-262f, 68f), new Vector2(96f, 60f));
            pv.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);
            RectTransform fill = NewRect("ColorPreview", pv, Vector2.zero, new Vector2(86f, 50f));
            _colorPreview = fill.gameObject.AddComponent<Image>();
            _colorPreview.raycastTarget = false;

            // The limit of 7 allows a '#' followed by six hex digits.
            _hexInput = CloneInput(p, "HexInput", new Vector2(-262f, 14f), new Vector2(116f, 34f), 18f);
            if (_hexInput != null)
            {
                _hexInput.characterLimit = 7;
                _hexInput.onValueChanged.AddListener(OnHexChanged);
            }

            string[] names = { "R", "G", "B" };
            Color[] tints = { new Color(0.9f, 0.25f, 0.2f), new Color(0.3f, 0.8f, 0.3f), new Color(0.3f, 0.55f, 1f) };
            // Rows sit at y 80, 46 and 12, each 34 units apart.
            for (int i = 0; i < 3; i++)
            {
                float y = 80f - i * 34f;
                TMP_Text lab = Label(p, names[i], 20f, new Vector2(-168f, y), new Vector2(30f, 28f), TextAlignmentOptions.Center);
                lab.color = tints[i];
                // The delegate ignores the float it receives. OnSliderChanged rereads all three
                // sliders.
                _sliders[i] = MakeSlider(p, new Vector2(52f, y), 380f, tints[i], delegate { OnSliderChanged(); });
                _sliderValues[i] = Label(p, "0", 18f, new Vector2(282f, y), new Vector2(56f, 28f), TextAlignmentOptions.Right);
                _sliderValues[i].color = SoftText;
            }
            Separator(p, -32f);

            // icones
            Label(p, Texts.T("ui_icon"), 22f, new Vector2(0f, -57f), new Vector2(640f, 30f), TextAlignmentOptions.Left);
            // A stored icon missing from the registry is replaced by the default before the grid
            // is built, so the highlight targets a registered key.
            List<string> keys = IconRegistry.Keys();
            if (!keys.Contains(_icon)) _icon = PortalInfo.DefaultIcon;
            // At most 33 icons fit in 11 columns by 3 rows, and further keys get no button. For
            // example, i = 12 gives row 1, column 1, at (-224, -156).
            const int cols = 11, maxIcons = cols * 3;
            for (int i = 0; i < keys.Count && i < maxIcons; i++)
            {
                int row = i / cols, col = i % cols;
                AddIconButton(p, keys[i], new Vector2(-280f + col * 56f, -100f - row * 56f));
            }

            RectTransform previewBar = NewRect("PreviewBar", p, new Vector2(0f, -282f), new Vector2(640f, 52f));
            previewBar.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.4f);
            Label(previewBar, Texts.T("ui_preview"), 18f, new Vector2(-255f, 0f), new Vector2(110f, 30f), TextAlignmentOptions.Left).color = DimText;
            RectTransform ic = NewRect("PreviewIcon", previewBar, new Vector2(-175f, 0f), new Vector2(38f, 38f));
            _previewIcon = ic.gameObject.AddComponent<Image>(); _previewIcon.preserveAspect = true; _previewIcon.raycastTarget = false;
            _previewName = Label(previewBar, "", 20f, new Vector2(65f, 0f), new Vector2(430f, 30f), TextAlignmentOptions.Left);
            _previewName.richText = true;

            // Cancel and OK both pass through MakeButton's grace check before running Close or
            // OnOk.
            MakeButton(p, Texts.T("ui_cancel"), new Vector2(-120f, -360f), new Vector2(200f, 50f), Close);
            MakeButton(p, Texts.T("ui_ok"), new Vector2(120f, -360f), new Vector2(200f, 50f), OnOk);
        }

        private bool GuildAvailable()
        {
            // A creator is judged by their own guild, which OnOk would stamp on the portal. Anyone
            // else is judged by the guild the portal already stores.
            return _isCreator ? !string.IsNullOrEmpty(_myGuild) : !string.IsNullOrEmpty(_portalGuild);
        }

        private bool AllianceAvailable()
        {
            // Alliances need a usable guild and the GuildBridge alliance feature.
            return GuildAvailable() && GuildBridge.AlliancesAvailable;
        }

        private void AddTypeButton(Transform parent, PortalType type, string text, Vector2 pos)
        {
            Button b = MakeButton(parent, text, pos, new Vector2(124f, 44f), delegate
            {
                // Clicking Alliance while Alliance is already selected steps back to Guild. Any
                // other click selects that type. For example, Alianca then Alianca gives Guilda.
                _type = (type == PortalType.Alianca && _type == PortalType.Alianca) ? PortalType.Guilda : type;
                Refresh();
            });
            // An unavailable type is disabled unless the portal already has it, so a current
            // selection stays enabled.
            if (type == PortalType.Guilda && !GuildAvailable() && _type != PortalType.Guilda) b.interactable = false;
            if (type == PortalType.Alianca && !AllianceAvailable() && _type != PortalType.Alianca) b.interactable = false;
            if (type == PortalType.Grupo && !GroupBridge.Available && _type != PortalType.Grupo) b.interactable = false;
            _typeButtons.Add(new KeyValuePair<PortalType, Button>(type, b));
        }

        private void AddIconButton(Transform parent, string key, Vector2 pos)
        {
            RectTransform cell = NewRect("Icon", parent, pos, new Vector2(52f, 52f));
            Image frame = cell.gameObject.AddComponent<Image>();
            RectTransform spr = NewRect("Sprite", cell, Vector2.zero, new Vector2(42f, 42f));
            Image img = spr.gameObject.AddComponent<Image>();
            img.sprite = IconRegistry.Get(key, true);
            img.preserveAspect = true;
            img.raycastTarget = false;
            Button btn = cell.gameObject.AddComponent<Button>();
            btn.targetGraphic = frame;
            // Each button's closure captures its own key, so the click selects exactly that icon.
            btn.onClick.AddListener(delegate { PlayClick(); _icon = key; Refresh(); });
            _iconFrames.Add(new KeyValuePair<string, Image>(key, frame));
        }

        // ------------------------------------------------------------------ cor / sliders

        private void SetColor(Color c, bool updateHex)
        {
            // Alpha is forced to 1, so the stored color is always opaque.
            c.a = 1f; _color = c;
            _syncing = true;
            // Converting to Color32 turns each 0 to 1 channel into a 0 to 255 byte for the sliders
            // and readouts.
            Color32 c32 = c;
            byte[] v = { c32.r, c32.g, c32.b };
            for (int i = 0; i < 3; i++)
            {
                if (_sliders[i] != null) _sliders[i].SetValueWithoutNotify(v[i]);
                if (_sliderValues[i] != null) _sliderValues[i].text = v[i].ToString();
            }
            // The hex box is skipped when the change came from it, so the user's text is not
            // rewritten while typing.
            if (updateHex && _hexInput != null) _hexInput.SetTextWithoutNotify("#" + ColorUtility.ToHtmlStringRGB(c));
            _syncing = false;
            Refresh();
        }

        private void OnSliderChanged()
        {
            if (_syncing) return;
            // The sliders use whole numbers from 0 to 255, so each byte cast keeps the exact
            // value.
            Color32 c = new Color32((byte)_sliders[0].value, (byte)_sliders[1].value, (byte)_sliders[2].value, 255);
            SetColor(c, true);
        }

        private void OnHexChanged(string text)
        {
            if (_syncing) return;
            // Input with or without '#' is accepted, but only the full six-digit form is applied.
            // "ff8800" becomes "#ff8800" and is used, while a partial "#FF8" is ignored because
            // its length is 4.
            string h = text.Trim();
            if (!h.StartsWith("#")) h = "#" + h;
            Color c;
            if (h.Length == 7 && ColorUtility.TryParseHtmlString(h, out c)) SetColor(c, false);
        }

        // ------------------------------------------------------------------ refresh / ok

        private void Refresh()
        {
            foreach (KeyValuePair<PortalType, Button> kv in _typeButtons)
            {
                // Alliance also lights the Guild button, since a second Alliance click returns to
                // Guild.
                bool sel = kv.Key == _type || (kv.Key == PortalType.Guilda && _type == PortalType.Alianca);
                if (kv.Value.targetGraphic != null) kv.Value.targetGraphic.color = sel ? Color.white : UnselectedTint;
                TMP_Text t = kv.Value.GetComponentInChildren<TMP_Text>(true);
                if (t != null) t.color = sel ? SelectedTint : UnselectedTint;
            }
            if (_typeDesc != null)
            {
                switch (_type)
                {
                    case PortalType.Pessoal: _typeDesc.text = Texts.T("desc_personal"); break;
                    case PortalType.Publico: _typeDesc.text = Texts.T("desc_public"); break;
                    case PortalType.Guilda: _typeDesc.text = Texts.T("desc_guild"); break;
                    case PortalType.Alianca: _typeDesc.text = Texts.T("desc_alliance"); break;
                    // The default case covers Grupo and any other value.
                    default: _typeDesc.text = Texts.T("desc_group"); break;
                }
            }
            if (_colorPreview != null) _colorPreview.color = _color;
            foreach (KeyValuePair<string, Image> kv in _iconFrames)
                kv.Value.color = kv.Key == _icon ? FrameOn : FrameOff;
            RefreshPreview();
        }

        private void RefreshPreview()
        {
            if (_previewIcon != null)
            {
                _previewIcon.sprite = IconRegistry.Get(_icon, true);
                _previewIcon.color = _color;
            }
            if (_previewName != null)
            {
                // The preview uses the sanitized live text and falls back to the stored name when
                // that is empty, the same rule OnOk applies.
                string n = PortalInfo.SanitizeName(_input != null ? _input.text : _name);
                if (n.Length == 0) n = _name;
                // Rich text shows the name in the chosen color, followed by the type label in a
                // fixed muted color.
                _previewName.text = "<color=#" + ColorUtility.ToHtmlStringRGB(_color) + ">" + n + "</color>"
                    + "  <color=#A89880>[" + PortalPerms.TypeLabel(_type) + "]</color>";
            }
        }

        private void OnOk()
        {
            string name = PortalInfo.SanitizeName(_input != null ? _input.text : _name);
            if (name.Length == 0) name = _name;
            // A guild or alliance type without a usable guild shows a message and returns, leaving
            // the editor open.
            if ((_type == PortalType.Guilda || _type == PortalType.Alianca) && !GuildAvailable())
            {
                if (Player.m_localPlayer != null)
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, Texts.T("ui_need_guild"));
                return;
            }

            if (_nview != null && _nview.IsValid())
            {
                // Field order is name, type as int, "#RRGGBB", icon, guild uid, guild name and
                // guilds ref. ApplyConfig reads the nested package in this same order. The last
                // three are empty strings for non-creators.
                ZPackage pkg = new ZPackage();
                pkg.Write(name);
                pkg.Write((int)_type);
                pkg.Write("#" + ColorUtility.ToHtmlStringRGB(_color));
                pkg.Write(_icon ?? PortalInfo.DefaultIcon);
                pkg.Write(_isCreator ? _myGuild : "");
                pkg.Write(_isCreator ? GuildBridge.MyGuildName() : "");
                pkg.Write(_isCreator ? GuildBridge.MyGuildsRef() : "");
                // The change is only requested here through ServerSync, keyed by the ZDO uid. This
                // method does not write the ZDO.
                ServerSync.SendConfigRequest(_nview.GetZDO().m_uid, pkg);
            }
            // The editor closes whether or not a request was sent.
            Close();
        }

        // chamado no dono do ZDO; so aceita pacotes vindos do servidor
        public static void RPC_SetConfig(ZNetView nview, long sender, ZPackage pkg)
        {
            // Only the ZDO owner applies changes.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            // Packets from any sender other than the server id are ignored.
            if (sender != ServerSync.ServerId()) return;
            ApplyConfig(nview.GetZDO(), pkg);
        }

        // aplica o pacote: flag de criador seguida da config empacotada
        public static void ApplyConfig(ZDO zdo, ZPackage pkg)
        {
            // The outer package holds a creator flag followed by the nested config package. The
            // flag decides whether guild fields are written.
            bool isCreator = pkg.ReadBool();
            ZPackage c = pkg.ReadPackage();
            string name = PortalInfo.SanitizeName(c.ReadString());
            // Out-of-range types are clamped, so 7 becomes 4 and -1 becomes 0.
            int type = Mathf.Clamp(c.ReadInt(), 0, 4);
            string color = c.ReadString();
            string icon = c.ReadString();
            string guildUid = c.ReadString();
            string guildName = c.ReadString();
            string guildsRef = c.ReadString();

            // A name that sanitizes to empty keeps the existing name.
            if (name.Length > 0) zdo.Set(PortalInfo.KName, name);
            zdo.Set(PortalInfo.KType, type);
            zdo.Set(PortalInfo.KColor, PortalInfo.SanitizeColor(color));
            // Icons longer than 64 characters are replaced by the default.
            zdo.Set(PortalInfo.KIcon, icon.Length <= 64 ? icon : PortalInfo.DefaultIcon);
            // Guild data changes only when the flag is set. An empty guilds ref leaves the stored
            // one untouched.
            if (isCreator)
            {
                zdo.Set(PortalInfo.KGuild, guildUid);
                zdo.Set(PortalInfo.KGuildName, PortalInfo.SanitizeName(guildName));
                if (guildsRef.Length > 0) zdo.Set(PortalInfo.KCreatorRef, guildsRef);
            }
        }

        // ------------------------------------------------------------------ construtores de UI

        private static RectTransform NewRect(string name, Transform parent, Vector2 pos, Vector2 size)
        {
            // SetParent with false keeps the local placement that Place sets just below.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            Place(rt, pos, size);
            return rt;
        }

        private static void Place(RectTransform rt, Vector2 pos, Vector2 size)
        {
            // Centered anchors and pivot make pos an offset from the parent's center.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = pos; rt.sizeDelta = size;
            rt.localScale = Vector3.one; rt.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Builds a label by cloning the game's topic text when available, otherwise as a plain
        /// TextMeshPro label in orange. Either way it sets text, size and alignment and disables
        /// raycasts.
        /// </summary>
        private TMP_Text Label(Transform parent, string text, float size, Vector2 pos, Vector2 sizeDelta, TextAlignmentOptions align)
        {
            TMP_Text t;
            if (_topicT != null)
            {
                GameObject go = Instantiate(_topicT.gameObject, parent);
                go.name = "Label";
                go.SetActive(true);
                // The clone's children are destroyed at the end of the frame. StripVanilla removes
                // game scripts immediately.
                foreach (Transform child in go.transform) Destroy(child.gameObject);
                StripVanilla(go);
                t = go.GetComponent<TMP_Text>();
            }
            else
            {
                RectTransform rt = NewRect("Label", parent, pos, sizeDelta);
                t = rt.gameObject.AddComponent<TextMeshProUGUI>();
                t.color = new Color(1f, 0.75f, 0.35f);
            }
            // Placement happens after both branches, because the clone branch did not position the
            // object.
            Place((RectTransform)t.transform, pos, sizeDelta);
            t.text = text;
            t.enableAutoSizing = false;
            t.fontSize = size;
            t.alignment = align;
            t.raycastTarget = false;
            return t;
        }

        private TMP_InputField CloneInput(Transform parent, string name, Vector2 pos, Vector2 size, float fontSize)
        {
            TMP_InputField f;
            if (_inputT != null)
            {
                // The clone is stripped of game scripts and has its events reset, so listeners
                // copied from the template never fire.
                GameObject go = Instantiate(_inputT.gameObject, parent);
                go.name = name;
                go.SetActive(true);
                StripVanilla(go);
                f = go.GetComponent<TMP_InputField>();
                ResetEvents(f);
                Place((RectTransform)go.transform, pos, size);
            }
            else
            {
                RectTransform rt = NewRect(name, parent, pos, size);
                rt.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
                // In the fallback, the text area is inset by 16 horizontally and 6 vertically, and
                // RectMask2D clips text that overflows it.
                RectTransform ta = NewRect("TextArea", rt, Vector2.zero, size - new Vector2(16f, 6f));
                ta.gameObject.AddComponent<RectMask2D>();
                TextMeshProUGUI txt = NewRect("Text", ta, Vector2.zero, size - new Vector2(16f, 6f)).gameObject.AddComponent<TextMeshProUGUI>();
                txt.alignment = TextAlignmentOptions.MidlineLeft;
                f = rt.gameObject.AddComponent<TMP_InputField>();
                f.textViewport = ta;
                f.textComponent = txt;
            }
            // Both branches become single-line fields with the requested point size.
            f.lineType = TMP_InputField.LineType.SingleLine;
            f.pointSize = fontSize;
            return f;
        }

        private static Slider MakeSlider(Transform parent, Vector2 pos, float width, Color fill, UnityEngine.Events.UnityAction<float> onChange)
        {
            RectTransform root = NewRect("Slider", parent, pos, new Vector2(width, 14f));
            root.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);

            // The fill stretches inside the 14 unit track with a 2 unit inset.
            RectTransform fillArea = Stretch(NewRect("FillArea", root, Vector2.zero, Vector2.zero), 2f, 2f);
            RectTransform fillRt = Stretch(NewRect("Fill", fillArea, Vector2.zero, Vector2.zero), 0f, 0f);
            Image fillImg = fillRt.gameObject.AddComponent<Image>();
            fillImg.color = fill;
            fillImg.raycastTarget = false;

            // The handle area is inset 6 units horizontally, half the 12 unit handle width, so the
            // handle stays within the track at 0 and 255.
            RectTransform handleArea = Stretch(NewRect("HandleArea", root, Vector2.zero, Vector2.zero), 6f, 0f);
            RectTransform handle = NewRect("Handle", handleArea, Vector2.zero, Vector2.zero);
            handle.sizeDelta = new Vector2(12f, 24f);
            Image handleImg = handle.gameObject.AddComponent<Image>();
            handleImg.color = new Color(1f, 0.88f, 0.6f);

            // The slider is added after its child rects exist so fillRect and handleRect can be
            // assigned. Its 0 to 255 whole-number range matches the color bytes.
            Slider s = root.gameObject.AddComponent<Slider>();
            s.fillRect = fillRt;
            s.handleRect = handle;
            s.targetGraphic = handleImg;
            s.direction = Slider.Direction.LeftToRight;
            s.minValue = 0f;
            s.maxValue = 255f;
            s.wholeNumbers = true;
            s.onValueChanged.AddListener(onChange);

            // Sliders have no onClick, so pressing the pointer on the track plays the click sound.
            EventTrigger et = root.gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            entry.callback.AddListener(delegate { PlayClick(); });
            et.triggers.Add(entry);
            return s;
        }

        private static RectTransform Stretch(RectTransform rt, float padX, float padY)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(padX, padY);
            rt.offsetMax = new Vector2(-padX, -padY);
            return rt;
        }

        private static void Separator(Transform parent, float y)
        {
            RectTransform rt = NewRect("Separator", parent, new Vector2(0f, y), new Vector2(640f, 2f));
            Image img = rt.gameObject.AddComponent<Image>();
            img.color = new Color(0.25f, 0.15f, 0.08f, 0.6f);
            img.raycastTarget = false;
        }

        /// <summary>
        /// Clones the game button when one was captured, with its old listeners cleared and its
        /// label replaced. Otherwise it builds a flat brown button. The click handler adds the
        /// grace check and the sound.
        /// </summary>
        private Button MakeButton(Transform parent, string text, Vector2 pos, Vector2 size, UnityEngine.Events.UnityAction onClick)
        {
            Button b;
            if (_buttonT != null)
            {
                GameObject go = Instantiate(_buttonT.gameObject, parent);
                go.name = "Btn_" + text;
                go.SetActive(true);
                StripVanilla(go);
                b = go.GetComponent<Button>();
                // Resetting events drops the template's serialized onClick targets, so only the
                // listener added below runs.
                ResetEvents(b);
                TMP_Text t = go.GetComponentInChildren<TMP_Text>(true);
                // Auto-sizing with a 12 point minimum lets longer labels shrink to fit.
                if (t != null) { t.text = text; t.enableAutoSizing = true; t.fontSizeMin = 12f; }
            }
            else
            {
                RectTransform rt = NewRect("Btn_" + text, parent, pos, size);
                Image img = rt.gameObject.AddComponent<Image>();
                img.color = new Color(0.30f, 0.22f, 0.15f, 1f);
                b = rt.gameObject.AddComponent<Button>();
                b.targetGraphic = img;
                TextMeshProUGUI lbl = NewRect("Text", rt, Vector2.zero, size).gameObject.AddComponent<TextMeshProUGUI>();
                lbl.text = text; lbl.fontSize = 20f; lbl.alignment = TextAlignmentOptions.Center; lbl.raycastTarget = false;
            }
            Place((RectTransform)b.transform, pos, size);
            // Forced on because the template may be disabled. AddTypeButton can turn it off again
            // afterwards.
            b.interactable = true;
            b.onClick.AddListener(delegate
            {
                // Clicks in the first 0.3 seconds after opening are ignored.
                if (Time.unscaledTime - _openedAt < 0.3f) return;
                PlayClick();
                onClick();
            });
            return b;
        }

        // remove das copias os scripts do jogo e os filhos de dica (hint/gamepad/keyboard/MISSING).
        // IsPureUI mantem os componentes de UnityEngine e TMPro.
        private static void StripVanilla(GameObject go)
        {
            // DestroyImmediate removes scripts at once, so the callers' GetComponent calls right
            // after see the stripped object. Components outside UnityEngine and TMPro are removed.
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == null || IsPureUI(mb)) continue;
                UnityEngine.Object.DestroyImmediate(mb);
            }
            // Removing a parent also removes its children, so later entries in the array become
            // destroyed. The Unity null check then skips them.
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                if (t == null || t == go.transform) continue;
                string n = t.name.ToLowerInvariant();
                TMP_Text txt = t.GetComponent<TMP_Text>();
                // A text child whose content contains "MISSING" is removed along with hint,
                // gamepad and keyboard children.
                bool missing = txt != null && txt.text.Contains("MISSING");
                if (n.Contains("hint") || n.Contains("gamepad") || n.Contains("keyboard") || missing)
                    UnityEngine.Object.DestroyImmediate(t.gameObject);
            }
        }

        private static bool IsPureUI(MonoBehaviour mb)
        {
            // TMP_InputField and anything in UnityEngine or TMPro namespaces are kept.
            if (mb is TMP_InputField) return true;
            string ns = mb.GetType().Namespace ?? "";
            return ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro");
        }

        // acha o som do botao nativo (ButtonSfx.m_sfxPrefab) uma vez: primeiro no botao
        // modelo, depois em qualquer ButtonSfx carregado
        internal static void FindClickSfx(Button template)
        {
            // Returns early once a sound is cached or a search has already run.
            if (_clickSfx != null || _sfxSearched) return;
            _sfxSearched = true;
            // ButtonSfx is resolved by name at runtime through AccessTools.
            Type sfxType = AccessTools.TypeByName("ButtonSfx");
            if (sfxType == null) return;
            Component c = template != null ? template.GetComponent(sfxType) : null;
            if (c != null) _clickSfx = Traverse.Create(c).Field("m_sfxPrefab").GetValue<GameObject>();
            if (_clickSfx != null) return;
            // FindObjectsOfTypeAll also returns inactive objects. The first one with a non-null
            // prefab wins.
            foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(sfxType))
            {
                _clickSfx = Traverse.Create(o).Field("m_sfxPrefab").GetValue<GameObject>();
                if (_clickSfx != null) break;
            }
        }

        // instancia o prefab do som de clique
        internal static void PlayClick()
        {
            // Each click spawns a new instance of the sound prefab. Nothing plays when no prefab
            // was found.
            if (_clickSfx != null) UnityEngine.Object.Instantiate(_clickSfx);
        }

        // troca os UnityEvents serializados por instancias novas sem destruir os componentes
        private static void ResetEvents(Component c)
        {
            if (c == null) return;
            // The walk goes up to MonoBehaviour with DeclaredOnly at each level, so private event
            // fields declared in base classes are also replaced.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only concrete UnityEventBase fields are replaced. A type that cannot be
                    // constructed is skipped silently.
                    if (!typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract) continue;
                    try { f.SetValue(c, Activator.CreateInstance(f.FieldType)); } catch { }
                }
            }
        }
    }

    /// <summary>
    /// A Harmony prefix on TeleportWorld.Interact that always returns false, so the game's own
    /// Interact never runs.
    /// </summary>
    [HarmonyPatch(typeof(TeleportWorld), "Interact")]
    internal static class TeleportWorld_Interact_Patch
    {
        private static bool Prefix(TeleportWorld __instance, bool hold, ref bool __result)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // Hold interactions and invalid views report not handled. Any other interaction
            // reports handled, whether it opens the editor or shows the no-access message.
            __result = false;
            if (hold || nview == null || !nview.IsValid()) return false;
            __result = true;
            // Opens the editor only when PortalPerms.CanEdit allows it for the portal's stored
            // info. Otherwise the local player sees "$piece_noaccess".
            if (PortalPerms.CanEdit(PortalInfo.FromZDO(nview.GetZDO()))) PortalConfigUI.Open(nview);
            else if (Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$piece_noaccess");
            return false;
        }
    }
}
