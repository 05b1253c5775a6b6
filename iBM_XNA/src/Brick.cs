/*
 * Represents a rectangular physics block. A Box2 keeps its centre and half-extents in world units,
 * `_angle` holds the rotation, and a RectComponent owns the Box2D body. CreateBodyFromType picks
 * density, friction, restitution and colours from the brick type, then CreateBody builds the body
 * at the box centre and tags it with the brick. Each Draw first pulls the body's pose back into
 * the box, then renders the rotated rectangle. Serialize stores the two extents as half-precision
 * floats plus a type byte, and RestoreFromState rebuilds the body from the restored box.
 */
using iBM_XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Phone.Tasks;
using Box2D.XNA;
using iBM_Data;

namespace iBM_XNA
{
    /// <summary>
    /// Oriented box: `_center` is the middle, `_extent` holds the half-width and half-height, and
    /// `_axis` the local axes; only the two-argument constructor fills `_axis`, with the world X
    /// and Y axes.
    /// </summary>
    public class Box2
    {
        public Box2()
        {
        }
        public Box2(Vector2 center, Vector2 size)
        {
            _center = center;
            _extent = size;

            _axis = new Vector2[2];
            _axis[0] = new Vector2(1.0f, 0.0f);
            _axis[1] = new Vector2(0.0f, 1.0f);
        }
        public Vector2 _center;		// center of box
        public Vector2[] _axis;		// [2] orthogonal unit vectors
        public Vector2 _extent;		// [2] 'radii' of box

        /// <summary>
        /// Axis-aligned rectangle spanning twice the extents, ignoring `_axis`; e.g. centre
        /// (100,100) and extents (40,10) give origin (60,90) and size (80,20).
        /// </summary>
        private Rect2 GetBoundingRect()
        {
            return new Rect2(_center.X - _extent.X, _center.Y - _extent.Y, 2.0f * _extent.X, 2.0f * _extent.Y);
        }
    }

    public class Brick : Actor
    {
        /// <summary>
        /// Starts as a static brick with zero velocity and an empty Box2; no body exists until
        /// CreateBody or CreateBodyFromType runs.
        /// </summary>
        public Brick(Game1 game)
            : base(game)
        {
            _actorType = (ushort)ActorType.Brick;

            _type = EBrickType.Static;

            _bCanRotateInEditor = false;
            _bRenderBorder = false;
            _box = new Box2();

            _vel = new Vector2(0.0f, 0.0f);

            _physicsComponent = new RectComponent();
            
            DrawOrder = 1;
        }

        public override string GetName()
        {
            // Static and any type other than Heavy or Light fall through to "Brick".
            switch (_type)
            {
                case EBrickType.Heavy:
                    {
                        return "BrickHeavy";
                    }
                case EBrickType.Light:
                    {
                        return "BrickLight";
                    }
                default:
                    return "Brick";
            }
        }

        public override void BeginDestroy()
        {
            // Nothing is handed to the component when no body exists.
            if (_physicsComponent._body == null)
            {
                return;
            }

            _physicsComponent.BeginDestroy();
        }

        public override void FinishDestroy()
        {
            // The base cleanup runs before the null check, so it happens even for a brick without
            // a body.
            base.FinishDestroy();
            if (_physicsComponent._body == null)
            {
                return;
            }

            DestroyBody();

        }

        /// <summary>
        /// Builds the body through the RectComponent from the current box, stores this brick as the
        /// body's user data so the body can be mapped back to its brick, then places it at the box
        /// centre.
        /// </summary>
        public void CreateBody(bool bIsDynamic, FixtureDef polyDef)
        {
            ((RectComponent)_physicsComponent).CreateBody(_box, bIsDynamic, polyDef);
            if (_physicsComponent._body != null)
            {
                _physicsComponent._body.SetUserData(this);
            }
            // The transform is applied after creation, so the new body takes `_angle` as well as
            // the centre.
            _physicsComponent.SetTransform(_box._center, _angle);
        }

        /// <summary>
        /// Copies the body's position, scaled from physics to world units, and its angle into the
        /// box; nothing changes without a body or while Physics has updates disabled.
        /// </summary>
        public void UpdateFromBody()
        {
            if (_physicsComponent._body == null)
            {
                return;
            }

            if (Physics.GetInstance()._bDisableUpdate)
            {
                return;
            }
            _box._center = Physics.phy2WorldScale * _physicsComponent._body.GetPosition();
            _angle = _physicsComponent._body.GetAngle();
        }

        /// <summary>
        /// Reverse of UpdateFromBody: pushes the box centre, scaled to physics units, and `_angle`
        /// onto the body.
        /// </summary>
        public override void UpdateBodyFromObject()
        {
            if (_physicsComponent._body == null)
            {
                return;
            }

            _physicsComponent._body.SetTransform(_box._center * Physics.world2PhyScale, _angle);
        }

        public void AttachUsingDistanceJoint()
        {
        }

