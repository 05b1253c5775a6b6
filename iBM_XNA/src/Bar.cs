/*
 * A bar is a physics rectangle stretched between two end points, with each end optionally pinned
 * to another actor's body by a revolute joint. Create builds the fixture and body from the two
 * points and then calls AttachTo to make the joints. Draw reads the joint anchors back on every
 * call to place, size and orient the sprite. Detach and Destroy remove the joints again. BarState
 * holds the end points, the attached actor ids and the anchor indices: SaveState fills it,
 * RestoreFromState rebuilds a free body from it, and FinishRestoring looks the actors up by id and
 * rejoins them.
 */
using System;
using System.Linq;

using iBM_Data;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Box2D.XNA;

using Microsoft.Xna.Framework.Input.Touch;

namespace iBM_XNA
{
    /// <summary>
    /// Saved snapshot of a bar. An actor id of 0 means that end has no actor, and an anchor id of
    /// Constants.kIndexNone means no anchor is chosen.
    /// </summary>
    public class BarState : ActorState
    {
        public Vector2 _start;
        public Vector2 _end;
        
        /// <summary>
        /// Slot 0 belongs to the start point and slot 1 to the end point, both here and in
        /// _anchorId.
        /// </summary>
        public int[] _actorId;
        public int[] _anchorId;

        public BarState()
        {
            _actorId = new int[2];
            _anchorId = new int[2];

            _actorId[0] = 0;
            _actorId[1] = 0;
            _anchorId[0] = Constants.kIndexNone;
            _anchorId[1] = Constants.kIndexNone;
        }
    }

    public class Bar : Brick
    {
        public static float MaxLength = 300.0f;

        public BarState _savedBarState;
        public Actor _firstActor;
        public Actor _lastActor;

        /// <summary>
        /// Slot 0 pins the start point and slot 1 pins the end point; a slot is null when that end
        /// is free.
        /// </summary>
        public Joint[] _joints;
        /// <summary>
        /// Index of the anchor on the attached actor, as returned by that actor's GetClosestAnchor.
        /// </summary>
        public int _firstAnchorIndex;
        public int _lastAnchorIndex;
        
        public EBarType _barType;
        public int _selectedExtrema;

        public bool _bCollide;
        public bool _bIsDetaching; // detaching neighbours can lead to stack overflow without this guard bool


        /// <summary>
        /// A colliding bar becomes a black Fence and a non-colliding one a brown Line; the type
        /// chosen here drives the fixture settings in Create and the draw order in Reset.
        /// </summary>
        public Bar(Game1 game, bool bCollide)
            : base(game)
        {
            _actorType = (int)ActorType.Bar;
            _texture = -1;
            _renderLayer = 3;
            _actorType = (int)ActorType.Bar;

            _savedBarState = new BarState();

            _barType = bCollide ? EBarType.Fence : EBarType.Line;
            _firstActor = null;
            _lastActor = null;
            _bCollide = bCollide;

            // Collide: Fence (black)
            // Don't collide: Line (brown)
            if (_bCollide)
            {
                _color = new Color(0, 0, 0);
            }
            else
            {
                _color = new Color(113, 83, 57);
            }

            _joints = new Joint[2];
            _joints[0] = null;
            _joints[1] = null;
            _firstAnchorIndex = 0;
            _lastAnchorIndex = 0;

            // Bar has always moving parts
            _game._gameManager.AddTickableActor(this);

            // Reset depends on _barType, so it must run after the type is set.
            Reset();
        }

