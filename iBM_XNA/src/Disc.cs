/*
 * Represents a circular physics actor whose centre and radius live in a CircleComponent, so
 * position and size are read from and written to that component rather than local fields.
 * CreateBodyFromType chooses a material and colours by type and calls CreateBody. CreateBody makes
 * a Box2D body at the component's position, attaches a circle fixture and reapplies the stored
 * velocity. Each Draw first copies pose and velocity back from the body, then renders a filled
 * circle. Serialize stores the radius as a half-precision float followed by a type byte.
 */
using System;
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
    public class Disc : Actor
    {
        public Disc(Game1 game)
            : base(game)
        {
            _actorType = (ushort)ActorType.Disc;

            _type = EBrickType.Static;

            _bCanRotateInEditor = false;
            _bRenderBorder = false;

            _vel = new Vector2(0.0f, 0.0f);

            // The component starts at the origin with radius 10 until SetRadius or loading changes
            // it.
            _physicsComponent = new CircleComponent(new Vector2(0.0f,0.0f), 10.0f);

            DrawOrder = 1;

        }

        public override string GetName()
        {
            switch (_type)
            {
                case EBrickType.Heavy:
                    {
                        return "DiscHeavy";
                    }
                case EBrickType.Light:
                    {
                        return "DiscLight";
                    }
                default:
                    return "Disc";
            }
        }

        public override void BeginDestroy()
        {
            _physicsComponent.BeginDestroy();
        }

        public override void FinishDestroy()
        {
            DestroyBody();
            base.FinishDestroy();
        }

        /// <summary>
        /// Creates the body directly in the physics world at the component's position scaled to
        /// physics units, with userData linking it back to this disc. A given FixtureDef is used as
        /// is; null falls back to a circle of the component's radius with density 1, friction 0.3
        /// and restitution 0.5.
        /// </summary>
        public void CreateBody(bool bIsDynamic, FixtureDef circleDef)
        {
            BodyDef bd = new BodyDef();

            Vector2 center = GetPosition();
            bd.position = Physics.world2PhyScale * center;

            bd.type = bIsDynamic ? BodyType.Dynamic : BodyType.Static;
            bd.userData = this;

            _physicsComponent._body = Physics.GetInstance()._world.CreateBody(bd);

            if (circleDef != null)
            {
                _physicsComponent._body.CreateFixture(circleDef);
            }
            else
            {
                CircleShape circle = new CircleShape();
                circle._radius = GetRadius() * Physics.world2PhyScale;
                circle._p = new Vector2(0.0f, 0.0f);

                FixtureDef fixtureDef = new FixtureDef();
                fixtureDef.shape = circle;
                fixtureDef.density = 1.0f;
                fixtureDef.friction = 0.30f;
                fixtureDef.restitution = 0.5f;

                _physicsComponent._body.CreateFixture(fixtureDef);
            }

            // Reapplies `_vel`, the last velocity copied from a body or the zero set in the
            // constructor, so a rebuilt body continues at that speed; the angle is then reset to
            // 0.
            SetLinearVelocity(_vel);

            _angle = 0;
        }

        /// <summary>
        /// Lets the component copy its pose from the body, then caches the angle and the linear
        /// velocity in world units; skipped without a body or while Physics updates are disabled.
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

            _physicsComponent.UpdateFromBody();
            _angle = _physicsComponent.GetAngle();


            _vel = (_physicsComponent._body.GetLinearVelocity() * Physics.phy2WorldScale);
        }

        /// <summary>
        /// Writes position, angle and `_vel` back to the body; the transform goes through the
        /// component, while the velocity is scaled to physics units here.
        /// </summary>
        public override void UpdateBodyFromObject()
        {
            if (_physicsComponent._body == null)
            {
                return;
            }

            _physicsComponent.SetTransform(GetPosition(), _angle);


            Vector2 linearVelocity = _vel;
            linearVelocity *= Physics.world2PhyScale;
            _physicsComponent._body.SetLinearVelocity(linearVelocity);
        }

        public void AttachUsingDistanceJoint()
        {
        }

        /// <summary>
        /// Position is owned by the component; the disc keeps no separate centre field.
        /// </summary>
        public override Vector2 GetPosition()
        {
            return (_physicsComponent.GetPosition());
        }

        /// <summary>
        /// Uses the current `_angle`, so set the angle before the position when both change.
        /// </summary>
        public override void SetPosition(Vector2 position)
        {
            _physicsComponent.SetTransform(position, _angle);
        }
         
         public void SetRadius(float radius)
        {
            ((CircleComponent)_physicsComponent)._circle._radius = radius;
        }

         public float GetRadius()
         {
             return ((CircleComponent)_physicsComponent)._circle._radius;
         }

        /// <summary>
        /// Converts the body's velocity to world units; without a body it returns zero.
        /// </summary>
        public Vector2 GetLinearVelocity()
        {
            Vector2 vel = new Vector2(0.0f, 0.0f);
            if (_physicsComponent._body != null)
            {
                vel = _physicsComponent._body.GetLinearVelocity();
                vel *= Physics.phy2WorldScale;
            }
            return vel;
        }
        /// <summary>
        /// Without a body the call does nothing, so it cannot preset a velocity for a later
        /// CreateBody; `_vel` is what CreateBody applies.
        /// </summary>
        public void SetLinearVelocity(Vector2 vel)
        {
            if (_physicsComponent._body != null)
            {
                _physicsComponent._body.SetLinearVelocity(Physics.world2PhyScale * vel);
            }
        }

        /// <summary>
        /// The anchor radius equals the disc's radius, unlike Brick's fixed value.
        /// </summary>
        public override float GetAnchorRadius()
        {
            return ((CircleComponent)_physicsComponent)._circle._radius;
        }

        public override void Draw(GameTime gameTime)
        {
            // The pose is refreshed from physics first, so the circle is drawn where the body is,
            // at the component's radius and without rotation.
            base.Draw(gameTime);

            UpdateFromBody();

            Vector2 position = GetPosition();
            Matrix rotationMatrix = Matrix.CreateRotationZ(_angle);
            float radius = GetRadius() * 1.0f;

            Rectangle textureDestination = new Rectangle((int)(position.X - radius),
            					(int)(position.Y - radius), (int)(radius * 2.0f), (int)(radius * 2.0f));
            _game._renderUtils.DrawSolidCircle(position, radius, new Vector2(1.0f, 1.0f), _color);
        }

        /// <summary>
        /// One path for save and load: the radius passes through the archive as a HalfSingle, then
        /// the type byte, and on load the radius goes back into the component. A radius of 10.3
        /// returns as 10.296875 at half precision.
        /// </summary>
        public override void Serialize(Archive ar)
        {
            base.Serialize(ar);
            HalfSingle vals;
            vals = new HalfSingle();
            Byte typeByte = 0;

            // Write
            if (ar.IsSaving())
            {
                typeByte = (Byte)_type;
                vals = new HalfSingle(GetRadius());
            }

            // Radius first, then type; both directions must keep this order.
            ar.Serialize(ref vals);
            ar.Serialize(ref typeByte);

            // Read
            if (ar.IsLoading())
            {
                SetRadius(vals.ToSingle());
                _type = (EBrickType)typeByte;
            }
        }

        // Called after load to create physics object
        public void CreateBodyFromType(EBrickType brickType)
        {
            // The circle's radius is converted to physics units once, before the branches. Static
            // is the only type with a static body and the only one that sets friction and
            // restitution; Heavy and Light keep FixtureDef's own values for those.
            _type = brickType;
             
            _bIsStatic = _type == EBrickType.Static;

            DestroyBody();
            bool bIsDynamic = false;
            CircleShape circle = new CircleShape();
            FixtureDef circleDef = new FixtureDef();
            circle._radius = GetRadius() * Physics.world2PhyScale;
            circleDef.shape = circle;

            if (_type == EBrickType.Static)
            {
                bIsDynamic = false;
                circleDef.friction = 0.3f;
                circleDef.restitution = 0.8f;
                circleDef.density = 1.0f;
                _color = _game._gameView._fgColor;
            }
            else if (_type == EBrickType.Heavy)
            {
                bIsDynamic = true;
                circleDef.density = 5.0f;
                _color = GameConstants.kDarkFill;
                _bRenderBorder = true;
                _borderColor = GameConstants.kDarkBorder;
            }
            else
            {
                bIsDynamic = true;
                circleDef.density = 1.0f;
                _color = GameConstants.kLightFill;
                _borderColor = GameConstants.kLightBorder;
                _bRenderBorder = true;
            }
            CreateBody(bIsDynamic, circleDef);
        }

        public override void SaveState(ref ActorState state)
        {
            base.SaveState(ref state);
            // Both components of _extent hold the radius, and RestoreFromState reads back only X.
            state._extent.Y = state._extent.X = GetRadius();
        }

        public override void RestoreFromState(ActorState state)
        {
            // The angle is restored before SetPosition because SetPosition passes `_angle` to the
            // component; the radius comes from `_extent.X`, matching SaveState.
            base.RestoreFromState(state);

            _angle = state._angle;
            SetPosition(state._pos);
            SetRadius(state._extent.X);

            // The body is rebuilt here only when the actor type is exactly Disc, so an actor with
            // another `_actorType` that runs this method gets no body from it.
            if (_actorType == (ushort)ActorType.Disc)
            {
                CreateBodyFromType(_type);
            }
        }

        public int _texture;
        public Color _color;
        public Color _borderColor;

        public Rectangle _uvs;

        /// <summary>
        /// `_vel` is the world-unit velocity cached by UpdateFromBody and applied by CreateBody and
        /// UpdateBodyFromObject.
        /// </summary>
        public Vector2 _vel;
        public EBrickType _type;
        public bool _bRenderBorder;

    }
} // namespace 