        public override Vector2 GetPosition()
        {
            return (_box._center);
        }

        /// <summary>
        /// Moves both the box and the component, so GetPosition and the physics side agree.
        /// </summary>
        public override void SetPosition(Vector2 center)
        {
            _box._center = center;
            _physicsComponent.SetTransform(center, _angle);
        }

        public Vector2 Center()
        {
            return _box._center;
        }

        public void SetLinearVelocity(Vector2 vel)
        {
        }

        /// <summary>
        /// Fixed anchor radius that does not depend on the brick's size.
        /// </summary>
        public override float GetAnchorRadius()
        {
            return 256.0f;
        }

        public override void Draw(GameTime gameTime)
        {
            // The pose is refreshed from physics before drawing so the picture matches the
            // simulated body; the component's rectangle corners are treated as offsets from the
            // centre, rotated by `_angle`, then shifted by the centre.
            base.Draw(gameTime);

            UpdateFromBody();
            Rect2 rect = ((RectComponent)_physicsComponent).GetRect2();
            Vector2 position = _box._center;

            Matrix rotationMatrix = Matrix.CreateRotationZ(_angle);
            Vector2 vecOrigin = new Vector2(rect._origin.X, rect._origin.Y);
            Vector2 vecEnd = new Vector2(rect._origin.X + rect._size.X, rect._origin.Y + rect._size.Y);
            Vector2[] vertices = new Vector2[4]
            {
                new Vector2(vecOrigin.X, vecOrigin.Y),
                new Vector2(vecEnd.X, vecOrigin.Y),
                new Vector2(vecEnd.X, vecEnd.Y),
                new Vector2(vecOrigin.X, vecEnd.Y),
            };
            // For a rectangle from (-40,-10) to (40,10) at angle π/2, corner (40,-10) rotates to
            // (10,40) before the centre is added.
            for (int i = 0; i < 4; i++)
            {
                vertices[i] = position + Vector2.Transform(vertices[i], rotationMatrix);
            }

            // The fifth argument is true for every non-static brick.
            _game._renderUtils.DrawSolidPolygon(ref vertices, 4, _color, _type != EBrickType.Static, _borderColor);

            // Joints attached to this body are drawn after the brick itself.
            _game.DrawJoints(_physicsComponent);
        }

        /// <summary>
        /// One routine serves saving and loading: on save the locals are filled from the brick, the
        /// same three values pass through the archive, and on load they are copied back. HalfSingle
        /// keeps roughly three significant digits, so an extent of 40.1 comes back as 40.09375.
        /// </summary>
        public override void Serialize(Archive ar)
        {
            base.Serialize(ar);
            HalfSingle[] vals = new HalfSingle[2];
            byte typeByte = 1;

            // Write
            if (ar.IsSaving())
            {
                typeByte = (byte)_type;
                vals[0] = new HalfSingle(_box._extent.X);
                vals[1] = new HalfSingle(_box._extent.Y);
            }

            // The order extent X, extent Y, type byte must stay the same for saving and loading,
            // or stored data is read into the wrong fields.
            ar.Serialize(ref vals[0]);
            ar.Serialize(ref vals[1]);
            ar.Serialize(ref typeByte);

            // Read
            if (ar.IsLoading())
            {
                _box._extent.X = vals[0].ToSingle();
                _box._extent.Y = vals[1].ToSingle();
                _type = (EBrickType)typeByte;
            }
        }

        /// <summary>
        /// Sets the type, recomputes the static flag, material and colours, and rebuilds the body;
        /// the old body is destroyed before the new one is made.
        /// </summary>
        public void CreateBodyFromType(EBrickType brickType, bool bForceNoRotate)
        {
            // Adjust rotation taking into account new dims
            if (!bForceNoRotate)
            {
                // Unless bForceNoRotate is set, a box taller than it is wide is turned into the
                // same shape lying along X: extents (10,40) at angle 0 become (40,10) at angle
                // π/2. This keeps the longer side in `_extent.X`, the only extent ComputeExtremas
                // uses.
                if (_box._extent.Y > _box._extent.X)
                {
                    float a = _box._extent.Y;
                    _box._extent.Y = _box._extent.X;
                    _box._extent.X = a;
                    _angle += MathHelper.Pi * 0.5f;
                    _angle = MathUtils.GoogleModulo(_angle, MathHelper.Pi * 2.0f);
                }
            }

            _type = brickType;

            _bIsStatic = _type == EBrickType.Static;

            DestroyBody();
            FixtureDef polyDef;
            bool bIsDynamic = true;

            // Shared defaults; each branch below overrides only some of them.
            polyDef = new FixtureDef();
            polyDef.density = 5.0f;
            polyDef.friction = 0.3f;
            polyDef.restitution = 0.5f;

            // Static bricks get a static body, the view's foreground colour and restitution 0.8,
            // keep density 5 and friction 0.3, and leave `_bRenderBorder` unchanged.
            if (_type == EBrickType.Static)
            {
                bIsDynamic = false;
                _color = _game._gameView._fgColor;
                polyDef.restitution = 0.8f;
            }
            else if (_type == EBrickType.Heavy)
            {
                // Heavy keeps friction 0.3 and takes its other material values and colours from
                // GameConstants.
                polyDef.restitution = GameConstants.kDark_Restitution;
                polyDef.density = GameConstants.kDark_Density;
                _color = GameConstants.kDarkFill;
                _borderColor = GameConstants.kDarkBorder;
                _bRenderBorder = true;
            }
            else
            {
                // Any type other than Static or Heavy is set up as Light, with friction lowered to
                // 0.2.
                polyDef.restitution = GameConstants.kLight_Restitution;
                polyDef.friction = 0.2f;
                polyDef.density = GameConstants.kLight_Density;
                _color = GameConstants.kLightFill;
                _borderColor = GameConstants.kLightBorder;
                _bRenderBorder = true;
            }

            CreateBody(bIsDynamic, polyDef);

        }

