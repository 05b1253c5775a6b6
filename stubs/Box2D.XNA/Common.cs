// A small replacement for the Box2D.XNA physics library, written for this port.
// Common math and value types shared by the rest of the replacement.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public static class Settings
    {
        public const float FLT_EPSILON = 1.192092896e-07f;
        public const int MaxPolygonVertices = 8;
    }

    public enum BodyType
    {
        Static,
        Dynamic,
    }

    public enum ShapeType
    {
        Circle = 0,
        Polygon = 1,
    }

    public enum JointType
    {
        Revolute,
        Pulley,
    }

    public enum PointState
    {
    }

    /// <summary>2x2 matrix stored by columns; for a body it is the rotation by its angle.</summary>
    public struct Mat22
    {
        public Vector2 col1;
        public Vector2 col2;

        public Mat22(float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            col1 = new Vector2(c, s);
            col2 = new Vector2(-s, c);
        }
    }

    public struct Transform
    {
        public Vector2 Position;
        public Mat22 R;

        public Transform(Vector2 position, float angle)
        {
            Position = position;
            R = new Mat22(angle);
        }
    }

    /// <summary>Axis-aligned box.</summary>
    public struct AABB
    {
        public Vector2 lowerBound;
        public Vector2 upperBound;
    }

    public struct MassData
    {
        public float mass;
        public Vector2 center;
        /// <summary>Rotational inertia about the shape origin.</summary>
        public float I;
    }

    /// <summary>Two fixtures collide only when each mask has a bit of the other's category.</summary>
    public struct Filter
    {
        public ushort categoryBits;
        public ushort maskBits;
    }

    /// <summary>Two values with value semantics (copying the owner copies both).</summary>
    public struct Array2<T>
    {
        public T _0;
        public T _1;

        public T this[int index]
        {
            get
            {
                return index == 0 ? _0 : _1;
            }
            set
            {
                if (index == 0)
                {
                    _0 = value;
                }
                else
                {
                    _1 = value;
                }
            }
        }
    }

    public static class MathUtils
    {
        public static Vector2 Multiply(ref Mat22 a, Vector2 v) => new Vector2(a.col1.X * v.X + a.col2.X * v.Y, a.col1.Y * v.X + a.col2.Y * v.Y);

        /// <summary>Multiply by the transpose (the inverse of a rotation).</summary>
        public static Vector2 MultiplyT(ref Mat22 a, Vector2 v) => new Vector2(a.col1.X * v.X + a.col1.Y * v.Y, a.col2.X * v.X + a.col2.Y * v.Y);

        public static Vector2 Multiply(ref Transform t, Vector2 v) => t.Position + Multiply(ref t.R, v);

        public static Vector2 MultiplyT(ref Transform t, Vector2 v) => MultiplyT(ref t.R, v - t.Position);

        public static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

        /// <summary>Cross of a scalar (angular velocity) with a vector.</summary>
        public static Vector2 Cross(float s, Vector2 a) => new Vector2(-s * a.Y, s * a.X);
    }
}

namespace Box2D.XNA.TestBed.Framework
{
    /// <summary>Empty base for the test bed entries the game keeps.</summary>
    public class Test
    {
    }
}
