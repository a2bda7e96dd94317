// Stand-in for Monocle.Calc and Monocle.Ease: the engine's maths helpers and easing curves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle {
    /// <summary>
    /// Imitates Monocle's Calc and Ease: random helpers as extensions on System.Random, clamping,
    /// mapping and approach functions, vector helpers, hex colour parsing and easing curves, where
    /// most Out curves are their In curve mirrored by Invert and most InOut curves join a pair with
    /// Follow, running the first over the first half of t and the second over the rest.
    /// </summary>
    public static class Calc {
        public static Random Random = new Random();

        public static float NextFloat(this Random random) => (float) random.NextDouble();
        public static float NextFloat(this Random random, float max) => random.NextFloat() * max;
        public static float Range(this Random random, float min, float max) => min + random.NextFloat(max - min);
        public static int Range(this Random random, int min, int max) => min + random.Next(max - min);
        public static bool Chance(this Random random, float chance) => random.NextFloat() < chance;
        public static T Choose<T>(this Random random, params T[] choices) => choices[random.Next(choices.Length)];
        public static T Choose<T>(this Random random, List<T> choices) => choices[random.Next(choices.Count)];

        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
        public static float Approach(float val, float target, float maxMove) =>
            val <= target ? Math.Min(val + maxMove, target) : Math.Max(val - maxMove, target);
        public static Vector2 Approach(Vector2 val, Vector2 target, float maxMove) {
            if (maxMove == 0f || val == target) return val;
            Vector2 diff = target - val;
            return diff.Length() < maxMove ? target : val + SafeNormalize(diff) * maxMove;
        }
        public static float Map(float val, float min, float max, float newMin = 0f, float newMax = 1f) =>
            (val - min) / (max - min) * (newMax - newMin) + newMin;
        public static float ClampedMap(float val, float min, float max, float newMin = 0f, float newMax = 1f) =>
            MathHelper.Clamp((val - min) / (max - min), 0f, 1f) * (newMax - newMin) + newMin;
        public static float LerpClamp(float value1, float value2, float lerp) => MathHelper.Lerp(value1, value2, MathHelper.Clamp(lerp, 0f, 1f));
        public static float YoYo(float value) => value <= 0.5f ? value * 2f : 1f - (value - 0.5f) * 2f;
        public static float Angle(this Vector2 vector) => (float) Math.Atan2(vector.Y, vector.X);
        public static float Angle(Vector2 from, Vector2 to) => (float) Math.Atan2(to.Y - from.Y, to.X - from.X);
        public static Vector2 AngleToVector(float angleRadians, float length) =>
            new Vector2((float) Math.Cos(angleRadians) * length, (float) Math.Sin(angleRadians) * length);
        public static Vector2 SafeNormalize(this Vector2 vec) => SafeNormalize(vec, Vector2.Zero);
        public static Vector2 SafeNormalize(this Vector2 vec, Vector2 ifZero) => vec == Vector2.Zero ? ifZero : Vector2.Normalize(vec);
        public static Vector2 Perpendicular(this Vector2 vector) => new Vector2(-vector.Y, vector.X);
        public static Vector2 Floor(this Vector2 val) => new Vector2((float) Math.Floor(val.X), (float) Math.Floor(val.Y));
        public static Vector2 Round(this Vector2 val) => new Vector2((float) Math.Round(val.X), (float) Math.Round(val.Y));

        public static Vector2 ClosestTo(this IEnumerable<Vector2> list, Vector2 to) {
            List<Vector2> all = list.ToList();
            if (all.Count == 0) throw new ArgumentOutOfRangeException(nameof(list), "no points");
            return all.OrderBy(v => Vector2.DistanceSquared(v, to)).First();
        }

        public static Color HexToColor(string hex) {
            hex = hex.Trim().TrimStart('#');
            if (hex.Length < 6) return Color.White;
            int Digit(int i) => Uri.IsHexDigit(hex[i]) ? Uri.FromHex(hex[i]) : 0;
            int r = Digit(0) * 16 + Digit(1);
            int g = Digit(2) * 16 + Digit(3);
            int b = Digit(4) * 16 + Digit(5);
            int a = hex.Length >= 8 ? int.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : 255;
            return new Color(r, g, b, a);
        }
    }

    public static class Ease {
        public delegate float Easer(float t);

        public static readonly Easer Linear = t => t;
        public static readonly Easer SineIn = t => -(float) Math.Cos(MathHelper.PiOver2 * t) + 1f;
        public static readonly Easer SineOut = t => (float) Math.Sin(MathHelper.PiOver2 * t);
        public static readonly Easer SineInOut = t => -(float) Math.Cos(MathHelper.Pi * t) / 2f + 0.5f;
        public static readonly Easer QuadIn = t => t * t;
        public static readonly Easer QuadOut = Invert(QuadIn);
        public static readonly Easer QuadInOut = Follow(QuadIn, QuadOut);
        public static readonly Easer CubeIn = t => t * t * t;
        public static readonly Easer CubeOut = Invert(CubeIn);
        public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);
        public static readonly Easer QuintIn = t => t * t * t * t * t;
        public static readonly Easer QuintOut = Invert(QuintIn);
        public static readonly Easer QuintInOut = Follow(QuintIn, QuintOut);
        public static readonly Easer ExpoIn = t => (float) Math.Pow(2, 10 * (t - 1));
        public static readonly Easer ExpoOut = Invert(ExpoIn);
        public static readonly Easer ExpoInOut = Follow(ExpoIn, ExpoOut);
        public static readonly Easer BackIn = t => t * t * (2.70158f * t - 1.70158f);
        public static readonly Easer BackOut = Invert(BackIn);
        public static readonly Easer BackInOut = Follow(BackIn, BackOut);
        public static readonly Easer BigBackIn = t => t * t * (4f * t - 3f);
        public static readonly Easer BigBackOut = Invert(BigBackIn);
        public static readonly Easer BigBackInOut = Follow(BigBackIn, BigBackOut);
        public static readonly Easer ElasticIn = t => 1f - ElasticOut(1f - t);
        public static readonly Easer ElasticOut = t => t == 1f ? 1f : 1f - (float) (Math.Pow(2, -10 * t) * Math.Cos(t * 20.94f)) ;
        public static readonly Easer ElasticInOut = Follow(ElasticIn, ElasticOut);
        public static readonly Easer BounceIn = t => 1f - BounceOut(1f - t);
        public static readonly Easer BounceOut = t => {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        };
        public static readonly Easer BounceInOut = Follow(BounceIn, BounceOut);

        public static Easer Invert(Easer easer) => t => 1f - easer(1f - t);
        public static Easer Follow(Easer first, Easer second) => t => t <= 0.5f ? first(t * 2f) / 2f : second(t * 2f - 1f) / 2f + 0.5f;
    }
}
