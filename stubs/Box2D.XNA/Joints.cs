// A small replacement for the Box2D.XNA physics library, written for this port.
// Joints: the revolute joint (a pin with an optional motor), its definition and the joint edges.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    /// <summary>One entry of a body's joint list: the joint and the body at its other end.</summary>
    public class JointEdge
    {
        public Body Other;
        public Joint Joint;
        public JointEdge Prev;
        public JointEdge Next;
    }

    public class JointDef
    {
        public JointType type;
        public Body bodyA;
        public Body bodyB;
        public bool collideConnected;
    }

    /// <summary>
    /// Box2D's revolute joint definition also carries a reference angle and an angle limit
    /// (enableLimit, lowerAngle, upperAngle). This one has only the anchors and the motor, so a
    /// joint made here never stops at a limit.
    /// </summary>
    public class RevoluteJointDef : JointDef
    {
        public Vector2 localAnchorA;
        public Vector2 localAnchorB;
        public bool enableMotor;
        public float motorSpeed;
        public float maxMotorTorque;

        public RevoluteJointDef()
        {
            type = JointType.Revolute;
        }

        public void Initialize(Body a, Body b, Vector2 worldAnchor)
        {
            bodyA = a;
            bodyB = b;
            localAnchorA = a.GetLocalPoint(worldAnchor);
            localAnchorB = b.GetLocalPoint(worldAnchor);
        }
    }

    public abstract class Joint
    {
        internal Body _bodyA;
        internal Body _bodyB;
        internal JointEdge _edgeA = new JointEdge();
        internal JointEdge _edgeB = new JointEdge();
        internal bool _collideConnected;

        public JointType JointType { get; protected set; }

        protected Joint(JointDef def)
        {
            JointType = def.type;
            _bodyA = def.bodyA;
            _bodyB = def.bodyB;
            _collideConnected = def.collideConnected;
        }

        public Body GetBodyA() => _bodyA;

        public Body GetBodyB() => _bodyB;

        public abstract Vector2 GetAnchorA();

        public abstract Vector2 GetAnchorB();

        internal abstract void InitVelocityConstraints(float dt);

        internal abstract void SolveVelocityConstraints();

        /// <summary>Moves the bodies to reduce the position error; returns the remaining error.</summary>
        internal abstract float SolvePositionConstraints();
    }

    public class RevoluteJoint : Joint
    {
        internal Vector2 _localAnchorA;
        internal Vector2 _localAnchorB;
        internal bool _enableMotor;
        internal float _motorSpeed;
        internal float _maxMotorTorque;
        Vector2 _impulse;
        float _motorImpulse;
        float _maxMotorImpulse;
        Vector2 _rA, _rB;

        internal RevoluteJoint(RevoluteJointDef def)
            : base(def)
        {
            _localAnchorA = def.localAnchorA;
            _localAnchorB = def.localAnchorB;
            _enableMotor = def.enableMotor;
            _motorSpeed = def.motorSpeed;
            _maxMotorTorque = def.maxMotorTorque;
        }

        public override Vector2 GetAnchorA() => _bodyA.GetWorldPoint(_localAnchorA);

        public override Vector2 GetAnchorB() => _bodyB.GetWorldPoint(_localAnchorB);

        void ComputeArms()
        {
            _rA = MathUtils.Multiply(ref _bodyA._xf.R, _localAnchorA - _bodyA._localCenter);
            _rB = MathUtils.Multiply(ref _bodyB._xf.R, _localAnchorB - _bodyB._localCenter);
        }

        /// <summary>Solves K * x = b for the point constraint's effective mass matrix.</summary>
        Vector2 SolvePoint(Vector2 b)
        {
            float mA = _bodyA._invMass, mB = _bodyB._invMass, iA = _bodyA._invI, iB = _bodyB._invI;
            float k11 = mA + mB + iA * _rA.Y * _rA.Y + iB * _rB.Y * _rB.Y;
            float k12 = -iA * _rA.X * _rA.Y - iB * _rB.X * _rB.Y;
            float k22 = mA + mB + iA * _rA.X * _rA.X + iB * _rB.X * _rB.X;
            float det = k11 * k22 - k12 * k12;
            if (Math.Abs(det) < Settings.FLT_EPSILON)
            {
                return Vector2.Zero;
            }
            det = 1.0f / det;
            return new Vector2(det * (k22 * b.X - k12 * b.Y), det * (k11 * b.Y - k12 * b.X));
        }

        void ApplyImpulse(Vector2 p, float angular)
        {
            _bodyA._linearVelocity -= _bodyA._invMass * p;
            _bodyA._angularVelocity -= _bodyA._invI * (MathUtils.Cross(_rA, p) + angular);
            _bodyB._linearVelocity += _bodyB._invMass * p;
            _bodyB._angularVelocity += _bodyB._invI * (MathUtils.Cross(_rB, p) + angular);
        }

        internal override void InitVelocityConstraints(float dt)
        {
            ComputeArms();
            _maxMotorImpulse = _maxMotorTorque * dt;
            if (!_enableMotor)
            {
                _motorImpulse = 0.0f;
            }
            ApplyImpulse(_impulse, _motorImpulse);
        }

        internal override void SolveVelocityConstraints()
        {
            Body a = _bodyA, b = _bodyB;
            float iSum = a._invI + b._invI;
            if (_enableMotor && iSum > 0.0f)
            {
                float cdot = b._angularVelocity - a._angularVelocity - _motorSpeed;
                float old = _motorImpulse;
                _motorImpulse = MathHelper.Clamp(old - cdot / iSum, -_maxMotorImpulse, _maxMotorImpulse);
                ApplyImpulse(Vector2.Zero, _motorImpulse - old);
            }
            Vector2 vel = b._linearVelocity + MathUtils.Cross(b._angularVelocity, _rB)
                - a._linearVelocity - MathUtils.Cross(a._angularVelocity, _rA);
            Vector2 p = SolvePoint(-vel);
            _impulse += p;
            ApplyImpulse(p, 0.0f);
        }

        /// <summary>
        /// Box2D's revolute joint returns a bool here, telling whether the remaining errors are
        /// within the linear and angular slop. This one returns the anchor separation as a float.
        /// </summary>
        internal override float SolvePositionConstraints()
        {
            Body a = _bodyA, b = _bodyB;
            ComputeArms();
            Vector2 c = b._center + _rB - a._center - _rA;
            Vector2 p = SolvePoint(-c);
            a.Shift(-p, _rA);
            b.Shift(p, _rB);
            return c.Length();
        }
    }
}