        /// <summary>
        /// Sets the draw order: 1 for fences and 3 for every other bar type.
        /// </summary>
        void Reset()
        {
            if (_barType == EBarType.Fence)
            {
                DrawOrder = 1;
                return;
            }

            DrawOrder = 3;
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            // update from physics engine
            UpdateFromBody();

            // compute rot and pos
            Rect2 rect = ((RectComponent)_physicsComponent).GetRect2();

            Color col = _color;
            // While blinking, the selected bar's alpha drops by 100 and is clamped at 0, so an
            // opaque 255 becomes 155.
            if (_bIsSelected)
            {
                if (_game._gameManager._bIsBlinking)
                {
                    col.A = (byte)MathHelper.Clamp(col.A - 100, 0, 255);
                }
            }

            Vector2 pos;

            // dynamic anchor or object - get position from pin's two anchors
            float angle = _angle;
            // When both ends are pinned, the joint anchors decide the geometry. With world anchors
            // A (0,0) and B (100,0), the angle is 0, the position is (50,0), and the rectangle
            // runs from -50 with a length of 100.
            if (_joints[0] != null && _joints[1] != null)
            {
                Vector2 anchorA = _joints[0].GetAnchorA();
                Vector2 anchorB = _joints[1].GetAnchorA();

                Vector2 anchorWorldA = new Vector2(anchorA.X, anchorA.Y) * Physics.phy2WorldScale;
                Vector2 anchorWorldB = new Vector2(anchorB.X, anchorB.Y) * Physics.phy2WorldScale;

                Vector2 dir = anchorWorldB - anchorWorldA;
                angle = (float)Math.Atan2(dir.Y, dir.X);

                // Only a turn of more than 30 degrees (pi/6) snaps the body to the anchor
                // direction; it is then stopped so it does not keep spinning from its old motion.
                if (Math.Abs(_angle - angle) > MathHelper.Pi / 6.0f) //AVOID REORIENTATION
                {
                    _angle = angle;
                    UpdateBodyFromObject();
                    _physicsComponent._body.SetLinearVelocity(Vector2.Zero);
                    _physicsComponent._body.SetAngularVelocity(0.0f);
                }

                pos = ((anchorWorldB - anchorWorldA) * 0.5f) + anchorWorldA;

                float vecLength = (anchorWorldB - anchorWorldA).Length();
                rect._origin.X = -vecLength * 0.5f;
                rect._size.X = vecLength;
            }
            else
            {
                // With a free end, the bar is drawn at its stored box centre and angle.
                pos = _box._center;
            }

            // draw bar
            if (_texture == -1)
            { 
                _game._renderUtils.DrawSolidOrientedRect(rect, pos, angle, Vector2.One, col, false, col);
            }
            else
            {
                _game._renderUtils.DrawTextureOrientedRect(rect, pos, angle, Vector2.One,
                    (ETextures)_texture, new Rectangle(0, 0, 512, 32));
            }

            // draw joints
            for (int i = 0; i < 2; ++i)
            {
                if (_joints[i] != null)
                {
                    Vector2 anchor = _joints[i].GetAnchorA();
                    
                    Vector2 anchorWorld = anchor * Physics.phy2WorldScale;

                    // The joint marker is a square centred on the anchor: 20 by 20 for a fence and
                    // 10 by 10 for any other bar.
                    float halfWidth = 0.0f;
                    if (_barType == EBarType.Fence)
                    {
                        halfWidth = 10.0f;
                    }
                    else
                    {
                        halfWidth = 5.0f;
                    }

                    Rect2 rectAnchor = new Rect2(-halfWidth, -halfWidth, 2.0f * halfWidth, 2.0f * halfWidth);

                    _game._renderUtils.DrawTextureOrientedRect(rectAnchor, anchorWorld, 0, Vector2.One,
                        _barType == EBarType.Fence ? ETextures.CrayonHole : ETextures.CrayonAnchor_rect, new Rectangle(0, 0, 32, 32));
                }
            }
        }

        public override string GetName()
        {
            if (_barType == EBarType.Fence)
            {
                return "BarFence";
            }
            else if (_barType == EBarType.Line)
            {
                return "Line";
            }
            else if (_barType == EBarType.Rope)
            {
                return "Rope";
            }

            return "Bar";
        }

        /// <summary>
        /// Removes both joints from the physics world; the body itself is destroyed later in
        /// FinishDestroy.
        /// </summary>
        public override void BeginDestroy()
        {
            for (int i = 0; i < 2; ++i)
            {
                if (_joints[i] != null)
                {
                    Physics.GetInstance()._world.DestroyJoint(_joints[i]);
                    _joints[i] = null;
                }
            }
        }

        public override void FinishDestroy()
        {
            DestroyBody();
            base.FinishDestroy();
        }

