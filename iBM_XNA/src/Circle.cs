/*
 * Circle geometry plus a physics component that carries one; CircleComponent overrides
 * SetTransform so the circle's center follows every transform update, including the one made in
 * its constructor.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    class CircleComponent : PhysicsComponent
    {
        public Circle _circle;

        public CircleComponent(Vector2 center, float radius)
        {
            _circle = new Circle();

            SetTransform(center, 0.0f);
            _circle._radius = radius;
        }

        public CircleComponent()
        {
            _circle = new Circle();
        }

        public override void SetTransform(Vector2 center, float angle)
        {
            _circle._center = center;

            base.SetTransform(center, angle);
        }
    }

    public class Circle
    {
        public Vector2 _center;
        public float _radius;

        public Circle() 
        { 
        }

        public Circle(Vector2 center, float radius) 
        {
            _center = center;
            _radius = radius;
        }

        public bool IsInside(Vector2 point) 
        {
            // Compares squared lengths to avoid a square root; the test is strict, so with radius
            // 2 a point exactly 2 away counts as outside.
            if ((point - _center).LengthSquared() < _radius * _radius)
                return true;

            return false;
        }

        private Vector2 Center()
        {
            return _center;
        }
    }
}
