// Stand-in for UnityEngine (the Unity engine): the math types the game calls - Vector2, Vector3, Quaternion, Color, Mathf, Random.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        /// <summary>
        /// Unity compares two Vector2 values with == to within 1e-5, but this stub defines no == or
        /// != for Vector2; only Equals is here, and it needs every component to match exactly.
        /// </summary>
        public override bool Equals(object _other) { return _other is Vector2 v && x == v.x && y == v.y; }
        public override int GetHashCode() { return HashCode.Combine(x, y); }
        public override string ToString() { return string.Format("({0:F2}, {1:F2})", x, y); }
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public Vector3(float _x, float _y)
        {
            x = _x;
            y = _y;
            z = 0f;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static float Distance(Vector3 _a, Vector3 _b) { return (_a - _b).magnitude; }

        public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t)
        {
            return LerpUnclamped(_a, _b, Mathf.Clamp01(_t));
        }

        public static Vector3 LerpUnclamped(Vector3 _a, Vector3 _b, float _t)
        {
            return new Vector3(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t, _a.z + (_b.z - _a.z) * _t);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        // As Unity: equal when closer than 1e-5.
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object _other) { return _other is Vector3 v && x == v.x && y == v.y && z == v.z; }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    [Serializable]
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float _x, float _y, float _z, float _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>
        /// Unity's order: z degrees around z, then x around x, then y around y.
        /// </summary>
        public static Quaternion Euler(float _x, float _y, float _z)
        {
            double hx = _x * Mathf.Deg2Rad * 0.5, hy = _y * Mathf.Deg2Rad * 0.5, hz = _z * Mathf.Deg2Rad * 0.5;
            double cx = Math.Cos(hx), sx = Math.Sin(hx), cy = Math.Cos(hy), sy = Math.Sin(hy), cz = Math.Cos(hz), sz = Math.Sin(hz);
            return new Quaternion(
                (float)(sx * cy * cz + cx * sy * sz),
                (float)(cx * sy * cz - sx * cy * sz),
                (float)(cx * cy * sz - sx * sy * cz),
                (float)(cx * cy * cz + sx * sy * sz));
        }

        public static Quaternion Euler(Vector3 _euler) { return Euler(_euler.x, _euler.y, _euler.z); }

        public static Quaternion AngleAxis(float _angle, Vector3 _axis)
        {
            Vector3 n = _axis.normalized;
            double h = _angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(h);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
        }

        public Vector3 eulerAngles
        {
            get
            {
                double sinX = 2.0 * (w * x - y * z);
                double ex, ey, ez;
                if (Math.Abs(sinX) < 0.99999)
                {
                    ex = Math.Asin(sinX);
                    ey = Math.Atan2(2.0 * (x * z + w * y), 1.0 - 2.0 * (x * x + y * y));
                    ez = Math.Atan2(2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z));
                }
                else
                {
                    ex = Math.PI / 2 * Math.Sign(sinX);
                    ey = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
                    ez = 0.0;
                }
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
        }

        private static float Wrap(double _radians)
        {
            double d = _radians * Mathf.Rad2Deg % 360.0;
            return (float)(d < 0 ? d + 360.0 : d);
        }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        public static Quaternion Lerp(Quaternion _a, Quaternion _b, float _t)
        {
            return LerpUnclamped(_a, _b, Mathf.Clamp01(_t));
        }

        public static Quaternion LerpUnclamped(Quaternion _a, Quaternion _b, float _t)
        {
            if (Dot(_a, _b) < 0f)
                _b = new Quaternion(-_b.x, -_b.y, -_b.z, -_b.w);
            return Normalize(new Quaternion(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t, _a.z + (_b.z - _a.z) * _t, _a.w + (_b.w - _a.w) * _t));
        }

        public static Quaternion Slerp(Quaternion _a, Quaternion _b, float _t)
        {
            _t = Mathf.Clamp01(_t);
            float dot = Dot(_a, _b);
            if (dot < 0f)
            {
                _b = new Quaternion(-_b.x, -_b.y, -_b.z, -_b.w);
                dot = -dot;
            }
            if (dot > 0.9995f)
                return LerpUnclamped(_a, _b, _t);
            double theta = Math.Acos(dot);
            double sin = Math.Sin(theta);
            float wa = (float)(Math.Sin((1 - _t) * theta) / sin), wb = (float)(Math.Sin(_t * theta) / sin);
            return new Quaternion(_a.x * wa + _b.x * wb, _a.y * wa + _b.y * wb, _a.z * wa + _b.z * wb, _a.w * wa + _b.w * wb);
        }

        private static Quaternion Normalize(Quaternion q)
        {
            float m = (float)Math.Sqrt(Dot(q, q));
            return m < 1e-6f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>
        /// Unity defines == for two quaternions that compares them by their dot product to within a
        /// small tolerance, but this stub defines no == or != for Quaternion; only Equals is here,
        /// and it needs all four components to match exactly.
        /// </summary>
        public override bool Equals(object _other) { return _other is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w; }
        public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
        public override string ToString() { return string.Format("({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
    }

    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public Color(float _r, float _g, float _b) : this(_r, _g, _b, 1f)
        {
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }

        // As Unity: equal when closer than 1e-5 as a four-vector.
        public static bool operator ==(Color p, Color q)
        {
            float dr = p.r - q.r, dg = p.g - q.g, db = p.b - q.b, da = p.a - q.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }

        public static bool operator !=(Color p, Color q) { return !(p == q); }

        public override bool Equals(object _other) { return _other is Color c && r == c.r && g == c.g && b == c.b && a == c.a; }
        public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static int Clamp(int _value, int _min, int _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
        public static float Clamp(float _value, float _min, float _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
        public static float Clamp01(float _value) { return Clamp(_value, 0f, 1f); }
        public static float Pow(float _f, float _p) { return (float)Math.Pow(_f, _p); }
        public static float Abs(float _f) { return Math.Abs(_f); }
        public static float Floor(float _f) { return (float)Math.Floor(_f); }
        public static int FloorToInt(float _f) { return (int)Math.Floor(_f); }
        public static int CeilToInt(float _f) { return (int)Math.Ceiling(_f); }
        public static int RoundToInt(float _f) { return (int)Math.Round(_f); }
        public static float Sin(float _f) { return (float)Math.Sin(_f); }
        public static float Cos(float _f) { return (float)Math.Cos(_f); }
        public static float Atan2(float _y, float _x) { return (float)Math.Atan2(_y, _x); }
        public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int _seed)
        {
            s_random = new System.Random(_seed);
        }

        /// <summary>Max exclusive; returns min when max is not above it.</summary>
        public static int Range(int _min, int _max)
        {
            return _max <= _min ? _min : s_random.Next(_min, _max);
        }

        /// <summary>Max inclusive.</summary>
        public static float Range(float _min, float _max)
        {
            return _min + (float)(Unit() * ((double)_max - _min));
        }

        private static double Unit()
        {
            return s_random.Next() / (double)(int.MaxValue - 1);
        }
    }
}
