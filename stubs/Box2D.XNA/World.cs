// A small replacement for the Box2D.XNA physics library, written for this port.
// The world: bodies, joints, the broad phase (sweep over fixture boxes), contact bookkeeping
// with listener calls, and the time step (sequential impulses, then position correction).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    /// <summary>Holds every fixture under a proxy id; queries test the fixtures' boxes one by one.</summary>
    public class DynamicTree
    {
        readonly List<Fixture> _proxies = new List<Fixture>();
        readonly Stack<int> _free = new Stack<int>();

        internal void Add(Fixture f)
        {
            if (_free.Count > 0)
            {
                f._proxyId = _free.Pop();
                _proxies[f._proxyId] = f;
            }
            else
            {
                f._proxyId = _proxies.Count;
                _proxies.Add(f);
            }
        }

        internal void Remove(Fixture f)
        {
            if (f._proxyId >= 0 && f._proxyId < _proxies.Count && _proxies[f._proxyId] == f)
            {
                _proxies[f._proxyId] = null;
                _free.Push(f._proxyId);
            }
            f._proxyId = -1;
        }

        internal void CollectActive(List<Fixture> into)
        {
            foreach (Fixture f in _proxies)
            {
                if (f != null && f._body._active)
                {
                    into.Add(f);
                }
            }
        }

        public object GetUserData(int proxyId) => proxyId >= 0 && proxyId < _proxies.Count ? _proxies[proxyId] : null;

        /// <summary>Calls back with the proxy id of each fixture whose box overlaps; stops on false.</summary>
        public void Query(Func<int, bool> callback, ref AABB aabb)
        {
            for (int i = 0; i < _proxies.Count; ++i)
            {
                Fixture f = _proxies[i];
                if (f != null && f._body._active && Overlap(ref f._aabb, ref aabb, 0.0f) && !callback(i))
                {
                    return;
                }
            }
        }

        internal static bool Overlap(ref AABB a, ref AABB b, float margin)
        {
            return a.lowerBound.X <= b.upperBound.X + margin && b.lowerBound.X <= a.upperBound.X + margin
                && a.lowerBound.Y <= b.upperBound.Y + margin && b.lowerBound.Y <= a.upperBound.Y + margin;
        }
    }

    public class BroadPhase
    {
        internal readonly DynamicTree _tree = new DynamicTree();

        public DynamicTree GetDynamicTree() => _tree;
    }

    public class ContactManager
    {
        internal readonly BroadPhase _broadPhase = new BroadPhase();
        internal readonly Dictionary<long, Contact> _contacts = new Dictionary<long, Contact>();

        public BroadPhase GetBroadPhase() => _broadPhase;

    }

    public class World
    {
        const float MaxTranslation = 2.0f;
        const float MaxRotation = 0.5f * (float)Math.PI;

        readonly List<Body> _bodies = new List<Body>();
        readonly List<Joint> _joints = new List<Joint>();
        readonly ContactManager _contactManager = new ContactManager();
        readonly List<Fixture> _sweep = new List<Fixture>();
        readonly List<Contact> _active = new List<Contact>();
        readonly List<Contact> _stale = new List<Contact>();
        int _stamp;

        internal DynamicTree _tree => _contactManager._broadPhase._tree;

        /// <summary>
        /// doSleep is ignored. The step never puts a resting body to sleep, whereas Box2D lets
        /// bodies that stay still long enough fall asleep when doSleep is true.
        /// </summary>
        public World(Vector2 gravity, bool doSleep)
        {
            Gravity = gravity;
        }

        public IDestructionListener DestructionListener { get; set; }

        public IContactListener ContactListener { get; set; }

        /// <summary>Accepted for compatibility; this replacement has no time-of-impact pass.</summary>
        public bool ContinuousPhysics { get; set; }

        public Vector2 Gravity { get; set; }

        public ContactManager GetContactManager() => _contactManager;



        public Body CreateBody(BodyDef def)
        {
            Body b = new Body(def, this);
            _bodies.Add(b);
            return b;
        }

        public void DestroyBody(Body b)
        {
            if (b == null || b._world != this)
            {
                return;
            }
            for (JointEdge je = b._jointList; je != null;)
            {
                JointEdge next = je.Next;
                if (DestructionListener != null)
                {
                    DestructionListener.SayGoodbye(je.Joint);
                }
                DestroyJoint(je.Joint);
                je = next;
            }
            RemoveContacts(c => c._fixtureA._body == b || c._fixtureB._body == b);
            for (Fixture f = b._fixtureList; f != null; f = f._next)
            {
                if (DestructionListener != null)
                {
                    DestructionListener.SayGoodbye(f);
                }
                _tree.Remove(f);
            }
            _bodies.Remove(b);
            b._world = null;
        }

        public Joint CreateJoint(JointDef def)
        {
            Joint j;
            switch (def.type)
            {
                case JointType.Revolute:
                    j = new RevoluteJoint((RevoluteJointDef)def);
                    break;
                default:
                    // Box2D also builds the other joint types of JointType, such as distance,
                    // prismatic, pulley, mouse, gear and weld joints; here any type but Revolute
                    // throws.
                    throw new NotSupportedException("Joint type not supported: " + def.type);
            }
            _joints.Add(j);
            Link(j._edgeA, j, j._bodyA, j._bodyB);
            Link(j._edgeB, j, j._bodyB, j._bodyA);
            return j;
        }

        static void Link(JointEdge edge, Joint j, Body owner, Body other)
        {
            edge.Joint = j;
            edge.Other = other;
            edge.Prev = null;
            edge.Next = owner._jointList;
            if (owner._jointList != null)
            {
                owner._jointList.Prev = edge;
            }
            owner._jointList = edge;
        }

        static void Unlink(JointEdge edge, Body owner)
        {
            if (edge.Prev != null)
            {
                edge.Prev.Next = edge.Next;
            }
            if (edge.Next != null)
            {
                edge.Next.Prev = edge.Prev;
            }
            if (owner._jointList == edge)
            {
                owner._jointList = edge.Next;
            }
        }

        public void DestroyJoint(Joint j)
        {
            if (j == null || !_joints.Remove(j))
            {
                return;
            }
            Unlink(j._edgeA, j._bodyA);
            Unlink(j._edgeB, j._bodyB);
            j._bodyA._awake = true;
            j._bodyB._awake = true;
        }

        public void ClearForces()
        {
            foreach (Body b in _bodies)
            {
                b._force = Vector2.Zero;
                b._torque = 0.0f;
            }
        }

        void RemoveContacts(Predicate<Contact> which)
        {
            _stale.Clear();
            foreach (Contact c in _contactManager._contacts.Values)
            {
                if (which(c))
                {
                    _stale.Add(c);
                }
            }
            foreach (Contact c in _stale)
            {
                _contactManager._contacts.Remove(Key(c._fixtureA, c._fixtureB));
                if (c._touching && ContactListener != null)
                {
                    ContactListener.EndContact(c);
                }
            }
            _stale.Clear();
        }

        static long Key(Fixture a, Fixture b) => ((long)a._proxyId << 32) | (uint)b._proxyId;

        static bool ShouldCollide(Fixture fa, Fixture fb)
        {
            Body a = fa._body, b = fb._body;
            if (a == b || (a._type != BodyType.Dynamic && b._type != BodyType.Dynamic))
            {
                return false;
            }
            // Only the category and mask bits are tested here. Box2D first checks groupIndex:
            // fixtures sharing a positive group always collide, and fixtures sharing a negative
            // group never do.
            if ((fa._filter.maskBits & fb._filter.categoryBits) == 0 || (fb._filter.maskBits & fa._filter.categoryBits) == 0)
            {
                return false;
            }
            for (JointEdge je = a._jointList; je != null; je = je.Next)
            {
                if (je.Other == b && !je.Joint._collideConnected)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Finds overlapping fixture pairs, updates manifolds and reports contact changes.</summary>
        void UpdateContacts(float dt)
        {
            ++_stamp;
            _active.Clear();
            _sweep.Clear();
            _tree.CollectActive(_sweep);
            foreach (Fixture f in _sweep)
            {
                // Box grown by the distance the body can travel this step.
                Vector2 grow = new Vector2(Contact.Margin + dt * f._body._linearVelocity.Length());
                f._fat.lowerBound = f._aabb.lowerBound - grow;
                f._fat.upperBound = f._aabb.upperBound + grow;
            }
            _sweep.Sort((x, y) => x._fat.lowerBound.X.CompareTo(y._fat.lowerBound.X));
            for (int i = 0; i < _sweep.Count; ++i)
            {
                Fixture fi = _sweep[i];
                for (int j = i + 1; j < _sweep.Count; ++j)
                {
                    Fixture fj = _sweep[j];
                    if (fj._fat.lowerBound.X > fi._fat.upperBound.X)
                    {
                        break;
                    }
                    if (!DynamicTree.Overlap(ref fi._fat, ref fj._fat, 0.0f) || !ShouldCollide(fi, fj))
                    {
                        continue;
                    }
                    // Polygon first for mixed pairs, otherwise lower proxy id first.
                    bool swap = fi._shape.ShapeType != fj._shape.ShapeType
                        ? fi._shape.ShapeType == ShapeType.Circle
                        : fi._proxyId > fj._proxyId;
                    UpdatePair(swap ? fj : fi, swap ? fi : fj, dt);
                }
            }
            RemoveContacts(c => c._stamp != _stamp);
        }

        void UpdatePair(Fixture fa, Fixture fb, float dt)
        {
            long key = Key(fa, fb);
            Contact c;
            if (!_contactManager._contacts.TryGetValue(key, out c))
            {
                c = new Contact(fa, fb);
                _contactManager._contacts.Add(key, c);
            }
            c._stamp = _stamp;
            bool wasTouching = c._touching;
            Manifold old = c._manifold;
            c.Update(dt);
            if (c._touching)
            {
                Body a = fa._body, b = fb._body;
                if (a._type != BodyType.Static && b._type != BodyType.Static)
                {
                    a._awake = b._awake = a._awake || b._awake;
                }
                _active.Add(c);
            }
            if (ContactListener == null)
            {
                return;
            }
            if (c._touching && !wasTouching)
            {
                ContactListener.BeginContact(c);
            }
            else if (!c._touching && wasTouching)
            {
                ContactListener.EndContact(c);
            }
            if (c._touching)
            {
                ContactListener.PreSolve(c, ref old);
            }
        }

        static bool Moves(Body b) => b._type != BodyType.Static && b._awake && b._active;

        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            // Box2D still updates contacts on a zero time step and skips only the solver. Here a
            // step of zero or less does nothing at all, so no listener call happens either.
            if (dt <= 0.0f)
            {
                return;
            }
            UpdateContacts(dt);
            foreach (Joint j in _joints)
            {
                if (Moves(j._bodyA) || Moves(j._bodyB))
                {
                    j._bodyA._awake = j._bodyB._awake = true;
                }
            }
            // Forces and gravity into velocities.
            foreach (Body b in _bodies)
            {
                if (b._type == BodyType.Dynamic && Moves(b))
                {
                    b._linearVelocity += dt * (Gravity + b._invMass * b._force);
                    b._angularVelocity += dt * b._invI * b._torque;
                }
            }
            // Sequential impulses, warm started from last step's impulses.
            _active.RemoveAll(c => !Moves(c._fixtureA._body) && !Moves(c._fixtureB._body));
            foreach (Contact c in _active)
            {
                c.InitVelocityConstraints(dt);
            }
            foreach (Joint j in _joints)
            {
                j.InitVelocityConstraints(dt);
            }
            for (int it = 0; it < velocityIterations; ++it)
            {
                foreach (Joint j in _joints)
                {
                    j.SolveVelocityConstraints();
                }
                foreach (Contact c in _active)
                {
                    c.SolveVelocityConstraints();
                }
            }
            // Velocities into positions.
            foreach (Body b in _bodies)
            {
                if (!Moves(b))
                {
                    continue;
                }
                Vector2 move = dt * b._linearVelocity;
                if (move.LengthSquared() > MaxTranslation * MaxTranslation)
                {
                    b._linearVelocity *= MaxTranslation / move.Length();
                }
                float turn = dt * b._angularVelocity;
                if (Math.Abs(turn) > MaxRotation)
                {
                    b._angularVelocity *= MaxRotation / Math.Abs(turn);
                }
                b._center += dt * b._linearVelocity;
                b._angle += dt * b._angularVelocity;
                b.SynchronizeTransform();
            }
            foreach (Contact c in _active)
            {
                c.ApplyBounce();
            }
            // Push overlapping shapes apart and pull joint anchors together.
            for (int it = 0; it < Math.Max(positionIterations, 1); ++it)
            {
                foreach (Contact c in _active)
                {
                    c.SolvePositionConstraints();
                }
                foreach (Joint j in _joints)
                {
                    j.SolvePositionConstraints();
                }
            }
            foreach (Body b in _bodies)
            {
                if (b._active)
                {
                    for (Fixture f = b._fixtureList; f != null; f = f._next)
                    {
                        f.UpdateAABB();
                    }
                }
            }
            if (ContactListener != null)
            {
                // Box2D passes the normal and tangent impulses that each contact point received.
                // This stub passes the same empty ContactImpulse for every contact.
                ContactImpulse impulse = new ContactImpulse();
                foreach (Contact c in _active)
                {
                    ContactListener.PostSolve(c, ref impulse);
                }
            }
        }
    }
}