        /// <summary>
        /// origin is in world units and is scaled to physics units. The revolute joint pins body to
        /// prevBody at that point, or to the ground body when prevBody is null.
        /// </summary>
        public Joint CreateJoint(Vector2 origin, Box2D.XNA.Body body, Box2D.XNA.Body prevBody) 
        {
            RevoluteJointDef jointDef = new RevoluteJointDef();
            // Pinned bodies do not collide with each other.
            jointDef.collideConnected = false;
            Vector2 world = origin * Physics.world2PhyScale;

            if (prevBody == null)
            {
                jointDef.Initialize(Physics.GetInstance()._ground, body, world);
            }
            else
            {
                jointDef.Initialize(prevBody, body, world);
            }
            Joint joint = Physics.GetInstance()._world.CreateJoint(jointDef);
            ReferenceJoint(joint);
            return joint;
        }

        /// <summary>
        /// Clears whichever slot holds the given joint; a joint this bar does not own leaves both
        /// slots unchanged.
        /// </summary>
        public override void Dereference(Joint inJoint)
        {
            if (inJoint == _joints[0])
            {
                _joints[0] = null;
            }
            if (inJoint == _joints[1])
            {
                _joints[1] = null;
            }
        }

        private void ReferenceJoint(Joint joint)
        {
        }

        /// <summary>
        /// Builds the body from two world points, then joins each end to the given actors. The
        /// fixture settings depend on both _bCollide and _barType.
        /// </summary>
        public void Create(Vector2 origin, Vector2 dest, Actor prevActor, Actor lastActor, float height)
        {
            { /*fixture*/
                FixtureDef fixtureDef = new FixtureDef();
                fixtureDef.friction = 0.3f;
                fixtureDef.restitution = 0.5f;

                if (_bCollide && _barType == EBarType.Fence)
                {
                    fixtureDef.filter.categoryBits = (ushort)CollisionFilter.Bar;
                    fixtureDef.density = 0.3f;
                    fixtureDef.friction = 1.0f;
                    fixtureDef.restitution = 0.5f;
                }
                else if (_bCollide)
                {
                    fixtureDef.filter.categoryBits = (ushort)CollisionFilter.Bar;
                    fixtureDef.density = 0.5f;
                }
                else if (_barType == EBarType.Line)
                {
                    // A mask of 0 makes the line collide with nothing, yet it keeps the Bar
                    // category.
                    fixtureDef.filter.categoryBits = (ushort)CollisionFilter.Bar;
                    fixtureDef.filter.maskBits = 0;
                    fixtureDef.density = 1.0f;
                    fixtureDef.friction = 0.3f;
                    fixtureDef.restitution = 1.0f;
                }
                else /* don't collide / normal bar*/
                {
                    // With a zero category and mask, the fixture neither collides nor is collided
                    // with.
                    fixtureDef.filter.categoryBits = 0;
                    fixtureDef.filter.maskBits = 0;
                    fixtureDef.density = 0.1f;
                } 
                
                Vector2 vec = dest - origin;
                float length = vec.Length();
                // don't allow too small bars
                if (length < 10)
                {
                    // For example, a 4-unit drag still gives a bar 10 units long, centred on the
                    // midpoint of the two points.
                    length = 10;
                }
                // Example: origin (0,0) and dest (30,40) give a length of 50, an angle of about
                // 0.927 rad, a middle of (15,20) and half lengths (25, height/2).
                float barAngle = (float)Math.Atan2(vec.Y, vec.X);
                Matrix matrix = Matrix.CreateRotationZ(barAngle);
                Vector2 boxLengths = new Vector2(length, height);
                Vector2 boxHalfLengths = boxLengths * 0.5f;

                Vector2 middle = origin + vec * 0.5f;

                _box = new Box2(middle, boxHalfLengths);
                _angle = barAngle;

                // The body must exist before AttachTo, because CreateJoint uses
                // _physicsComponent._body.
                CreateBody(true, fixtureDef);
                _physicsComponent._body.SetAwake(true);

                AttachTo(origin, dest, prevActor, lastActor);

                _firstActor = prevActor;
                _lastActor = lastActor;
            }
        }

