// Stand-in for XNA 3.1's math types (Microsoft.Xna.Framework): row vectors, right-handed.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public static float ToRadians(float degrees) { return degrees * (float)(Math.PI / 180.0); }
    }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public Vector2(float value) { X = value; Y = value; }
        public static Vector2 Zero { get { return new Vector2(); } }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(float value) { X = value; Y = value; Z = value; }
        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 One { get { return new Vector3(1); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Up { get { return UnitY; } }

        internal static Vector3 Normalize(Vector3 v) { return v * (1f / (float)Math.Sqrt(Dot(v, v))); }
        internal static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float amount) { return a + (b - a) * amount; }

        /// <summary>v * m, with v a row vector and w = 1.</summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity { get { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); } }

        public static Matrix CreateScale(Vector3 s) { return new Matrix(s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1); }
        public static Matrix CreateTranslation(Vector3 p) { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, p.X, p.Y, p.Z, 1); }

        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            Vector3 a = Vector3.Normalize(axis);
            float x = a.X, y = a.Y, z = a.Z, c = (float)Math.Cos(angle), s = (float)Math.Sin(angle), t = 1 - c;
            return new Matrix(t * x * x + c, t * x * y + s * z, t * x * z - s * y, 0,
                              t * x * y - s * z, t * y * y + c, t * y * z + s * x, 0,
                              t * x * z + s * y, t * y * z - s * x, t * z * z + c, 0,
                              0, 0, 0, 1);
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 target, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - target);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                              -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1);
        }

        /// <summary>
        /// This stub checks none of its arguments and divides through whatever values it gets;
        /// XNA's method throws ArgumentOutOfRangeException for a field of view outside 0 to pi, a
        /// near or far plane that is not positive, or near not below far.
        /// </summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far)
        {
            float h = 1f / (float)Math.Tan(fieldOfView / 2), w = h / aspectRatio;
            return new Matrix(w, 0, 0, 0, 0, h, 0, 0, 0, 0, far / (near - far), -1, 0, 0, near * far / (near - far), 0);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(
                a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
                a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43, a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
                a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
                a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43, a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
                a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
                a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43, a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
                a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41, a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
                a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43, a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
        }
    }

    /// <summary>
    /// Empty in this stub, unlike XNA's Rectangle, which has X, Y, Width and Height and methods
    /// such as Contains and Intersects.
    /// </summary>
    public struct Rectangle
    {
    }

    public enum ContainmentType { Disjoint, Contains, Intersects }

    public struct BoundingBox
    {
        public Vector3 Min, Max;

        public ContainmentType Contains(BoundingBox box)
        {
            if (Max.X < box.Min.X || Min.X > box.Max.X || Max.Y < box.Min.Y || Min.Y > box.Max.Y || Max.Z < box.Min.Z || Min.Z > box.Max.Z)
                return ContainmentType.Disjoint;
            if (Min.X <= box.Min.X && box.Max.X <= Max.X && Min.Y <= box.Min.Y && box.Max.Y <= Max.Y && Min.Z <= box.Min.Z && box.Max.Z <= Max.Z)
                return ContainmentType.Contains;
            return ContainmentType.Intersects;
        }
    }
}
