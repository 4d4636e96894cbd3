// Stand-in for the SimplySim engine's maths types. Matrices here are column-vector rotations
// (v' = M * v), the transpose of XNA's row-vector convention.
using System;

namespace SimplySim.Maths
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 UnitZ { get { return new Vector3(0, 0, 1); } }

        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        public Vector3 Unit
        {
            get
            {
                float length = Length;
                return length == 0 ? this : this * (1 / length);
            }
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator *(Vector3 v, float s)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vector3 operator *(float s, Vector3 v)
        {
            return v * s;
        }
    }

    public struct Quaternion
    {
        public float W;
        public float X;
        public float Y;
        public float Z;

        public Quaternion(float w, float x, float y, float z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13;
        public float M21, M22, M23;
        public float M31, M32, M33;

        /// <summary>
        /// Entries row by row.
        /// </summary>
        public Matrix(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
        {
            M11 = m11; M12 = m12; M13 = m13;
            M21 = m21; M22 = m22; M23 = m23;
            M31 = m31; M32 = m32; M33 = m33;
        }

        public static Matrix Identity { get { return new Matrix(1, 0, 0, 0, 1, 0, 0, 0, 1); } }

        public static Vector3 operator *(Matrix m, Vector3 v)
        {
            return new Vector3(m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
                               m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
                               m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);
        }
    }

    /// <summary>
    /// A rigid pose: rotation M and translation t.
    /// </summary>
    public class TransformMatrix
    {
        public Matrix M;
        public Vector3 t;

        public TransformMatrix(Matrix m, Vector3 translation)
        {
            M = m;
            t = translation;
        }
    }
}
