/*
 * Plain data record of one contact: the two fixtures, its normal, position and point state.
 */
using Microsoft.Xna.Framework;

namespace Box2D.XNA.TestBed.Framework
{
    public struct ContactPoint
    {
        public Fixture fixtureA;
        public Fixture fixtureB;
        public Vector2 normal;
        public Vector2 position;
        public PointState state;
    }
}
