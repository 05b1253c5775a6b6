/*
 * A 2D position and rotation angle; the constructors, SetIdentity and Set only assign the two
 * fields, and the default constructor and SetIdentity both give the origin at angle zero.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    public class Transform
    {
        public Vector2 _position;
        public float _angle;

        public Transform() 
        {
            _position = new Vector2(0f, 0f);
            _angle = 0f;
        }

        public Transform(Vector2 position, float angle)
        {
            _position = position;
            _angle = angle;
        }

        public void SetIdentity()
        {
            _position = new Vector2(0f, 0f);
            _angle = 0f;
        }

        public void Set(Vector2 p, float angle)
        {
            _position = p;
            _angle = angle;
        }

        public float GetAngle()
        {
            return _angle;
        }
    }
}
