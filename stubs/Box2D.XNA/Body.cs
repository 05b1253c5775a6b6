// A small replacement for the Box2D.XNA physics library, written for this port.
// Rigid bodies and the fixtures (shape + material + filter) attached to them.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    /// <summary>
    /// Keeps only type, position, user data and active, unlike Box2D.XNA's BodyDef, which also has
    /// angle, velocities, damping, bullet and sleep settings; here every body starts at angle 0
    /// with zero velocity.
    /// </summary>
    public class BodyDef
    {
        public BodyType type = BodyType.Static;
        public Vector2 position;
        public object userData;
        public bool active = true;
    }

    /// <summary>
    /// Unlike Box2D.XNA's FixtureDef there is no sensor flag or user data, so no fixture made here
    /// can be a sensor.
    /// </summary>
    public class FixtureDef
    {
        public Shape shape;
        public float friction = 0.2f;
        public float restitution;
        public float density;
        public Filter filter = new Filter { categoryBits = 1, maskBits = 0xFFFF };
    }

    public class Fixture
    {
        internal Body _body;
        internal Shape _shape;
        internal Fixture _next;
        internal float _density;
        internal float _friction;
        internal float _restitution;
        internal Filter _filter;
        internal int _proxyId = -1;
        internal AABB _aabb;
        internal AABB _fat;

        public Body GetBody() => _body;

        public Shape GetShape() => _shape;

        public float GetDensity() => _density;

        public Fixture GetNext() => _next;

        internal void UpdateAABB()
        {
            _shape.ComputeAABB(out _aabb, ref _body._xf);
        }
    }

    public class Body
    {
        internal World _world;
        internal BodyType _type;
        internal Transform _xf;
        internal float _angle;
        internal Vector2 _localCenter;
        internal Vector2 _center;
        internal Vector2 _linearVelocity;
        internal float _angularVelocity;
        internal Vector2 _force;
        internal float _torque;
        internal float _mass, _invMass, _I, _invI;
        internal Fixture _fixtureList;
        internal JointEdge _jointList;
        internal object _userData;
        internal bool _awake = true;
        internal bool _active = true;

        internal Body(BodyDef def, World world)
        {
            _world = world;
            _type = def.type;
            _userData = def.userData;
            _active = def.active;
            SetTransformNoWake(def.position, 0.0f);
            ResetMassData();
        }

        public new BodyType GetType() => _type;

        public Fixture CreateFixture(FixtureDef def)
        {
            Fixture f = new Fixture();
            f._body = this;
            f._shape = def.shape.Clone();
            f._density = def.density;
            f._friction = def.friction;
            f._restitution = def.restitution;
            f._filter = def.filter;
            f._next = _fixtureList;
            _fixtureList = f;
            f.UpdateAABB();
            if (_world != null)
            {
                _world._tree.Add(f);
            }
            ResetMassData();
            return f;
        }

        public Fixture GetFixtureList() => _fixtureList;

        public JointEdge GetJointList() => _jointList;

        public object GetUserData() => _userData;

        public void SetUserData(object data)
        {
            _userData = data;
        }

        public Vector2 GetPosition() => _xf.Position;

        public float GetAngle() => _angle;

        public void SetTransform(Vector2 position, float angle)
        {
            // Box2D.XNA's SetTransform also moves the fixtures in the broad-phase and searches for
            // new contacts at once; here only the transform, centre and fixture boxes are
            // recomputed.
            SetTransformNoWake(position, angle);
        }

        internal void SetTransformNoWake(Vector2 position, float angle)
        {
            _angle = angle;
            _xf = new Transform(position, angle);
            _center = MathUtils.Multiply(ref _xf, _localCenter);
            for (Fixture f = _fixtureList; f != null; f = f._next)
            {
                f.UpdateAABB();
            }
        }

        /// <summary>Rebuilds the transform from the centre of mass and angle (after integration).</summary>
        internal void SynchronizeTransform()
        {
            _xf.R = new Mat22(_angle);
            _xf.Position = _center - MathUtils.Multiply(ref _xf.R, _localCenter);
        }

        /// <summary>Moves the body by a position correction p applied at arm r from its centre.</summary>
        internal void Shift(Vector2 p, Vector2 r)
        {
            _center += _invMass * p;
            _angle += _invI * MathUtils.Cross(r, p);
            SynchronizeTransform();
        }

        public void GetTransform(out Transform xf)
        {
            xf = _xf;
        }

        public Vector2 GetWorldCenter() => _center;

        public Vector2 GetWorldPoint(Vector2 localPoint) => MathUtils.Multiply(ref _xf, localPoint);

        public Vector2 GetLocalPoint(Vector2 worldPoint) => MathUtils.MultiplyT(ref _xf, worldPoint);

        public Vector2 GetLinearVelocity() => _linearVelocity;

        public void SetLinearVelocity(Vector2 v)
        {
            if (_type == BodyType.Static)
            {
                return;
            }
            if (Vector2.Dot(v, v) > 0.0f)
            {
                _awake = true;
            }
            _linearVelocity = v;
        }

        public float GetAngularVelocity() => _angularVelocity;

        public void SetAngularVelocity(float w)
        {
            if (_type == BodyType.Static)
            {
                return;
            }
            if (w != 0.0f)
            {
                _awake = true;
            }
            _angularVelocity = w;
        }

        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 worldPoint) => _linearVelocity + MathUtils.Cross(_angularVelocity, worldPoint - _center);

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            if (_type != BodyType.Dynamic)
            {
                return;
            }
            _awake = true;
            _force += force;
            _torque += MathUtils.Cross(point - _center, force);
        }

        public void ApplyTorque(float torque)
        {
            if (_type != BodyType.Dynamic)
            {
                return;
            }
            _awake = true;
            _torque += torque;
        }

        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            if (_type != BodyType.Dynamic)
            {
                return;
            }
            _awake = true;
            _linearVelocity += _invMass * impulse;
            _angularVelocity += _invI * MathUtils.Cross(point - _center, impulse);
        }

        public float GetMass() => _mass;

        /// <summary>Rotational inertia about the centre of mass.</summary>
        public float GetInertia() => _I;

        public bool IsAwake() => _awake;

        public void SetAwake(bool flag)
        {
            _awake = flag;
            if (!flag)
            {
                _linearVelocity = Vector2.Zero;
                _angularVelocity = 0.0f;
                _force = Vector2.Zero;
                _torque = 0.0f;
            }
        }

        /// <summary>Mass, centre and inertia from the fixtures; dynamic bodies get at least mass 1.</summary>
        internal void ResetMassData()
        {
            _mass = 0.0f;
            _invMass = 0.0f;
            _I = 0.0f;
            _invI = 0.0f;
            _localCenter = Vector2.Zero;
            if (_type == BodyType.Dynamic)
            {
                Vector2 center = Vector2.Zero;
                float inertia = 0.0f;
                for (Fixture f = _fixtureList; f != null; f = f._next)
                {
                    if (f._density == 0.0f)
                    {
                        continue;
                    }
                    MassData md;
                    f._shape.ComputeMass(out md, f._density);
                    _mass += md.mass;
                    center += md.mass * md.center;
                    inertia += md.I;
                }
                if (_mass > 0.0f)
                {
                    _localCenter = center / _mass;
                    _I = inertia - _mass * _localCenter.LengthSquared();
                }
                else
                {
                    _mass = 1.0f;
                }
                _invMass = 1.0f / _mass;
                _invI = _I > 0.0f ? 1.0f / _I : 0.0f;
            }
            _center = MathUtils.Multiply(ref _xf, _localCenter);
        }
    }
}
