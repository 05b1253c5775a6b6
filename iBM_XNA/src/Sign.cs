/*
 * Draws a physics brick as a narrow post with a board on top, and until the sign is marked read
 * the board pulses in scale and gives off particles that drift away and fade. The constructor adds
 * the actor to the game manager's tickable list and FinishDestroy removes it, so those two calls
 * must stay paired. Update moves the pulse and the emitter forward only while _bHasBeenRead is
 * false. SetHasBeenRead(true) clears live particles and puts the board back at rest, and PostLoad
 * rebuilds the body with a fixture that collides with nothing.
 */
using iBM_Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace iBM_XNA
{
    public class Sign : Brick
    {
        public Rectangle _signUVs;
        public Rectangle _signBarUVs;

        public float _swingTime;
        public float _swingAngle;
        public Vector2 _swingScale;

        ParticleEmitter _fxEmitter;
        public bool _bHasBeenRead;

        public Sign(Game1 game) : base(game)
        {
            _actorType = (ushort)ActorType.Sign;
            _bShouldConstrainProportion = true;
            _bIsSelectable = true;

            _fxEmitter = InitFx();

            _box._extent = new Vector2(43.0f, 58.0f);

            _signUVs = new Rectangle(0, 0, 55, 36);
            _signBarUVs = new Rectangle(64, 0, 32, 99);

            _swingTime = 0.0f;
            _swingAngle = 0.0f;

            DrawOrder = -1;

            game._gameManager.AddTickableActor(this);
        }
        public override void FinishDestroy()
        {
            _fxEmitter = null;
            _game._gameManager.RemoveTickableActor(this);

            base.FinishDestroy();
        }

        /// <summary>
        /// Particles start at 20x20 with velocity (0, -60) and no emitter gravity, so they keep
        /// that velocity, and their directions spread within a quarter pi. The size curve holds
        /// 20x20 from key 0 to 0.7 and then shrinks to zero at 1.0, while the color curve fades
        /// alpha from 1 to 0 over the same keys.
        /// </summary>
        ParticleEmitter InitFx()
        {
            ParticleEmitter fxEmitter = new ParticleEmitter(null, 3);
            fxEmitter._maxLifeTime = 2.0f;
            fxEmitter._spawnRate = 0.6f;
            fxEmitter._texture = (int)ETextures.Fx;
            fxEmitter._uvs = new Rect2(0.8125f, 0.000f, 0.1875f, 0.2890625f);
            fxEmitter._emitterGravity = new Vector2(0.0f, 0.0f);

            BaseParticle initParticle = fxEmitter._initParticle;
            initParticle._vel = new Vector2(0.0f, -60.0f);
            initParticle._size = new Vector2(20.0f, 20.0f);
            initParticle._color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

            ParticleGenerator generator = fxEmitter._generator;
            generator._startingAngle = 0.0f;
            generator._maxRangeAngle = MathHelper.Pi * 0.25f;
            generator._maxVelocityAngleRange = MathHelper.Pi * 0.25f;
            generator._maxAngularVelocityRange = 0.0f;

            fxEmitter._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 sizeCurve = fxEmitter._curveSize;
            sizeCurve.AppendPoint(0.0f, new Vector2(20.0f, 20.0f));
            sizeCurve.AppendPoint(0.7f, new Vector2(20.0f, 20.0f));
            sizeCurve.AppendPoint(1.0f, new Vector2(0.0f, 0.0f));

            fxEmitter._curveColor = new InterpCurveVector4(2);
            InterpCurveVector4 colorCurve = fxEmitter._curveColor;
            colorCurve.AppendPoint(0.0f, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            colorCurve.AppendPoint(1.0f, new Vector4(1.0f, 1.0f, 1.0f, 0.0f));

            return fxEmitter;
        }

        /// <summary>
        /// Only marking the sign read has side effects: particles are removed at once and the scale
        /// goes back to 1, so the board is drawn still. Passing false just lets Update restart the
        /// pulse from _swingTime 0.
        /// </summary>
        public void SetHasBeenRead(bool bHasBeenRead)
        {
            _bHasBeenRead = bHasBeenRead;
            if (_bHasBeenRead)
            {
                _fxEmitter.KillParticlesForced();
                _swingTime = 0.0f;
                _swingAngle = 0.0f;
                _swingScale = new Vector2(1.0f, 1.0f);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (_bHasBeenRead == false)
            {
                // Milliseconds is the 0 to 999 component of the span, not its total length.
                float deltaTime = gameTime.ElapsedGameTime.Milliseconds * 0.001f;

                // The scale uses the time from before this frame's increment, and X and Y each
                // stay within 0.85 to 1.15 at 8 and 14 rad/s. At _swingTime 0, X is 1 and Y is 1 +
                // 0.15·sin(4.2), about 0.87.
                _swingScale.X = 1.0f + 0.15f * (float)Math.Sin(_swingTime * 8.0f);
                _swingScale.Y = 1.0f + 0.15f * (float)Math.Sin((_swingTime + 0.3f) * 14.0f);

                _swingTime += deltaTime;

                // The spawn point follows the box center before the emitter steps, so new
                // particles start where the sign is now.
                _fxEmitter._initParticle._pos = _box._center;

                _fxEmitter.Update(deltaTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Vector2 center = GetPosition();
            Rect2 rect =  ((RectComponent)_physicsComponent).GetRect2();
            Rect2 rectBar = new Rect2(rect);
            // Scaling both origin X and width by 0.2 turns the full rect into the narrow post.
            rectBar._origin.X *= 0.2f;
            rectBar._size.X *= 0.2f;

            _game._renderUtils.DrawTextureOrientedRect(rectBar, center, _angle, Vector2.One, ETextures.Sign, _signBarUVs);

            float sign = 1.0f;
            float angle = _angle;
            // When the body is tipped past a quarter turn either way, the board is turned by pi so
            // it stays upright, and sign becomes 0, which zeroes the board's origin Y below. For
            // example, _angle 2.0 gives a board angle of about 5.14.
            if (_angle > Math.PI * 0.5 || _angle < -Math.PI * 0.5)
            {
                angle = _angle + MathHelper.Pi;
                sign = 0.0f;
            }

            // offset to consider the rotation
            Matrix transform = Matrix.CreateRotationZ(_angle);
            Vector2 offset = Vector2.Transform(rectBar._size * 0.15f, transform);
            center += offset;

            Rect2 rectBoard = new Rect2(rect);
            rectBoard._origin.Y *= sign;
            // The board takes half the body's height, and _swingAngle is added to the turned
            // angle, not to _angle.
            rectBoard._size.Y *= 0.5f;

            _game._renderUtils.DrawTextureOrientedRect(rectBoard, center, angle + _swingAngle, _swingScale, ETextures.Sign, _signUVs);

            _fxEmitter.Draw(_game._resourceManager);
        }

        public override void Serialize(Archive ar)
        {
            base.Serialize(ar);
        }

        public override void PostLoad()
        {
            // The loaded body is dropped and rebuilt. In Box2D a maskBits of 0 matches no
            // category, so this fixture collides with nothing.
            DestroyBody();

            Box2D.XNA.FixtureDef fixtureDef = new Box2D.XNA.FixtureDef();
            fixtureDef.filter.maskBits = 0;
            fixtureDef.density = 5.0f;
            fixtureDef.friction = 0.3f;
            fixtureDef.restitution = 0.5f;

            CreateBody(false, fixtureDef);
        }
    }
}
