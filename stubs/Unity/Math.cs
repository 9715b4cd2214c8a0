// Stand-in for UnityEngine's value types and static helpers: vectors, rotations, colours,
// Mathf, ColorUtility, Time, Input (set by the host each frame) and Cursor.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Unity's order: z, then x, then y, in degrees.
        public static Quaternion Euler(float x, float y, float z)
        {
            double rx = x * Math.PI / 360.0, ry = y * Math.PI / 360.0, rz = z * Math.PI / 360.0;
            double sx = Math.Sin(rx), cx = Math.Cos(rx), sy = Math.Sin(ry), cy = Math.Cos(ry), sz = Math.Sin(rz), cz = Math.Cos(rz);
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), with u the vector part.
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static implicit operator Color32(Color c) =>
            new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        private static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp(v, 0f, 1f) * 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Abs(float v) => Math.Abs(v);
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int CeilToInt(float v) => (int)Math.Ceiling(v);
    }

    public static class ColorUtility
    {
        // "#RGB", "#RGBA", "#RRGGBB" and "#RRGGBBAA", hex digits of either case.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 0f);
            // Only "#"-prefixed hex strings succeed in this stub, unlike Unity, which also accepts
            // a set of colour names such as "red" or "blue".
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#')
                return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char ch in hex)
                    wide += new string(ch, 2);
                hex = wide;
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                return false;
            byte Part(int i) => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            color = new Color32(Part(0), Part(1), Part(2), hex.Length == 8 ? Part(3) : (byte)255);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// In this stub this clock moves only when Frame.Step adds its dt, unlike Unity, where
        /// realtimeSinceStartup follows the real clock even when frames stall.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
    }

    // Unity's key numbers, so Alpha1..Alpha9 and Keypad1..Keypad9 run consecutively.
    public enum KeyCode
    {
        Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271
    }

    // Keys and mouse buttons pressed this frame, and the mouse position: all set by the host.
    public static class Input
    {
        private static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        private static readonly HashSet<int> _buttons = new HashSet<int>();
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => _buttons.Contains(button);
        public static void PressKey(KeyCode key) => _keys.Add(key);
        public static void PressMouseButton(int button) => _buttons.Add(button);

        internal static void EndFrame()
        {
            _keys.Clear();
            _buttons.Clear();
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; }
    }
}
