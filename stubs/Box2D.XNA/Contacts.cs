// A small replacement for the Box2D.XNA physics library, written for this port.
// Contacts: manifolds, listener interfaces, the narrow phase (separating axis tests) and the
// per-contact sequential-impulse solver.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public struct ManifoldPoint
    {
        /// <summary>Contact point on fixture A's surface, in body A coordinates.</summary>
        public Vector2 LocalPointA;
        /// <summary>Contact point on fixture B's surface, in body B coordinates.</summary>
        public Vector2 LocalPointB;
        public float NormalImpulse;
        public float TangentImpulse;
        /// <summary>Feature key used to carry impulses from one step to the next.</summary>
        public int Id;
    }

    /// <summary>
    /// Unlike Box2D.XNA's Manifold there is no manifold type or shared local point: each point
    /// stores its own point on both surfaces, and the normal is always kept in body A's frame, even
    /// when B's face is the reference.
    /// </summary>
    public struct Manifold
    {
        public Array2<ManifoldPoint> _points;
        /// <summary>Contact normal pointing from A to B, in body A coordinates.</summary>
        public Vector2 _localNormal;
        public int _pointCount;
    }

    /// <summary>
    /// Empty in this stub, whereas Box2D.XNA's ContactImpulse carries each point's normal and
    /// tangent impulses, so PostSolve here receives no impulse values.
    /// </summary>
    public struct ContactImpulse
    {
    }

    public interface IContactListener
    {
        void BeginContact(Contact contact);

        void EndContact(Contact contact);

        void PreSolve(Contact contact, ref Manifold oldManifold);

        void PostSolve(Contact contact, ref ContactImpulse impulse);
    }

    public interface IDestructionListener
    {
        void SayGoodbye(Joint joint);

        void SayGoodbye(Fixture fixture);
    }

    public class Contact
    {
        /// <summary>Points closer than this count as touching (speculative contact distance).</summary>
        internal const float Margin = 0.01f;
        /// <summary>Allowed overlap before position correction acts.</summary>
        internal const float LinearSlop = 0.005f;
        internal const float Baumgarte = 0.2f;
        internal const float MaxCorrection = 0.2f;
        /// <summary>
        /// Box2D.XNA uses a threshold of 1.0; here restitution applies above a closing speed of
        /// 0.5, and only to points the bodies reach within the step.
        /// </summary>
        internal const float VelocityThreshold = 0.5f;

        internal Fixture _fixtureA;
        internal Fixture _fixtureB;
        internal Manifold _manifold;
        internal bool _touching;
        internal int _stamp;
        float _reach;
        float _friction, _restitution;
        Vector2 _normal, _tangent;
        Array2<Vector2> _rA, _rB;
        Array2<float> _normalMass, _tangentMass, _bias, _bounce;

        internal Contact(Fixture a, Fixture b)
        {
            _fixtureA = a;
            _fixtureB = b;
        }

        public void GetManifold(out Manifold manifold)
        {
            manifold = _manifold;
        }

        public bool IsTouching() => _touching;

        public Fixture GetFixtureA() => _fixtureA;

        public Fixture GetFixtureB() => _fixtureB;

        /// <summary>
        /// Recomputes the manifold, keeping last step's impulses on matching points. Points are kept
        /// up to the distance the bodies can close in this step (speculative contact), and the
        /// contact counts as touching when a point is within Margin or will be reached this step.
        /// </summary>
        internal void Update(float dt)
        {
            // Box2D.XNA's Update takes the contact listener, raises BeginContact, EndContact and
            // PreSolve itself and counts a contact as touching whenever its manifold has points;
            // here it takes the time step, raises no events, and touching needs a point within
            // Margin or one closed within dt.
            Body bA = _fixtureA._body, bB = _fixtureB._body;
            Vector2 dv = bB._linearVelocity - bA._linearVelocity;
            _reach = Margin + dt * dv.Length();
            Manifold m = Collide();
            // A contact that pushed last step stays touching one more step while it has points,
            // so an impact (even one that bounced away) is reported to PreSolve.
            bool touching = false;
            for (int j = 0; j < _manifold._pointCount; ++j)
            {
                touching |= _touching && m._pointCount > 0 && _manifold._points[j].NormalImpulse > 0.0f;
            }
            for (int i = 0; i < m._pointCount; ++i)
            {
                ManifoldPoint p = m._points[i];
                Vector2 n = MathUtils.Multiply(ref bA._xf.R, m._localNormal);
                Vector2 pA = MathUtils.Multiply(ref bA._xf, p.LocalPointA);
                Vector2 pB = MathUtils.Multiply(ref bB._xf, p.LocalPointB);
                float vn = Vector2.Dot(RelativeVelocity(bA, bB, pA - bA._center, pB - bB._center), n);
                touching |= Vector2.Dot(pB - pA, n) + Math.Min(vn, 0.0f) * dt <= Margin;
                for (int j = 0; j < _manifold._pointCount; ++j)
                {
                    if (_manifold._points[j].Id == p.Id)
                    {
                        p.NormalImpulse = _manifold._points[j].NormalImpulse;
                        p.TangentImpulse = _manifold._points[j].TangentImpulse;
                        m._points[i] = p;
                    }
                }
            }
            _manifold = m;
            _touching = touching;
        }

        // ----- narrow phase -----

        static Vector2[] s_vertsA = new Vector2[16], s_normsA = new Vector2[16];
        static Vector2[] s_vertsB = new Vector2[16], s_normsB = new Vector2[16];

        Manifold Collide()
        {
            Body bA = _fixtureA._body, bB = _fixtureB._body;
            Manifold m = new Manifold();
            Vector2 n = Vector2.Zero;
            Array2<Vector2> pA = new Array2<Vector2>(), pB = new Array2<Vector2>();
            Array2<int> ids = new Array2<int>();
            int count;
            if (_fixtureA._shape is CircleShape ca)
            {
                count = CollideCircles(_reach, ca, bA, (CircleShape)_fixtureB._shape, bB, ref n, ref pA, ref pB);
            }
            else if (_fixtureB._shape is CircleShape cb)
            {
                count = CollidePolygonCircle(_reach, (PolygonShape)_fixtureA._shape, bA, cb, bB, ref n, ref pA, ref pB);
            }
            else
            {
                count = CollidePolygons(_reach, (PolygonShape)_fixtureA._shape, bA, (PolygonShape)_fixtureB._shape, bB,
                    ref n, ref pA, ref pB, ref ids);
            }
            m._pointCount = count;
            m._localNormal = MathUtils.MultiplyT(ref bA._xf.R, n);
            for (int i = 0; i < count; ++i)
            {
                ManifoldPoint p = new ManifoldPoint();
                p.LocalPointA = MathUtils.MultiplyT(ref bA._xf, pA[i]);
                p.LocalPointB = MathUtils.MultiplyT(ref bB._xf, pB[i]);
                p.Id = ids[i];
                m._points[i] = p;
            }
            return m;
        }

        static int CollideCircles(float reach, CircleShape a, Body bA, CircleShape b, Body bB, ref Vector2 n,
            ref Array2<Vector2> pA, ref Array2<Vector2> pB)
        {
            Vector2 cA = MathUtils.Multiply(ref bA._xf, a._p);
            Vector2 cB = MathUtils.Multiply(ref bB._xf, b._p);
            Vector2 d = cB - cA;
            float dist = d.Length();
            if (dist > a._radius + b._radius + reach)
            {
                return 0;
            }
            n = dist > Settings.FLT_EPSILON ? d / dist : new Vector2(0.0f, 1.0f);
            pA[0] = cA + a._radius * n;
            pB[0] = cB - b._radius * n;
            return 1;
        }

        static int CollidePolygonCircle(float reach, PolygonShape a, Body bA, CircleShape b, Body bB, ref Vector2 n,
            ref Array2<Vector2> pA, ref Array2<Vector2> pB)
        {
            Vector2 cWorld = MathUtils.Multiply(ref bB._xf, b._p);
            Vector2 c = MathUtils.MultiplyT(ref bA._xf, cWorld);
            int count = a._vertexCount;
            float maxSep = -float.MaxValue;
            int face = 0;
            for (int i = 0; i < count; ++i)
            {
                if (a._normals[i] == Vector2.Zero)
                {
                    continue;
                }
                float s = Vector2.Dot(a._normals[i], c - a._vertices[i]);
                if (s > maxSep)
                {
                    maxSep = s;
                    face = i;
                }
            }
            if (maxSep > b._radius + reach || maxSep == -float.MaxValue)
            {
                return 0;
            }
            Vector2 q, nLocal;
            if (maxSep <= 0.0f)
            {
                // Centre inside the polygon: push out through the nearest face.
                nLocal = a._normals[face];
                q = c - maxSep * nLocal;
            }
            else
            {
                // Centre outside: closest point on the boundary.
                float best = float.MaxValue;
                q = c;
                for (int i = 0; i < count; ++i)
                {
                    Vector2 v1 = a._vertices[i], v2 = a._vertices[(i + 1) % count];
                    Vector2 e = v2 - v1;
                    float len2 = e.LengthSquared();
                    float t = len2 > 0.0f ? MathHelper.Clamp(Vector2.Dot(c - v1, e) / len2, 0.0f, 1.0f) : 0.0f;
                    Vector2 cp = v1 + t * e;
                    float d2 = (c - cp).LengthSquared();
                    if (d2 < best)
                    {
                        best = d2;
                        q = cp;
                    }
                }
                float dist = (float)Math.Sqrt(best);
                if (dist > b._radius + reach)
                {
                    return 0;
                }
                nLocal = dist > Settings.FLT_EPSILON ? (c - q) / dist : a._normals[face];
            }
            n = MathUtils.Multiply(ref bA._xf.R, nLocal);
            pA[0] = MathUtils.Multiply(ref bA._xf, q);
            pB[0] = cWorld - b._radius * n;
            return 1;
        }

        static void ToWorld(PolygonShape p, Body b, Vector2[] verts, Vector2[] norms)
        {
            for (int i = 0; i < p._vertexCount; ++i)
            {
                verts[i] = MathUtils.Multiply(ref b._xf, p._vertices[i]);
                norms[i] = MathUtils.Multiply(ref b._xf.R, p._normals[i]);
            }
        }

        /// <summary>Largest separation of polygon 2 from one of polygon 1's faces.</summary>
        static float MaxSeparation(Vector2[] v1, Vector2[] n1, int c1, Vector2[] v2, int c2, out int face)
        {
            float best = -float.MaxValue;
            face = 0;
            for (int i = 0; i < c1; ++i)
            {
                if (n1[i] == Vector2.Zero)
                {
                    continue;
                }
                float s = float.MaxValue;
                for (int j = 0; j < c2; ++j)
                {
                    s = Math.Min(s, Vector2.Dot(n1[i], v2[j] - v1[i]));
                }
                if (s > best)
                {
                    best = s;
                    face = i;
                }
            }
            return best;
        }

        static int CollidePolygons(float reach, PolygonShape a, Body bA, PolygonShape b, Body bB, ref Vector2 n,
            ref Array2<Vector2> pA, ref Array2<Vector2> pB, ref Array2<int> ids)
        {
            int cA = a._vertexCount, cB = b._vertexCount;
            if (s_vertsA.Length < Math.Max(cA, cB))
            {
                int size = Math.Max(cA, cB);
                s_vertsA = new Vector2[size];
                s_normsA = new Vector2[size];
                s_vertsB = new Vector2[size];
                s_normsB = new Vector2[size];
            }
            ToWorld(a, bA, s_vertsA, s_normsA);
            ToWorld(b, bB, s_vertsB, s_normsB);
            int faceA, faceB;
            float sepA = MaxSeparation(s_vertsA, s_normsA, cA, s_vertsB, cB, out faceA);
            if (sepA > reach)
            {
                return 0;
            }
            float sepB = MaxSeparation(s_vertsB, s_normsB, cB, s_vertsA, cA, out faceB);
            if (sepB > reach)
            {
                return 0;
            }
            // Prefer A's face unless B's is clearly better, so the choice does not flicker.
            bool flip = sepB > sepA + 0.1f * LinearSlop;
            Vector2[] rv = flip ? s_vertsB : s_vertsA, rn = flip ? s_normsB : s_normsA;
            Vector2[] iv = flip ? s_vertsA : s_vertsB, inn = flip ? s_normsA : s_normsB;
            int rc = flip ? cB : cA, ic = flip ? cA : cB, face = flip ? faceB : faceA;
            Vector2 refN = rn[face];
            if (refN == Vector2.Zero)
            {
                return 0;
            }
            // Incident edge: the one on the other polygon most opposed to the reference normal.
            int inc = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < ic; ++i)
            {
                float d = Vector2.Dot(refN, inn[i]);
                if (d < minDot)
                {
                    minDot = d;
                    inc = i;
                }
            }
            Vector2 v1 = rv[face], v2 = rv[(face + 1) % rc];
            Vector2 t = v2 - v1;
            if (t.LengthSquared() <= Settings.FLT_EPSILON)
            {
                return 0;
            }
            t.Normalize();
            // Clip the incident edge to the reference face's side planes.
            Vector2 e1 = iv[inc], e2 = iv[(inc + 1) % ic];
            int id1 = 0, id2 = 1;
            if (!Clip(ref e1, ref e2, ref id1, ref id2, -t, -Vector2.Dot(t, v1), 2)
                || !Clip(ref e1, ref e2, ref id1, ref id2, t, Vector2.Dot(t, v2), 3))
            {
                return 0;
            }
            n = flip ? -refN : refN;
            // Box2D.XNA keys points with a ContactID feature struct; here the key is one int with
            // flip at bit 16, reference face from bit 8, incident edge from bit 4 and the clip id
            // in the low bits, e.g. flip, face 2, edge 3, first end cut by plane 3 gives 0x10233.
            int baseId = ((flip ? 1 : 0) << 16) | (face << 8) | (inc << 4);
            int count = 0;
            for (int k = 0; k < 2; ++k)
            {
                Vector2 p = k == 0 ? e1 : e2;
                float sep = Vector2.Dot(refN, p - v1);
                if (sep > reach)
                {
                    continue;
                }
                Vector2 onRef = p - sep * refN;
                pA[count] = flip ? p : onRef;
                pB[count] = flip ? onRef : p;
                ids[count] = baseId | (k == 0 ? id1 : id2);
                ++count;
            }
            return count;
        }

        /// <summary>Keeps the part of segment (p1,p2) where dot(normal, p) &lt;= offset.</summary>
        static bool Clip(ref Vector2 p1, ref Vector2 p2, ref int id1, ref int id2, Vector2 normal, float offset, int clipId)
        {
            float d1 = Vector2.Dot(normal, p1) - offset;
            float d2 = Vector2.Dot(normal, p2) - offset;
            if (d1 > 0.0f && d2 > 0.0f)
            {
                return false;
            }
            if (d1 > 0.0f || d2 > 0.0f)
            {
                Vector2 cut = p1 + d1 / (d1 - d2) * (p2 - p1);
                if (d1 > 0.0f)
                {
                    p1 = cut;
                    id1 = clipId;
                }
                else
                {
                    p2 = cut;
                    id2 = clipId;
                }
            }
            return true;
        }

        // ----- solver -----

        void Apply(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 p)
        {
            a._linearVelocity -= a._invMass * p;
            a._angularVelocity -= a._invI * MathUtils.Cross(rA, p);
            b._linearVelocity += b._invMass * p;
            b._angularVelocity += b._invI * MathUtils.Cross(rB, p);
        }

        static Vector2 RelativeVelocity(Body a, Body b, Vector2 rA, Vector2 rB)
        {
            return b._linearVelocity + MathUtils.Cross(b._angularVelocity, rB)
                - a._linearVelocity - MathUtils.Cross(a._angularVelocity, rA);
        }

        /// <summary>
        /// Box2D.XNA does this in a separate ContactSolver and scales carried impulses by the ratio
        /// of the new step to the old; here each contact warm-starts with last step's impulses
        /// unscaled and adds a gap-closing bias Box2D lacks.
        /// </summary>
        internal void InitVelocityConstraints(float dt)
        {
            Body a = _fixtureA._body, b = _fixtureB._body;
            _friction = (float)Math.Sqrt(_fixtureA._friction * _fixtureB._friction);
            _restitution = Math.Max(_fixtureA._restitution, _fixtureB._restitution);
            _normal = MathUtils.Multiply(ref a._xf.R, _manifold._localNormal);
            _tangent = new Vector2(_normal.Y, -_normal.X);
            for (int i = 0; i < _manifold._pointCount; ++i)
            {
                ManifoldPoint mp = _manifold._points[i];
                Vector2 pA = MathUtils.Multiply(ref a._xf, mp.LocalPointA);
                Vector2 pB = MathUtils.Multiply(ref b._xf, mp.LocalPointB);
                Vector2 rA = pA - a._center, rB = pB - b._center;
                _rA[i] = rA;
                _rB[i] = rB;
                float rnA = MathUtils.Cross(rA, _normal), rnB = MathUtils.Cross(rB, _normal);
                float rtA = MathUtils.Cross(rA, _tangent), rtB = MathUtils.Cross(rB, _tangent);
                float kN = a._invMass + b._invMass + a._invI * rnA * rnA + b._invI * rnB * rnB;
                float kT = a._invMass + b._invMass + a._invI * rtA * rtA + b._invI * rtB * rtB;
                _normalMass[i] = kN > 0.0f ? 1.0f / kN : 0.0f;
                _tangentMass[i] = kT > 0.0f ? 1.0f / kT : 0.0f;
                float sep = Vector2.Dot(pB - pA, _normal);
                float vn = Vector2.Dot(RelativeVelocity(a, b, rA, rB), _normal);
                // A separated point may close its gap this step but not pass it. A point hit
                // part way through this step first moves to the surface (the bias sets the mean
                // velocity), then ApplyBounce sets its outgoing velocity after positions move.
                float gap = Math.Max(sep, 0.0f);
                float bias = -gap / dt;
                _bounce[i] = -1.0f;
                if (vn < -VelocityThreshold && vn * dt < -gap)
                {
                    float outgoing = -_restitution * vn;
                    bias = gap > 0.0f ? outgoing - (1.0f + _restitution) * gap / dt : outgoing;
                    _bounce[i] = gap > 0.0f ? outgoing : -1.0f;
                }
                _bias[i] = bias;
                Apply(a, b, rA, rB, mp.NormalImpulse * _normal + mp.TangentImpulse * _tangent);
            }
        }

        /// <summary>
        /// Points are relaxed one at a time; Box2D.XNA solves a two-point manifold's normal
        /// impulses together with a block solver.
        /// </summary>
        internal void SolveVelocityConstraints()
        {
            Body a = _fixtureA._body, b = _fixtureB._body;
            for (int i = 0; i < _manifold._pointCount; ++i)
            {
                ManifoldPoint mp = _manifold._points[i];
                Vector2 rA = _rA[i], rB = _rB[i];
                float vt = Vector2.Dot(RelativeVelocity(a, b, rA, rB), _tangent);
                float maxF = _friction * mp.NormalImpulse;
                float newT = MathHelper.Clamp(mp.TangentImpulse - _tangentMass[i] * vt, -maxF, maxF);
                Apply(a, b, rA, rB, (newT - mp.TangentImpulse) * _tangent);
                mp.TangentImpulse = newT;
                float vn = Vector2.Dot(RelativeVelocity(a, b, rA, rB), _normal);
                float newN = Math.Max(mp.NormalImpulse - _normalMass[i] * (vn - _bias[i]), 0.0f);
                Apply(a, b, rA, rB, (newN - mp.NormalImpulse) * _normal);
                mp.NormalImpulse = newN;
                _manifold._points[i] = mp;
            }
        }

        /// <summary>Gives points that were hit during the step their outgoing normal velocity.</summary>
        internal void ApplyBounce()
        {
            Body a = _fixtureA._body, b = _fixtureB._body;
            for (int i = 0; i < _manifold._pointCount; ++i)
            {
                if (_bounce[i] < 0.0f)
                {
                    continue;
                }
                float vn = Vector2.Dot(RelativeVelocity(a, b, _rA[i], _rB[i]), _normal);
                if (vn < _bounce[i])
                {
                    float lambda = _normalMass[i] * (_bounce[i] - vn);
                    ManifoldPoint mp = _manifold._points[i];
                    mp.NormalImpulse += lambda;
                    _manifold._points[i] = mp;
                    Apply(a, b, _rA[i], _rB[i], lambda * _normal);
                }
            }
        }

        /// <summary>
        /// Returns nothing and moves the bodies at once through Shift; Box2D.XNA's version returns
        /// whether the worst overlap is within 1.5 times the linear slop, so iteration can stop
        /// early.
        /// </summary>
        internal void SolvePositionConstraints()
        {
            Body a = _fixtureA._body, b = _fixtureB._body;
            for (int i = 0; i < _manifold._pointCount; ++i)
            {
                ManifoldPoint mp = _manifold._points[i];
                Vector2 n = MathUtils.Multiply(ref a._xf.R, _manifold._localNormal);
                Vector2 pA = MathUtils.Multiply(ref a._xf, mp.LocalPointA);
                Vector2 pB = MathUtils.Multiply(ref b._xf, mp.LocalPointB);
                float c = Vector2.Dot(pB - pA, n);
                float correction = MathHelper.Clamp(Baumgarte * (c + LinearSlop), -MaxCorrection, 0.0f);
                if (correction >= 0.0f)
                {
                    continue;
                }
                Vector2 rA = pA - a._center, rB = pB - b._center;
                float rnA = MathUtils.Cross(rA, n), rnB = MathUtils.Cross(rB, n);
                float k = a._invMass + b._invMass + a._invI * rnA * rnA + b._invI * rnB * rnB;
                if (k <= 0.0f)
                {
                    continue;
                }
                Vector2 p = (-correction / k) * n;
                a.Shift(-p, rA);
                b.Shift(p, rB);
            }
        }
    }
}
