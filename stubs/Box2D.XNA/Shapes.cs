// A small replacement for the Box2D.XNA physics library, written for this port.
// Collision shapes: circles and convex polygons, with their mass properties.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public abstract class Shape
    {
        public float _radius;

        public abstract ShapeType ShapeType { get; }

        public abstract Shape Clone();

        public abstract void ComputeMass(out MassData massData, float density);

        /// <summary>World-space bounding box of the shape under a transform.</summary>
        public abstract void ComputeAABB(out AABB aabb, ref Transform xf);
    }

    public class CircleShape : Shape
    {
        /// <summary>Centre in body coordinates.</summary>
        public Vector2 _p;

        public override ShapeType ShapeType => ShapeType.Circle;

        public override Shape Clone()
        {
            CircleShape copy = new CircleShape();
            copy._radius = _radius;
            copy._p = _p;
            return copy;
        }

        public override void ComputeMass(out MassData massData, float density)
        {
            massData.mass = density * (float)Math.PI * _radius * _radius;
            massData.center = _p;
            massData.I = massData.mass * (0.5f * _radius * _radius + _p.LengthSquared());
        }

        public override void ComputeAABB(out AABB aabb, ref Transform xf)
        {
            Vector2 c = MathUtils.Multiply(ref xf, _p);
            Vector2 r = new Vector2(_radius, _radius);
            aabb.lowerBound = c - r;
            aabb.upperBound = c + r;
        }
    }

    public class PolygonShape : Shape
    {
        public Vector2[] _vertices = new Vector2[Settings.MaxPolygonVertices];
        public Vector2[] _normals = new Vector2[Settings.MaxPolygonVertices];
        public int _vertexCount;

        public override ShapeType ShapeType => ShapeType.Polygon;

        public override Shape Clone()
        {
            PolygonShape copy = new PolygonShape();
            copy._radius = _radius;
            copy._vertexCount = _vertexCount;
            copy._vertices = (Vector2[])_vertices.Clone();
            copy._normals = (Vector2[])_normals.Clone();
            return copy;
        }

        /// <summary>Copies a convex polygon; either winding is accepted and stored counter-clockwise.</summary>
        public void Set(Vector2[] vertices, int count)
        {
            _vertexCount = count;
            // A count above MaxPolygonVertices grows both arrays here, while Box2D asserts that
            // count lies between 3 and MaxPolygonVertices.
            if (_vertices.Length < count)
            {
                _vertices = new Vector2[count];
                _normals = new Vector2[count];
            }
            float area = 0.0f;
            for (int i = 0; i < count; ++i)
            {
                area += MathUtils.Cross(vertices[i], vertices[(i + 1) % count]);
            }
            for (int i = 0; i < count; ++i)
            {
                _vertices[i] = area >= 0.0f ? vertices[i] : vertices[count - 1 - i];
            }
            UpdateNormals();
        }

        public void SetAsBox(float hx, float hy)
        {
            _vertexCount = 4;
            _vertices[0] = new Vector2(-hx, -hy);
            _vertices[1] = new Vector2(hx, -hy);
            _vertices[2] = new Vector2(hx, hy);
            _vertices[3] = new Vector2(-hx, hy);
            UpdateNormals();
        }

        void UpdateNormals()
        {
            for (int i = 0; i < _vertexCount; ++i)
            {
                Vector2 e = _vertices[(i + 1) % _vertexCount] - _vertices[i];
                Vector2 n = new Vector2(e.Y, -e.X);
                float len = n.Length();
                // A zero-length edge gets a zero normal here, where Box2D asserts that every edge
                // is longer than epsilon.
                _normals[i] = len > Settings.FLT_EPSILON ? n / len : Vector2.Zero;
            }
        }

        public override void ComputeMass(out MassData massData, float density)
        {
            // Fan of triangles from the origin: area, first moment and second moment.
            float area = 0.0f;
            float inertia = 0.0f;
            Vector2 moment = Vector2.Zero;
            Vector2 average = Vector2.Zero;
            for (int i = 0; i < _vertexCount; ++i)
            {
                Vector2 a = _vertices[i];
                Vector2 b = _vertices[(i + 1) % _vertexCount];
                float d = MathUtils.Cross(a, b);
                area += 0.5f * d;
                moment += (0.5f * d / 3.0f) * (a + b);
                inertia += d / 12.0f * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b));
                average += a;
            }
            massData.mass = density * area;
            massData.I = density * inertia;
            // Box2D asserts a positive area. Here a flat or empty polygon takes the vertex
            // average, or the origin, as its centre.
            if (area > Settings.FLT_EPSILON)
            {
                massData.center = moment / area;
            }
            else
            {
                massData.center = _vertexCount > 0 ? average / _vertexCount : Vector2.Zero;
            }
        }

        public override void ComputeAABB(out AABB aabb, ref Transform xf)
        {
            Vector2 lower = new Vector2(float.MaxValue);
            Vector2 upper = new Vector2(-float.MaxValue);
            for (int i = 0; i < _vertexCount; ++i)
            {
                Vector2 v = MathUtils.Multiply(ref xf, _vertices[i]);
                lower = Vector2.Min(lower, v);
                upper = Vector2.Max(upper, v);
            }
            // Box2D also widens a polygon's box by _radius on every side; this stub uses the bare
            // vertex bounds.
            aabb.lowerBound = lower;
            aabb.upperBound = upper;
        }
    }
}
