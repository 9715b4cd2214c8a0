// Stand-in for the game's map: small and large mode, pins, the game's pin icons as blank
// placeholder sprites, and a plain screen-to-world mapping (screen x, y = world x, z) for clicks.
// Update, UpdatePins and the left and right map clicks are methods the mod's patches hook.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }

    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea }

    public class SpriteData
    {
        public PinType m_name;
        public Sprite m_icon;
    }

    public class PinData
    {
        public string m_name;
        public Sprite m_icon;
        public RectTransform m_uiElement;
        public Image m_iconElement;
    }

    public static Minimap instance;
    public List<SpriteData> m_icons = new List<SpriteData>();
    public float m_removeRadius = 128f;
    private float m_largeZoom = 0.1f;
    private Vector3 m_mapOffset;
    private MapMode m_mode = MapMode.Small;
    private readonly List<PinData> m_pins = new List<PinData>();

    private void Awake()
    {
        instance = this;
        foreach (PinType type in Enum.GetValues(typeof(PinType)))
            if (type != PinType.None)
                m_icons.Add(new SpriteData { m_name = type, m_icon = new Sprite(type.ToString()) });
    }

    public static bool IsOpen() => instance && instance.m_mode == MapMode.Large;

    public void SetMapMode(MapMode mode) => m_mode = mode;

    public List<PinData> GetPins() => m_pins;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        var pin = new PinData { m_name = name };
        pin.m_icon = m_icons.Find(i => i.m_name == type)?.m_icon;
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        if (pin.m_uiElement)
            Destroy(pin.m_uiElement.gameObject);
        m_pins.Remove(pin);
    }

    public Vector3 WorldToScreenPoint(Vector3 world) => new Vector3(world.x, world.z, 0f);

    private Vector3 ScreenToWorldPoint(Vector3 screen) => new Vector3(screen.x, 0f, screen.y);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (m_mode != MapMode.Large)
            return;
        if (Input.GetMouseButtonDown(0))
            OnMapLeftClick();
        if (Input.GetMouseButtonDown(1))
            OnMapRightClick();
        UpdatePins();
    }

    // The game pings the map here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMapLeftClick()
    {
    }

    // The game removes the pin under the mouse here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMapRightClick()
    {
    }

    // Gives each pin its marker on the large map, white until someone colours it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePins()
    {
        foreach (PinData pin in m_pins)
        {
            if (pin.m_uiElement)
                continue;
            var go = new GameObject("pin", typeof(RectTransform));
            pin.m_uiElement = (RectTransform)go.transform;
            pin.m_iconElement = go.AddComponent<Image>();
            pin.m_iconElement.sprite = pin.m_icon;
        }
    }
}