        /// <summary>
        /// For each non-null actor, the old joint in that slot is replaced. A null actor leaves its
        /// slot as it was, and an actor without a body leaves the slot null.
        /// </summary>
        public void AttachTo(Vector2 origin, Vector2 dest, Actor prevActor, Actor lastActor)
        { 
            if (prevActor != null)
            {
                if (_joints[0] != null)
                {
                    Physics.GetInstance()._world.DestroyJoint(_joints[0]);
                    _joints[0] = null;
                }
                if (prevActor._physicsComponent._body != null)
                {
                    _joints[0] = CreateJoint(origin, _physicsComponent._body, prevActor._physicsComponent._body);
                }
            }
                
            if (lastActor != null)
            {
                if (_joints[1] != null)
                {
                    Physics.GetInstance()._world.DestroyJoint(_joints[1]);
                    _joints[1] = null;
                }
                if (lastActor._physicsComponent._body != null)
                {
                    _joints[1] = CreateJoint(dest, _physicsComponent._body, lastActor._physicsComponent._body);
                }
            }
        }

        /// <summary>
        /// Destroys the joint in the world and nulls the caller's slot through the ref parameter.
        /// </summary>
        private void DestroyJoint(ref Joint joint)
        {
            Actor prevActor = (Actor)joint.GetBodyA().GetUserData();
            if (prevActor == this)
            {
                prevActor = (Actor)joint.GetBodyB().GetUserData();
            }
            Physics.GetInstance()._world.DestroyJoint(joint);
            joint = null;
        }

        /// <summary>
        /// The _bIsDetaching flag keeps neighbours from detaching this bar again while it is still
        /// detaching.
        /// </summary>
        public void Detach(bool bDetachNeighbors)
        {
            if (_bIsDetaching)
                return;

            _bIsDetaching = true;

            if (bDetachNeighbors && _physicsComponent._body != null)
            {
                // Each neighbouring bar pinned to this body is detached without its own
                // neighbours, then re-attached through the game manager at its current end points.
                JointEdge jointEdge = _physicsComponent._body.GetJointList();
                while (jointEdge != null)
                {
                    // The next edge is read first, because destroying a neighbour's joints can
                    // remove the current edge from this body's list.
                    JointEdge nextEdge = jointEdge.Next;

                    if (jointEdge.Other != null && jointEdge.Other.GetUserData() != null)
                    {
                        Actor otherActor = (Actor)jointEdge.Other.GetUserData();
                        if (otherActor != null && otherActor._actorType == (int)ActorType.Bar)
                        {
                            Bar bar = (Bar)otherActor;
                            if (!bar._bIsDetaching)
                            {
                                bar.Detach(false);

                                Vector2 firstPoint;
                                Vector2 secondPoint;
                                bar.ComputeExtremas(out firstPoint, out secondPoint);

                                _game._gameManager.FindAttachment(bar, firstPoint, secondPoint);
                            }
                        }
                    }

                    jointEdge = nextEdge;
                }
            }


            // The bar's own joints go last, after the neighbours have been handled through the
            // joint list.
            if (_joints[0] != null)
            {
                DestroyJoint(ref _joints[0]);

                _joints[0] = null;
            }
            if (_joints[1] != null)
            {
                DestroyJoint(ref _joints[1]);

                _joints[1] = null;
            }

            _bIsDetaching = false;
        }

        public void Destroy()
        {
            // destroy joints
            for (int i = 0; i < 2; ++i)
            {
                if (_joints[i] != null)
                {
                    DestroyJoint(ref _joints[i]);
                }
            }

            // destroy body
            DestroyBody();
        }

        /// <summary>
        /// aState must be a BarState, or the cast throws. End points come from the bar's current
        /// geometry, and an end with no actor stores id 0.
        /// </summary>
        public override void SaveState(ref ActorState aState)
        {
            base.SaveState(ref aState);

            BarState state = (BarState)aState;
            ComputeExtremas(out state._start, out state._end);
            state._anchorId[0] = _firstAnchorIndex;
            state._anchorId[1] = _lastAnchorIndex;

            if (_firstActor != null)
            {
                state._actorId[0] = _firstActor._id;
            }
            else
            {
                state._actorId[0] = 0;
            }
            if (_lastActor != null)
            {
                state._actorId[1] = _lastActor._id;
            }
            else
            {
                state._actorId[1] = 0;
            }
        }

