// Stand-in for the game's RWCustom helpers (vector, angle, easing and colour maths) and its
// extensible enums. Angles are degrees, 0 pointing up and growing clockwise.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RWCustom
{
    /// <summary>
    /// This stub has only the two fields, ToVector2 and ToString. The game's IntVector2 also has
    /// arithmetic operators.
    /// </summary>
    public struct IntVector2
    {
        public int x, y;
        public IntVector2(int x, int y) { this.x = x; this.y = y; }
        public Vector2 ToVector2() => new Vector2(x, y);
        public override string ToString() => $"({x}, {y})";
    }

    public static class Custom
    {
        public static Vector2 DirVec(Vector2 a, Vector2 b) => (b - a).normalized;

        public static Vector2 DegToVec(float deg)
        {
            double r = deg * Math.PI / 180.0;
            return new Vector2((float)Math.Sin(r), (float)Math.Cos(r));
        }

        public static float VecToDeg(Vector2 v) => (float)(Math.Atan2(v.x, v.y) * 180.0 / Math.PI);

        public static float AimFromOneVectorToAnother(Vector2 a, Vector2 b) => VecToDeg(b - a);

        public static Vector2 PerpendicularVector(Vector2 v) => new Vector2(-v.y, v.x).normalized;

        public static Vector2 RNV() => DegToVec(UnityEngine.Random.value * 360f);

        public static bool DistLess(Vector2 a, Vector2 b, float dist) => Vector2.Distance(a, b) < dist;

        public static int IntClamp(int v, int min, int max) => v < min ? min : (v > max ? max : v);

        /// <summary>True when p lies inside the quadrilateral a-b-c-d (corners in order, either winding).</summary>
        public static bool PointInPoly4(Vector2 p, Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            Vector2[] poly = { a, b, c, d };
            bool inside = false;
            for (int i = 0, j = 3; i < 4; j = i++)
            {
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>Cubic Bezier from A to B, with A's handle point cA and B's handle point cB.</summary>
        public static Vector2 Bezier(Vector2 A, Vector2 cA, Vector2 B, Vector2 cB, float f)
        {
            float u = 1f - f;
            return A * (u * u * u) + cA * (3f * u * u * f) + cB * (3f * u * f * f) + B * (f * f * f);
        }

        public static float LerpMap(float val, float fromA, float fromB, float toA, float toB) => Mathf.Lerp(toA, toB, Mathf.InverseLerp(fromA, fromB, val));

        /// <summary>Lerps from toward to, then steps a further tick toward it without passing it.</summary>
        public static float LerpAndTick(float from, float to, float lerp, float tick)
        {
            float v = Mathf.LerpUnclamped(from, to, lerp);
            return v < to ? Math.Min(v + tick, to) : Math.Max(v - tick, to);
        }

        private const float Back = 1.70158f;
        public static float LerpBackEaseIn(float a, float b, float t) { t = Mathf.Clamp01(t); return Mathf.LerpUnclamped(a, b, (Back + 1f) * t * t * t - Back * t * t); }
        public static float LerpBackEaseOut(float a, float b, float t) { t = Mathf.Clamp01(t) - 1f; return Mathf.LerpUnclamped(a, b, 1f + (Back + 1f) * t * t * t + Back * t * t); }

        public static float LerpElasticEaseOut(float a, float b, float t)
        {
            t = Mathf.Clamp01(t);
            float e = t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            return Mathf.LerpUnclamped(a, b, e);
        }

        public static Color HSL2RGB(float h, float s, float l)
        {
            h = (h % 1f + 1f) % 1f;
            if (s <= 0f) return new Color(l, l, l);
            float q = l < 0.5f ? l * (1f + s) : l + s - l * s, p = 2f * l - q;
            return new Color(Hue(p, q, h + 1f / 3f), Hue(p, q, h), Hue(p, q, h - 1f / 3f));
        }

        private static float Hue(float p, float q, float t)
        {
            if (t < 0f) t += 1f;
            if (t > 1f) t -= 1f;
            if (t < 1f / 6f) return p + (q - p) * 6f * t;
            if (t < 0.5f) return q;
            if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
            return p;
        }

        public static Color Vec3ToColor(Vector3 v) => new Color(v.x, v.y, v.z);

        /// <summary>
        /// This stub always returns the same font name. The game chooses the font name by the
        /// current language.
        /// </summary>
        public static string GetFont() => "font";
    }
}

/// <summary>The game's extensible enum: a named value, registered in its type's list when asked.</summary>
public class ExtEnum<T> where T : ExtEnum<T>
{
    /// <summary>
    /// This stub keeps the registered names in a plain list. The game's ExtEnum keeps them in an
    /// ExtEnumType object.
    /// </summary>
    public static readonly List<string> values = new List<string>();
    public readonly string value;
    public readonly int index;

    public ExtEnum(string value, bool register = false)
    {
        this.value = value;
        if (register && !values.Contains(value)) values.Add(value);
        index = values.IndexOf(value);
    }

    public override string ToString() => value;
    public override bool Equals(object obj) => obj is ExtEnum<T> e && e.value == value;
    public override int GetHashCode() => value.GetHashCode();
    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
}
