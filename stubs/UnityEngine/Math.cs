// Stand-in for Unity's UnityEngine (not the real engine): vectors, quaternions, colours, rects, bounds, Mathf, ColorUtility.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) { var d = a - b; return d.x * d.x + d.y * d.y + d.z * d.z < 9.99999944E-11f; }
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Min(Vector3 a, Vector3 b) => new(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public override bool Equals(object o) => o is Vector3 v && v.x == x && v.y == y && v.z == z;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new(v.x + q.w * tx + q.y * tz - q.z * ty, v.y + q.w * ty + q.z * tx - q.x * tz, v.z + q.w * tz + q.x * ty - q.y * tx);
        }
        static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public static Quaternion Inverse(Quaternion q) { var n = Dot(q, q); return n == 0 ? q : new(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public static Quaternion Euler(float x, float y, float z)
        {
            static Quaternion H(float deg, int axis)
            {
                float a = deg * Mathf.Deg2Rad / 2, s = MathF.Sin(a);
                return new(axis == 0 ? s : 0, axis == 1 ? s : 0, axis == 2 ? s : 0, MathF.Cos(a));
            }
            return H(y, 1) * H(x, 0) * H(z, 2);
        }
        public Vector3 eulerAngles
        {
            get
            {
                double X = x, Y = y, Z = z, W = w, r12 = 2 * (Y * Z - W * X), r02 = 2 * (X * Z + W * Y), r22 = 1 - 2 * (X * X + Y * Y);
                double r10 = 2 * (X * Y + W * Z), r11 = 1 - 2 * (X * X + Z * Z), r20 = 2 * (X * Z - W * Y), r00 = 1 - 2 * (Y * Y + Z * Z), cx = Math.Sqrt(r10 * r10 + r11 * r11);
                double ex = Math.Atan2(-r12, cx), ey, ez;
                if (cx > 1e-6) { ey = Math.Atan2(r02, r22); ez = Math.Atan2(r10, r11); }
                else { ey = Math.Atan2(-r20, r00); ez = 0; }
                static float N(double rad) { var d = (float)Math.Round(rad * 180 / Math.PI, 4) % 360; if (d < 0) d += 360; return d >= 360 ? 0 : d + 0f; }
                return new(N(ex), N(ey), N(ez));
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1) { }
        public static Color white => new(1, 1, 1);
        public static Color black => new(0, 0, 0);
        public override bool Equals(object o) => o is Color c && c.r == r && c.g == g && c.b == b && c.a == a;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Rect
    {
        /// <summary>
        /// All four arguments are ignored and nothing is stored in this stub, unlike Unity's Rect,
        /// which keeps x, y, width and height.
        /// </summary>
        public Rect(float x, float y, float width, float height) { }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        void SetMinMax(Vector3 lo, Vector3 hi) { extents = (hi - lo) * 0.5f; center = lo + extents; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
    }

    public struct Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public static float Round(float f) => MathF.Round(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0, 1);
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, string> names = new()
        {
            ["red"] = "FF0000", ["cyan"] = "00FFFF", ["blue"] = "0000FF", ["darkblue"] = "0000A0", ["lightblue"] = "ADD8E6",
            ["purple"] = "800080", ["yellow"] = "FFFF00", ["lime"] = "00FF00", ["fuchsia"] = "FF00FF", ["white"] = "FFFFFF",
            ["silver"] = "C0C0C0", ["grey"] = "808080", ["gray"] = "808080", ["black"] = "000000", ["orange"] = "FFA500",
            ["brown"] = "A52A2A", ["maroon"] = "800000", ["green"] = "008000", ["olive"] = "808000", ["navy"] = "000080",
            ["teal"] = "008080", ["aqua"] = "00FFFF", ["magenta"] = "FF00FF",
        };
        static int B(float f) => (int)MathF.Round(Mathf.Clamp01(f) * 255);
        public static string ToHtmlStringRGBA(Color c) => $"{B(c.r):X2}{B(c.g):X2}{B(c.b):X2}{B(c.a):X2}";
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(s)) return false;
            string h;
            if (s[0] == '#')
            {
                h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(Array.ConvertAll(h.ToCharArray(), ch => new string(ch, 2)));
                if (h.Length != 6 && h.Length != 8) return false;
            }
            else if (!names.TryGetValue(s.ToLowerInvariant(), out h)) return false;
            if (h.Length == 6) h += "FF";
            if (!uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }
}
