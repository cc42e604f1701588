// Stand-in for the Unity engine: Vector3, Quaternion and Mathf, with the rotation math handed on to
// System.Numerics.
using System;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Distance(Vector3 a, Vector3 b) => Numerics.Vector3.Distance(a, b);

        public static implicit operator Numerics.Vector3(Vector3 v) => new Numerics.Vector3(v.x, v.y, v.z);
        public static implicit operator Vector3(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Quaternion
    {
        Numerics.Quaternion value;

        Quaternion(Numerics.Quaternion value) => this.value = value;

        public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);

        /// <summary>Degrees, applied Z first, then X, then Y.</summary>
        public static Quaternion Euler(Vector3 euler) => new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(
            euler.y * Mathf.Deg2Rad, euler.x * Mathf.Deg2Rad, euler.z * Mathf.Deg2Rad));

        public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(
            Numerics.Quaternion.CreateFromAxisAngle(Numerics.Vector3.Normalize(axis), angle * Mathf.Deg2Rad));

        /// <summary>Turns +z onto forward with world up kept up; a zero forward gives identity.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            float length = Numerics.Vector3.Distance(forward, Numerics.Vector3.Zero);
            if (length == 0)
            {
                return identity;
            }
            return Euler(new Vector3(Mathf.Asin(-forward.y / length) * Mathf.Rad2Deg, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Numerics.Vector3.Transform(v, q.value);
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Asin(float f) => MathF.Asin(f);
        /// <summary>
        /// Math.Clamp throws when min is greater than max, while Unity's Mathf.Clamp returns a
        /// value without throwing.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }
}