        /// <summary>
        /// Creates only a free body 6 units tall with no joints. The joints are made in
        /// FinishRestoring, which resolves the saved actor ids.
        /// </summary>
        public override void RestoreFromState(ActorState aState)
        {
            BarState state = (BarState)aState;

            _id = state._id;

            Create(state._start, state._end, null, null, 6.0f);
            _firstAnchorIndex = state._anchorId[0];
            _lastAnchorIndex = state._anchorId[1];
            
            Vector2 anchor = Vector2.Zero;
            if (_firstActor != null)
            {
                _firstAnchorIndex = _firstActor.GetClosestAnchor(state._start, ref anchor);
            }

            if (_lastActor != null)
            {
                _lastAnchorIndex = _lastActor.GetClosestAnchor(state._end, ref anchor);
            }

            Vector2 firstPoint;
            Vector2 secondPoint;
            ComputeExtremas(out firstPoint, out secondPoint);
       }

        /// <summary>
        /// Looks up both actors by their saved ids and pins the saved end points to them.
        /// </summary>
        public void FinishRestoring(BarState state)
        {
            ActorState aState = state;
            base.FinishRestoring(ref aState);
            _firstActor = _game._gameManager.FindActorById(state._actorId[0]);
            _lastActor = _game._gameManager.FindActorById(state._actorId[1]);

            AttachTo(state._start, state._end, _firstActor, _lastActor);

            Vector2 firstPoint;
            Vector2 secondPoint;
            ComputeExtremas(out firstPoint, out secondPoint);
        }

        bool IsAttachedTo(Actor actor)
        {
            if (actor == _firstActor)
            {
                return true;
            }
            else if (actor == _lastActor)
            {
                return true;
            }

            return false;                
        }

        /// <summary>
        /// Selection radius is 28, which is 1.4 times the 20-unit anchor radius.
        /// </summary>
        public override float GetSelectionRadius()
        {
            return 1.4f * 20.0f;
        }

        public override float GetAnchorRadius()
        {
            return 20.0f;
        }

        /// <summary>
        /// A bar always offers exactly its two end points, whatever maxPoints is.
        /// </summary>
        public override int GetSelectionPoints(out Vector2[] points, int maxPoints)
        {
            points = new Vector2[2];

            ComputeExtremas(out points[0], out points[1]);

            return 2;
        }

        /// <summary>
        /// Returns 0 for the start point, 1 for the end point, or kIndexNone. On a tie the start
        /// wins, because the comparison is strict.
        /// </summary>
        public override int GetClosestAnchor(Vector2 point, ref Vector2 anchor)
        {
            // This limit is compared with squared distances, so a point more than about 3162 units
            // from both ends returns kIndexNone and leaves anchor unchanged.
            float closestDist = 10000000;
            int closestAnchor = Constants.kIndexNone;

            Vector2[] ends = new Vector2[2];

            ComputeExtremas(out ends[0], out ends[1]);

            for (int i = 0; i < 2; ++i)
            {
                float dist = (ends[i] - point).LengthSquared();

                if (dist < closestDist)
                {
                    anchor = ends[i];
                    closestDist = dist;
                    closestAnchor = i;
                }
            }

            return closestAnchor;
        }

        /// <summary>
        /// Only the two end points are stored, as four floats in this order: start.X, start.Y,
        /// end.X, end.Y.
        /// </summary>
        public override void Serialize(Archive ar)
        {
            base.Serialize(ar);

            Vector2 start;
            Vector2 end;
            if (ar.IsSaving())
            {
                ComputeExtremas(out start, out end);
            }
            else
            {
                start = new Vector2();
                end = new Vector2();
            }
            
            ar.Serialize(ref start.X);
            ar.Serialize(ref start.Y);
            ar.Serialize(ref end.X);
            ar.Serialize(ref end.Y);

            // A loaded bar is always rebuilt as an unpinned fence 20 units tall with the red brick
            // texture.
            if (ar.IsLoading())
            {
                _barType = EBarType.Fence;
                Create(start, end, null, null, 20.0f);
                _texture = (int)ETextures.CrayonBrick_red_11;
            }
        }

        /// <summary>
        /// Draw order depends on the bar type that was restored.
        /// </summary>
        public override void PostLoad()
        {
            Reset();
        }
    }
}