        public override void SaveState(ref ActorState state)
        {
            ActorState baseState = state;
            base.SaveState(ref baseState);
                // The extents are written into the _extent slot of the caller's state.
                state._extent.X = _box._extent.X;
                state._extent.Y = _box._extent.Y;
        }

        public override void RestoreFromState(ActorState state)
        {
            // Restores size, centre and angle, then rebuilds the body with the current type;
            // rotation is not forced off, so a state with the larger extent in Y is normalised by
            // the swap in CreateBodyFromType.
            base.RestoreFromState(state);

            _box._extent = state._extent;
            _box._center = state._pos;
            _angle = state._angle;

            CreateBodyFromType(_type, false);
        }

        public Rect2 GetRect2()
        {
            return ((RectComponent)_physicsComponent).GetRect2();
        }

        /// <summary>
        /// Gives the two ends of the brick's centre line along its local X axis. For centre
        /// (100,100), extent X 40 and angle π/2, the half axis is (0,40), so origin is (100,60) and
        /// end (100,140). The Y extent plays no part.
        /// </summary>
        public void ComputeExtremas(out Vector2 origin, out Vector2 end)
        {
            Matrix rotationMatrix = Matrix.CreateRotationZ(_angle);
            Vector2 halfAxis = Vector2.TransformNormal(new Vector2(_box._extent.X, 0), rotationMatrix);
            origin = _box._center - halfAxis;
            end = _box._center + halfAxis;
        }

        /// <summary>
        /// Projects the point onto the segment, where u is 0 at lineStart and 1 at lineEnd. Inside
        /// that range, distance gets the squared distance to the projected point and the result is
        /// 1. Outside it, distance is 1e9 and the result is 0. Example: segment (0,0)-(10,0) and
        /// point (4,3) give u = 0.4, foot (4,0) and distance 9.
        /// </summary>
        private int DistanceSquaredPointLine(Vector2 point, Vector2 lineStart, Vector2 lineEnd, out float distance)
        {
            float lineLength, u;
            Vector2 intersection = Vector2.Zero;
            Vector2 directionLine = lineEnd - lineStart;
            lineLength = directionLine.Length();

            u = ((point.X - lineStart.X) * (lineEnd.X - lineStart.X) + (point.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y)) / (lineLength * lineLength);

            if (u < 0.0f || u > 1.0f)
            {
                distance = 1000000000.0f; // closest point does not fall within the line segment
                return 0;
            }

            intersection.X = lineStart.X + u * (lineEnd.X - lineStart.X);
            intersection.Y = lineStart.Y + u * (lineEnd.Y - lineStart.Y);

            distance = (point - intersection).LengthSquared();
            return 1;
        }

        // Distance au carré du point du bloc le plus proche
        public float DistanceSquaredTo(Vector2 point)
        {
            // Only the centre line from ComputeExtremas is measured, so the result is the squared
            // distance to that segment, or 1e9 when the point projects beyond either end; the
            // helper's return flag is ignored.
            Vector2 origin, end;
            ComputeExtremas(out origin, out end);

            float d = 10000000000000.0f;
            DistanceSquaredPointLine(point, origin, end, out d);

            return d;
        }

        /// <summary>
        /// Geometry in world units; its centre is what UpdateFromBody and SetPosition keep in step
        /// with the body.
        /// </summary>
        public Box2 _box;
        public int _texture;
        /// <summary>
        /// `_color` and `_borderColor` are chosen by CreateBodyFromType from the type.
        /// </summary>
        public Color _color;
        public Color _borderColor;

        public Rectangle _uvs;

        public Vector2 _vel;
        /// <summary>
        /// `_type` decides name, material and colours, and is stored as one byte by Serialize.
        /// </summary>
        public EBrickType _type;
        public bool _bRenderBorder;
    }
} // namespace 
