/*
 * Implements the player ball actor. After loading it builds a circular physics body: a fixed
 * 15-unit body, or an obese body that keeps the stored radius. It also picks a sprite variant from
 * the level environment and the ball count. Each frame, Update runs the facial-expression state
 * machine (except when obese), drives the scale wobble or the goal-reached shrink-and-spiral, and
 * moves its particle emitters to follow the ball. The constructor creates the emitters and
 * registers the ball as tickable, and FinishDestroy undoes both. Draw renders either the obese
 * texture with pupils that look toward another actor, or the sprite-sheet frame that Animate
 * chose.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using Box2D.XNA;


namespace iBM_XNA
{
    public class Ball : Disc
    {
        // local anchors for obesity FX
        public Vector2[] _localAnchors = new Vector2[2];

        // scaling rendering impulse
        // it is basically a speed that decays over time
        public Vector2 _scaleImpulse;
        /// <summary>
        /// Accumulates elapsed seconds and drives the sine in the wobble formula in Update; it is
        /// never reset there, only by Reset.
        /// </summary>
        public float _scaleTimer = 0.0f;

        // last frame in which the ball has hit something (used by particles)
        public int _lastContactFrame = 0;

        // birds-eye view state
        public bool _bReachedGoal = false;
        /// <summary>
        /// Point the ball spirals into once _bReachedGoal is set; each frame the offset from it is
        /// shrunk to 90%.
        /// </summary>
        public Vector2 _goalCenter;
        /// <summary>
        /// Radians per second added to _angle during the goal spiral only.
        /// </summary>
        public float _angularVelocity = 0.0f;

        // fire emitter
        public ParticleEmitter _fireEmitter = null;
        /// <summary>
        /// Absolute game time compared in Update: fire spawning is switched off once more than 3
        /// seconds have passed since this value.
        /// </summary>
        public float _fireSpawningTime = 0;

        // trail emitter
        public ParticleEmitter _trailEmitter = null;

        // star emitter
        public ParticleEmitter _starEmitter = null;

        //sound
        public bool _bPlayHitSound = false;
        public float _timerHitSound = 10;

        // tears emitter
        public ParticleEmitter _tearsEmitter = null;

        // sleep emitter
        private ParticleEmitter _sleepEmitter = null;

        /// <summary>
        /// Index into _moshetteBlink while a blink sequence is running; values 1 and 2 are read,
        /// and 3 ends the sequence.
        /// </summary>
        public int _currentSubState = 0;

        /// <summary>
        /// Cast to int and used to index expressionUV, so its values must stay within that
        /// seven-entry table.
        /// </summary>
        public Anim _currentAnim = Anim.Idle;
        /// <summary>
        /// Expression to show once a blink or sleep finishes; Animate picks it at random from the
        /// first three values.
        /// </summary>
        public Anim _nextAnim = Anim.Idle;

        /// <summary>
        /// Selects which branch of Animate runs. Shock, Happy and Scared only pin the frame and
        /// never time out on their own.
        /// </summary>
        public AnimState _animState = AnimState.Idle;
        /// <summary>
        /// Countdown in seconds; Animate subtracts deltaTime and acts when it drops below zero.
        /// </summary>
        public float _currentAnimTime = 0.0f;

        /// <summary>
        /// Kept as a byte so it can be passed by ref to the archive. Draw, Animate and
        /// GetClosestAnchor test it for nonzero, but PostLoad tests it for exactly 1.
        /// </summary>
        public byte _bIsObese = 0;

        /// <summary>
        /// Set in PostLoad when the chosen texture is 2 or 3; switches Animate to the three-step
        /// blink sequence.
        /// </summary>
        public bool _bIsMoshette;

        /// <summary>
        /// Three-step blink used when _bIsMoshette is set: Blink for 0.1 s, Idle for 0.05 s, then
        /// Blink for 0.1 s. Animate enters step 0 directly with the same values and then advances
        /// to steps 1 and 2.
        /// </summary>
        public AnimDesc[] _moshetteBlink = new AnimDesc[]
        {
			new AnimDesc( Anim.Blink, 0.1f ),
			new AnimDesc( Anim.Idle, 0.05f ),
			new AnimDesc( Anim.Blink, 0.1f ),
        };

        // animation frames
        public Rectangle[] expressionUV = new Rectangle[]
        {
            new Rectangle(0,0,104,96),
            new Rectangle(208,0,104,96),
            new Rectangle(0,96,104,96),
            new Rectangle(104,0,104,96),
            new Rectangle(104,96,104,96),
            new Rectangle(312,0,104,96),
            new Rectangle(208,96,104,96),
        };

        /// <summary>
        /// One step of a timed animation sequence: which frame to show and for how many seconds.
        /// </summary>
        public class AnimDesc
        {
            public Anim _anim;
            public float _duration;
            public AnimDesc(Anim anim, float duration)
            {
                _anim = anim;
                _duration = duration;
            }
        }

        /// <summary>
        /// Creates all emitters except the trail with spawning off, and adds the ball to the game
        /// manager's tickable actors; FinishDestroy removes it again.
        /// </summary>
        public Ball(Game1 game) : base(game)
        {
            _actorType = (ushort)ActorType.Ball;
            _bIsObese = 0;
            _bCanScaleInEditor = false;
            _lastContactFrame = 0;

            // InitFire and InitStar assign their fields directly, while the tears and sleep
            // builders return the emitter.
            InitFire();
            InitStar();
            _tearsEmitter = InitTearsFx();
            _sleepEmitter = InitSleepFx();

            _vel = new Vector2(0.0f, 0.0f);

            //initialize for vs mode
            _timerHitSound = 10;
            _bPlayHitSound = false;

            // Draw order 3 sets where the ball is drawn relative to other drawable components.
            DrawOrder = 3;

            game._gameManager.AddTickableActor(this);
        }

        /// <summary>
        /// Builds the star burst emitter: 3 particles, each living 2 s, launched rightward at 60
        /// with a leftward gravity of 4. They keep full size and opacity for 80% of the curve, then
        /// shrink and fade to nothing.
        /// </summary>
        private void InitStar()
        {
            _starEmitter = new ParticleEmitter(_game._particleManager, 3);
            _starEmitter._bAllowSpawning = false;

            // spawn configuration
            _starEmitter._maxLifeTime = 2.0f;
            _starEmitter._spawnRate = 8.0f;
            // Random.Next's upper bound is exclusive, so this adds 0 or 1 and picks one of two
            // consecutive star textures.
            _starEmitter._texture = (int)ETextures.Star1 + new Random().Next(0, 2);
            _starEmitter._emitterGravity = new Vector2(-4.0f, 0.0f);

            // init ball prototype
            BaseParticle initParticle = _starEmitter._initParticle;
            initParticle._vel = new Vector2(60.0f, 0.0f);
            initParticle._size = new Vector2(30.0f, 30.0f);
            initParticle._color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

            ParticleGenerator generator = _starEmitter._generator;
            generator._maxVelocityAngleRange = MathHelper.Pi * 0.25f;
            generator._maxAngularVelocityRange = 5.0f;

            _starEmitter._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 emitterCurveSize = _starEmitter._curveSize;
            emitterCurveSize.AppendPoint(0.0f, new Vector2(40.0f, 40.0f));
            emitterCurveSize.AppendPoint(0.8f, new Vector2(40.0f, 40.0f));
            emitterCurveSize.AppendPoint(1.0f, new Vector2(0.0f, 0.0f));

            _starEmitter._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 emitterCurveColor = _starEmitter._curveColor;
            emitterCurveColor.AppendPoint(0.0f, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            emitterCurveColor.AppendPoint(0.8f, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            emitterCurveColor.AppendPoint(1.0f, new Vector4(1.0f, 1.0f, 1.0f, 0.0f));
        }

        /// <summary>
        /// Builds the sleep emitter: 6 particles at 2 per second, living 2 s, so about 4 are alive
        /// at once. They rise at 20 within a quarter-pi spread, grow from 0 to 30, and fade in then
        /// out. No particle manager is passed here, and Draw updates and draws this emitter itself.
        /// </summary>
        private ParticleEmitter InitSleepFx()
        {
            // emitter's particle instance count and pool
            ParticleEmitter emitter = new ParticleEmitter(null, 6);

            // spawn configuration
            emitter._maxLifeTime = 2.0f;
            emitter._spawnRate = 2.0f;
            emitter._texture = (int)ETextures.ParticleSleep;
            emitter._uvs = new Rect2(0.0f, 0.0f, 1.0f, 1.0f);
            emitter._emitterGravity = new Vector2(0.0f, 0.0f);
            emitter._motionType = EMotionType.GravityFollowDir;
            emitter._bAllowSpawning = false;

            // init ball prototype
            BaseParticle initParticle = emitter._initParticle;
            initParticle._vel = new Vector2(0.0f, -20.0f);
            initParticle._size = new Vector2(20.0f, 20.0f);
            initParticle._color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

            ParticleGenerator generator = emitter._generator;
            generator._startingAngle = 0.0f;
            generator._maxRangeAngle = MathHelper.Pi * 0.25f;
            generator._maxVelocityAngleRange = MathHelper.Pi * 0.25f;
            generator._maxAngularVelocityRange = 0.0f;

            emitter._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 emitterCurveSize = emitter._curveSize;
            emitterCurveSize.AppendPoint(0.0f, new Vector2(0.0f, 0.0f));
            emitterCurveSize.AppendPoint(1.0f, new Vector2(30.0f, 30.0f));

            emitter._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 emitterCurveColor = emitter._curveColor;
            emitterCurveColor.AppendPoint(0.0f, new Vector4(1.0f, 1.0f, 1.0f, 0.0f));
            emitterCurveColor.AppendPoint(0.5f, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            emitterCurveColor.AppendPoint(1.0f, new Vector4(1.0f, 1.0f, 1.0f, 0.0f));

            return emitter;
        }

        /// <summary>
        /// Builds the tears emitter: 20 particles at 30 per second, living 1 s, with downward
        /// gravity 60. Update stops spawning after 0.2 s of emitter time, so one burst releases
        /// about 6 drops that shrink from 10x20 to 4x6 and fade in, hold, then fade out.
        /// </summary>
        private ParticleEmitter InitTearsFx()
        {
            // emitter's particle instance count and pool
            ParticleEmitter emitter = new ParticleEmitter(_game._particleManager, 20);
            emitter._bAllowSpawning = false;

            // spawn configuration
            emitter._maxLifeTime = 1.0f;
            emitter._spawnRate = 30.0f;
            emitter._emitterGravity = new Vector2(0.0f, 60.0f);
            emitter._texture = (int)ETextures.Pixel;
            emitter._uvs = new Rect2(0.0f, 0.0f, 1.0f, 1.0f);
            emitter._motionType = EMotionType.GravityFollowDir;

            // init ball prototype
            BaseParticle initParticle = emitter._initParticle;
            initParticle._vel = new Vector2(-60.0f, 0.0f);
            initParticle._size = new Vector2(30.0f, 30.0f);
            initParticle._color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

            ParticleGenerator generator = emitter._generator;
            generator._maxVelocityAngleRange = MathHelper.Pi;
            generator._maxPositionSize = Vector2.Zero;
            generator._maxAngularVelocityRange = MathHelper.TwoPi;
            generator._startingAngle = MathHelper.PiOver2;
            generator._maxRangeAngle = MathHelper.PiOver2;

            emitter._curveSize = new InterpCurveVector2(2);
            InterpCurveVector2 emitterCurveSize = emitter._curveSize;
            emitterCurveSize.AppendPoint(0.0f, new Vector2(10.0f, 20.0f));
            emitterCurveSize.AppendPoint(1.0f, new Vector2(4.0f, 6.0f));

            emitter._curveColor = new InterpCurveVector4(4);
            InterpCurveVector4 emitterCurveColor = emitter._curveColor;
            emitterCurveColor.AppendPoint(0.0f, new Vector4(1.0f, 1.0f, 1.0f, 0.0f));
            emitterCurveColor.AppendPoint(0.1f, new Vector4(1.0f, 1.0f, 1.0f, 0.6f));
            emitterCurveColor.AppendPoint(0.6f, new Vector4(1.0f, 1.0f, 1.0f, 0.6f));
            emitterCurveColor.AppendPoint(1.0f, new Vector4(1.0f, 1.0f, 1.0f, 0.0f));

            return emitter;
        }

        /// <summary>
        /// Builds the fire emitter: up to 150 particles at 60 per second, living 0.5 s, so about 30
        /// are alive. They spawn within a 10x10 area with no velocity or gravity. Colour goes
        /// orange, red, grey, then transparent, while size swells to 15 and shrinks to 0.
        /// </summary>
        private void InitFire()
        {
            _fireEmitter = new ParticleEmitter(_game._particleManager, 150);

            // spawn configuration
            _fireEmitter._maxLifeTime = 0.5f;
            _fireEmitter._spawnRate = 60.0f;
            _fireEmitter._bAllowSpawning = false;

            // init ball prototype
            BaseParticle initParticle = _fireEmitter._initParticle;
            _fireEmitter._emitterGravity = Vector2.Zero;
            initParticle._vel = Vector2.Zero;
            initParticle._size = new Vector2(20.0f, 20.0f);
            initParticle._color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

            ParticleGenerator generator = _fireEmitter._generator;
            generator._maxVelocityAngleRange = MathHelper.Pi;
            generator._maxPositionSize = new Vector2(10.0f, 10.0f);

            _fireEmitter._curveSize = new InterpCurveVector2(4);
            InterpCurveVector2 emitterCurveSize = _fireEmitter._curveSize;
            emitterCurveSize.AppendPoint(0.0f, new Vector2(5.0f, 5.0f));
            emitterCurveSize.AppendPoint(0.2f, new Vector2(15.0f, 15.0f));
            emitterCurveSize.AppendPoint(0.7f, new Vector2(10.0f, 10.0f));
            emitterCurveSize.AppendPoint(1.0f, new Vector2(0.0f, 0.0f));

            _fireEmitter._curveColor = new InterpCurveVector4(4);
            InterpCurveVector4 emitterCurveColor = _fireEmitter._curveColor;
            emitterCurveColor.AppendPoint(0.0f, new Vector4(1.0f, 0.7f, 0.0f, 1.0f));
            emitterCurveColor.AppendPoint(0.6f, new Vector4(1.0f, 0.0f, 0.0f, 1.0f));
            emitterCurveColor.AppendPoint(0.8f, new Vector4(0.4f, 0.3f, 0.4f, 1.0f));
            emitterCurveColor.AppendPoint(1.0f, new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
        }

        /// <summary>
        /// Builds a trail emitter: 100 particles at 10 per second, living 8 s, so up to about 80
        /// are alive. They are faint grey, fade to transparent, and spread within a sixth of pi.
        /// Once _trailEmitter is set, Update toggles spawning by speed and moves the emitter to
        /// follow the ball.
        /// </summary>
        private void InitTrail()
        {
            _trailEmitter = new ParticleEmitter(_game._particleManager, 100);

            // spawn configuration
            _trailEmitter._maxLifeTime = 8.0f;
            _trailEmitter._spawnRate = 10.0f;

            // init ball prototype
            BaseParticle initParticle = _trailEmitter._initParticle;
            _trailEmitter._emitterGravity = Vector2.Zero;
            initParticle._vel = new Vector2(0.0f, 0.0f);
            initParticle._size = new Vector2(30.0f, 30.0f);
            initParticle._color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

            ParticleGenerator generator = _trailEmitter._generator;
            generator._maxVelocityAngleRange = MathHelper.Pi / 6.0f;

            _trailEmitter._curveSize = new InterpCurveVector2(4);
            InterpCurveVector2 emitterCurveSize = _trailEmitter._curveSize;
            emitterCurveSize.AppendPoint(0.0f, new Vector2(5.0f, 5.0f));
            emitterCurveSize.AppendPoint(0.2f, new Vector2(15.0f, 15.0f));
            emitterCurveSize.AppendPoint(0.7f, new Vector2(15.0f, 15.0f));
            emitterCurveSize.AppendPoint(1.0f, new Vector2(0.0f, 0.0f));

            _trailEmitter._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 emitterCurveColor = _trailEmitter._curveColor;
            emitterCurveColor.AppendPoint(0.0f, new Vector4(0.8f, 0.8f, 0.8f, 0.3f));
            emitterCurveColor.AppendPoint(0.1f, new Vector4(0.7f, 0.7f, 0.7f, 0.3f));
            emitterCurveColor.AppendPoint(1.0f, new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
        }

        /// <summary>
        /// Removes the four owned emitters from the particle manager and clears the fields. The
        /// trail emitter is instead told to stop spawning and kill itself once completed, so its
        /// existing particles finish their lifetime. The base teardown runs last.
        /// </summary>
        public override void FinishDestroy()
        {
            _game._particleManager.RemoveEmitter(_fireEmitter);
            _fireEmitter = null;

            _game._particleManager.RemoveEmitter(_starEmitter);
            _starEmitter = null;

            _game._particleManager.RemoveEmitter(_tearsEmitter);
            _tearsEmitter = null;

            _game._particleManager.RemoveEmitter(_sleepEmitter);
            _sleepEmitter = null;

            if (_trailEmitter != null) {

                _trailEmitter._bKillOnCompleted = true;
                _trailEmitter._bAllowSpawning = false;

            }

            _game._gameManager.RemoveTickableActor(this);
        
            base.FinishDestroy();
        }

        /// <summary>
        /// Clears goal and animation state only; emitters, _scale and _scaleImpulse's effect on the
        /// current frame are not touched here.
        /// </summary>
        public void Reset()
        {
            _bReachedGoal = false;
            _scaleImpulse = new Vector2(0.0f, 0.0f);
            _scaleTimer = 0.0f;
            _currentAnim = Anim.Idle;
            _nextAnim = Anim.Idle;
            _animState = AnimState.Idle;
            _currentAnimTime = 0.0f;
            _currentSubState = 0;
        }

        public override string GetName()
        {
            return "Moki";
        }

        /// <summary>
        /// Returns the index of the attachment point nearest to point and writes its world position
        /// to anchor. An obese ball compares its two rotated local anchors by squared distance. If
        /// neither is within sqrt(10000000) ≈ 3162 units, kIndexNone is returned and anchor is left
        /// unchanged. A normal ball always returns 0 with a single anchor at 0.95 of the radius
        /// along local +Y; for radius 15 that is 14.25 units out, rotated by _angle.
        /// </summary>
        public override int GetClosestAnchor(Vector2 point, ref Vector2 anchor)
        {
            Matrix angularRotation = Matrix.CreateRotationZ(_angle);

            if (_bIsObese != 0) {
                float minLenSquared = 10000000.0f;
                int minAnchor = Constants.kIndexNone;

                int numAnchors = 2;
                for (int i = 0; i < numAnchors; ++i) {
                    // TransformNormal applies only the rotation, so the local anchor turns with
                    // the ball without being translated twice.
                    Vector2 candidate = GetPosition() + Vector2.TransformNormal(_localAnchors[i], (angularRotation));

                    float lenSquared = (candidate - point).LengthSquared();
                    if (lenSquared < minLenSquared) {
                        anchor = candidate;
                        minLenSquared = lenSquared;
                        minAnchor = i;
                    }
                }

                return minAnchor;

            } else {

                Vector2 candidate = new Vector2(0.0f, GetRadius() * 0.95f);

                anchor = GetPosition() + Vector2.TransformNormal(candidate, (angularRotation));

                return 0;
            }
        }

        /// <summary>
        /// Runs the expression state machine and sets _uvs from expressionUV at the end of every
        /// call. Idle waits 2.0–2.3 s, then either sleeps (5 s) or blinks. A blink lasts 0.1 s, or
        /// 0.25 s as a three-step sequence for the moshette variant, then shows _nextAnim and
        /// returns to Idle.
        /// </summary>
        private void Animate(float deltaTime)
        {
            // in case we are leaving the sleep state, turn the associated
            // fxemitter OFF; we'll turn it on back requesting it anyway only when
            // we pass to the sleep state again
            if (_animState != AnimState.Sleep) {
                if (_sleepEmitter != null)
                    _sleepEmitter._bAllowSpawning = false;
            } else if (_animState == AnimState.Sleep && _game._gameMode == GameMode.Simulation && _game._time > 4.0f) { //on in simulation mode
                // Forcing the timer to 0 makes it negative after the subtraction below, so the
                // Sleep branch wakes the ball on this same call once simulation time passes 4 s.
                _currentAnimTime = 0;
            }

            _currentAnimTime -= deltaTime;

            if (_animState == AnimState.Blink) {
                if (_bIsMoshette == true) {
                    if (_currentAnimTime < 0.0f) { //if we finished an anim
                        // Sequence trace: substate 1 shows Idle for 0.05 s, substate 2 shows Blink
                        // for 0.1 s, and reaching 3 finishes the blink.
                        _currentSubState++;

                        if (_currentSubState < 3) {
                            //still has sub states ahead, continue the blink
                            AnimDesc animDesc = _moshetteBlink[_currentSubState];
                            _currentAnim = animDesc._anim;
                            _currentAnimTime = animDesc._duration;
                        } else {
                            //no more sub states, so do the proper transition
                            _currentAnimTime = 2.0f + Rand.RandomFloat() * 0.3f;
                            _currentAnim = _nextAnim;
                            _animState = AnimState.Idle;
                            // Resetting the substate here is required because the next blink entry
                            // in the Idle branch reads from index 1 onward.
                            _currentSubState = 0;
                        }
                    }
                }
                else {
                    if (_currentAnimTime < 0.0f) { //ignore substates
                        _currentAnimTime = 2.0f + Rand.RandomFloat() * 0.3f;
                        _currentAnim = _nextAnim;
                        _animState = AnimState.Idle;
                    }
                }
            } else if (_animState == AnimState.Idle) {
                if (_currentAnimTime < 0.0f) {

                    // One chance in four (action 0) to fall asleep, and only in Edit mode;
                    // otherwise it blinks toward a random expression 0, 1 or 2.
                    int action = new Random().Next(0, 4);

                    if (action == 0 && _game._gameMode == GameMode.Edit) {
                        _animState = AnimState.Sleep;
                        _currentAnim = Anim.Blink;
                        // Five seconds of sleep unless the simulation-mode check at the top of
                        // this method wakes the ball sooner.
                        _currentAnimTime = 5.0f;

                        // the ball is going to sleep so turn the associated
                        // fxemitter ON
                        if (_sleepEmitter != null)
                            _sleepEmitter._bAllowSpawning = true;
                    } else {
                        _animState = AnimState.Blink;
                        // Next(0, 3) yields 0, 1 or 2, so only the first three Anim values can
                        // follow a blink.
                        _nextAnim = (Anim)new Random().Next(0, 3);
                        _currentAnim = Anim.Blink;
                        _currentSubState = 0;
                        _currentAnimTime = 0.1f;
                    }
                }
            } else if (_animState == AnimState.Shock) {
                // These three states hold their frame until something outside this method changes
                // _animState; the timer keeps counting down but is ignored.
                _currentAnim = Anim.Shock;
            } else if (_animState == AnimState.Happy) {
                _currentAnim = Anim.Happy;
            } else if (_animState == AnimState.Scared) {
                _currentAnim = Anim.Scared;
            } else if (_animState == AnimState.Sleep && _currentAnimTime < 0.0f) {
                _currentAnimTime = 2.0f + Rand.RandomFloat() * 0.3f;
                _currentAnim = _nextAnim;
                _animState = AnimState.Idle;

                // the ball woke up so turn off the associated fxemitter
                _sleepEmitter._bAllowSpawning = false;
            }

            // Done on every call, so changing _currentAnim anywhere takes effect on the next
            // Update.
            _uvs = expressionUV[(int)_currentAnim];
        }

        /// <summary>
        /// Per frame: animate the face (non-obese only), then either run the goal spiral or apply
        /// the wobble, fire timeout, body sync and speed achievements. It then moves the emitters
        /// to the ball and toggles the trail and tears spawning.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Uses the TimeSpan Milliseconds component converted to seconds; a 16 ms frame gives
            // 0.016.
            float deltaTime = gameTime.ElapsedGameTime.Milliseconds * 0.001f;

            // animate sprite sheet
            if (_bIsObese == 0)
                Animate(deltaTime);

            // get position
            Vector2 position = GetPosition();

            // Goal sequence, counted in frames: scale drops 5% per frame, so from 1 it passes
            // below 0.01 after 90 frames (0.95^90 ≈ 0.0099) and the body is destroyed. Meanwhile
            // the offset from the goal shrinks to 90% and rotates 2·deltaTime radians each frame.
            if (_bReachedGoal == true) {
                // interpolate scale towards 0
                _scale *= 0.95f;

                //circular bending!
                Vector2 centerOffset = position - _goalCenter;
                Matrix mat = Matrix.CreateRotationZ(2.0f * deltaTime);

                SetPosition(_goalCenter + Vector2.Transform(centerOffset * 0.9f, mat));
                _angle += _angularVelocity * deltaTime;
                // The position and angle were set on the object, so the body is updated from them
                // rather than the reverse, as in the normal branch.
                UpdateBodyFromObject();

                if (_scale.X < 0.01f)
                    DestroyBody();

            } else {

                _scaleTimer += deltaTime;

                // Scale is rebuilt from 1 each frame, so the wobble never accumulates.
                _scale = new Vector2(1.0f, 1.0f);
                if (_scaleImpulse.X > 0.1f || _scaleImpulse.Y > 0.1f) {
                    // Wobble: sine of -15·timer has a period of 2π/15 ≈ 0.42 s. The impulse decays
                    // by 10% per frame, so an impulse of 0.5 falls below the 0.1 cutoff after 16
                    // frames and the scale snaps back to 1.
                    _scale += _scaleImpulse * (float)(Math.Sin(-_scaleTimer * 15));

                    _scaleImpulse *= 0.9f;
                }

                if (_fireEmitter != null &&
                    _fireEmitter._bAllowSpawning == true &&
                    _game._absoluteTime - _fireSpawningTime > 3.0f) {

                        _fireEmitter._bAllowSpawning = false;
                }

                // In this branch the object takes its position, angle and velocity from the
                // physics body; _vel read below comes from here.
                UpdateFromBody();

                // Achievements are skipped once the level has failed or during a cinematic replay.
                // Only the highest matching tier is awarded per frame: a speed of 450 gives the
                // 400 tier, not the 200 one.
                if (!_game._gameManager._bHasFailed && !_game._gameView._bCinematicReplay) {
                    float velLen = _vel.Length();

                    if (velLen > 500.0f) {
                        _game.AwardAchievement(EAchievement.REACHED_SPEED_OF_LIGHT);
                    } else if (velLen > 400.0f) {
                        _game.AwardAchievement(EAchievement.REACHED_SPEED_OF_SOUND);
                    } else if (velLen > 200.0f) {
                        _game.AwardAchievement(EAchievement.REACHED_FORMULA_1_SPEED);
                    }
                }

            }

            // if emitters present, follow ball position
            if (_tearsEmitter != null) {
                // All four emitter origins are set inside the tears check; the fire and star
                // origins sit 10 units below the centre along +Y.
                _tearsEmitter._initParticle._pos = position + new Vector2(0.0f, 0.0f);
                _fireEmitter._initParticle._pos = position + new Vector2(0.0f, 10.0f);
                _starEmitter._initParticle._pos = position + new Vector2(0.0f, 10.0f);
                _sleepEmitter._initParticle._pos = position + new Vector2(0.0f, 0.0f);
            }

            // trail hack
            if (_trailEmitter != null) {
                _trailEmitter._initParticle._pos = position + new Vector2(-10.0f, 0.0f);

                // Compared against squared speed to avoid a square root: the trail spawns only
                // while speed exceeds 40.
                float fastSpeed = 40.0f * 40.0f;
                float velocitySquared = _vel.LengthSquared();

                if (velocitySquared > fastSpeed) {
                    _trailEmitter._bAllowSpawning = true;
                } else {
                    _trailEmitter._bAllowSpawning = false;
                }
            }

            // shut off tears emitter after a short burst or once the goal is reached
            if (_tearsEmitter != null && _tearsEmitter._bAllowSpawning == true) {
                // _emitterTime is the emitter's own clock, so whatever turns tears on gets a 0.2 s
                // burst.
                if (_tearsEmitter._emitterTime > 0.2f || _bReachedGoal == true) {
                    _tearsEmitter._bAllowSpawning = false;
                }
            }
        }

        /// <summary>
        /// Obese balls draw a single 320x320 texture region plus two eyes whose pupils look toward
        /// another actor. Other balls draw the sprite-sheet frame chosen by Animate, then update
        /// and draw the sleep emitter directly.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);

            if (_bIsObese != 0) {

                ETextures texId = ETextures.Mokis_HD3;

                Vector2 center_pos = GetPosition();
                // A multiplier of 1.0 makes the drawn square exactly the collision circle's
                // diameter.
                float size = GetRadius() * 1.0f;

                Rect2 rect = new Rect2(-size, -size, 2.0f * size, 2.0f * size);
                Rectangle uv = new Rectangle(0, 0, 320, 320);

                _game._renderUtils.DrawTextureOrientedRect(rect, center_pos, _angle, _scale, texId, uv);

                Actor sourceActor = null;
                if (_game._gameMode == GameMode.Edit) {
                    // In Edit mode the pupils follow the selected user actor. Otherwise, or if
                    // nothing is selected, they follow the first actor found of type Ball, which
                    // may be this one.
                    sourceActor = _game._gameManager.FindSelectedUserActor();
                }

                if (sourceActor == null) {
                    sourceActor = _game._gameManager.FindActorByType(ActorType.Ball);
                }

                if (sourceActor != null) { //protect in blockidsting editor

                    // Eye and pupil sizes scale with the radius against a 200-unit reference: for
                    // radius 100 the eye half-size is 14 and the pupil moves at most 14·12/32 =
                    // 5.25.
                    float eyesScale = size * 28.0f / 200.0f;

                    Vector2 offset = sourceActor.GetPosition() - center_pos;
                    // If the source actor is this ball itself, offset is zero and the pupils stay
                    // centred.
                    if (offset != Vector2.Zero)
                        offset.Normalize();
                    float maxOffset = eyesScale * 12.0f / 32.0f;
                    Vector2 pupilOffset = offset * maxOffset;

                    Matrix angularRotation = Matrix.CreateRotationZ(_angle);
                    Matrix scaleMatrix = Matrix.CreateScale(_scale.X, _scale.Y, 1.0f);
                    // With XNA's row vectors, the scale is applied before the rotation, so eye
                    // offsets stretch with the wobble and then turn with the ball.
                    Matrix mat = scaleMatrix * angularRotation;

                    Rect2 eyeRect = new Rect2 (-eyesScale, -eyesScale, 2.0f * eyesScale, 2.0f * eyesScale);

                    // right eye
                    Rectangle eyeUV = new Rectangle (320 + 160, 32, 32, 32);
                    // Eyes sit at ±0.75 of the radius sideways and 0.1 of the radius along +Y in
                    // ball space. Their quads are drawn unrotated (angle 0), and only their
                    // centres follow the ball's rotation.
                    Vector2 eyeCenter = center_pos + Vector2.Transform(new Vector2(size * (150.0f) / 200.0f, size * 20.0f / 200.0f), mat);
                    _game._renderUtils.DrawTextureOrientedRect(eyeRect, eyeCenter, 0.0f, _scale, texId, eyeUV);

                    // right pupil
                    Rectangle pupilUV = new Rectangle (320 + 160, 0, 32, 32);
                    // The pupil offset is added in ball space before the transform, so it turns
                    // with the body; the direction itself was computed in world space.
                    eyeCenter = center_pos + Vector2.Transform(new Vector2(size * (150.0f) / 200.0f, size * 20.0f / 200.0f) + pupilOffset, mat);
                    _game._renderUtils.DrawTextureOrientedRect(eyeRect, eyeCenter, 0.0f, _scale, texId, pupilUV);

                    // left eye
                    eyeCenter = center_pos + Vector2.Transform(new Vector2(size * (-150.0f) / 200.0f, size * 20.0f / 200.0f), mat);
                    _game._renderUtils.DrawTextureOrientedRect(eyeRect, eyeCenter, 0.0f, _scale, texId, eyeUV);

                    // left pupil
                    eyeCenter = center_pos + Vector2.Transform(new Vector2(size * (-150.0f) / 200.0f, size * 20.0f / 200.0f) + pupilOffset, mat);
                    _game._renderUtils.DrawTextureOrientedRect(eyeRect, eyeCenter, 0.0f, _scale, texId, pupilUV);
                }

            } else {

                // get position
                Vector2 position = GetPosition();

                // The quad is 1.8 times the radius to fit the 104x96 frames. For radius 15: size
                // 27 and width 27·104/96 = 29.25, giving a 58.5x54 rectangle.
                float size = GetRadius() * 1.8f;
                // Moki's sprites are not rectangular - he is 104x96 px.
                float width = size * 104.0f / 96.0f;
                Rect2 rect = new Rect2(-width, -size, 2.0f * width, 2.0f * size);

                _game._renderUtils.DrawTextureOrientedRect(rect, position, _angle, _scale, (ETextures)_texture, _uvs);

                // The sleep emitter is advanced here in Draw with the game's frame delta rather
                // than in Update.
                if (_sleepEmitter != null)
                    _sleepEmitter.Update(_game._deltaTime);

                if (_sleepEmitter._activeParticles > 0)
                    _sleepEmitter.Draw(_game._resourceManager);
            }
        }

        /// <summary>
        /// Writes or reads the base actor data, then the obese flag only for archives at or after
        /// VER_MOKI_OBESE. Older levels keep the value from the constructor, 0.
        /// </summary>
        public override void Serialize(Archive ar)
        {
            base.Serialize(ar);

            if (ar.Ver() >= Level.VER_MOKI_OBESE)
                ar.Serialize(ref _bIsObese);
        }

        /// <summary>
        /// Rebuilds the physics body after loading, since the obese flag and radius are only known
        /// now, and chooses the ball's texture. The existing body is destroyed first so CreateBody
        /// is not called on top of it.
        /// </summary>
        public override void PostLoad()
        {
            DestroyBody();

            // Only a flag value of exactly 1 builds the obese body. Its density depends on the
            // environment: 1.5 in Water, 0.3 in Snow, 0.6 elsewhere. No collision filter is set.
            if (_bIsObese == 1)
            {
                float radius = GetRadius();

                // local anchors for rotation FX
                _localAnchors[0] = new Vector2(-radius * 0.75f, -radius * 0.72f);
                // Both anchors sit 0.72 of the radius along -Y and 0.75 of the radius to either
                // side; GetClosestAnchor rotates them with the ball.
                _localAnchors[1] = new Vector2(radius * 0.75f, -radius * 0.72f);

                CircleShape shape = new CircleShape();
                // Shapes are sized in physics units, so the world radius is converted with
                // world2PhyScale.
                shape._radius = radius * Physics.world2PhyScale;

                FixtureDef fixtureDef = new FixtureDef();
                fixtureDef.shape = shape;

                if (_game._gameView._environment == EEnv.Water)
                    fixtureDef.density = 1.5f;
                else if (_game._gameView._environment == EEnv.Snow)
                    fixtureDef.density = 0.3f;
                else
                    fixtureDef.density = 0.6f;

                fixtureDef.friction = 0.3f;
                fixtureDef.restitution = 0.4f;
                CreateBody(true, fixtureDef);
            }
            else
            {
                CircleShape shape = new CircleShape();

                // The normal ball's radius is fixed at 15 regardless of what was loaded, and
                // SetRadius stores it so drawing and anchors match the body.
                float radius = 15.0f;
                SetRadius(radius);
                    
                shape._radius = radius * Physics.world2PhyScale;

                FixtureDef fixtureDef = new FixtureDef();
                fixtureDef.shape = shape;
                fixtureDef.filter.categoryBits = (ushort)CollisionFilter.Ball;
                // The ball is tagged with its own category and a mask of all sixteen bits, so it
                // can collide with every category.
                fixtureDef.filter.maskBits = 0xFFFF;

                fixtureDef.density = GameConstants.kBall_Density;
                fixtureDef.friction = GameConstants.kBall_Friction;
                fixtureDef.restitution = GameConstants.kBall_Restitution;

                CreateBody(true, fixtureDef);
            }

            // choose moki
            int textureID;

            // Night and Jungle alternate between two textures starting at _currentBallTexture:
            // with _numBalls 1 it is the base, with 2 it is the base plus 1. Other environments
            // cycle through six: base 4 with _numBalls 3 gives (4+3-1)%6 = 0.
            if (_game._gameView._environment == EEnv.Night)
                textureID = _game._gameManager._currentBallTexture + (_game._gameManager._numBalls - 1) % 2; // only two rainbowed type mokis per lvl
            else
                if (_game._gameView._environment == EEnv.Jungle)
                    textureID = _game._gameManager._currentBallTexture + (_game._gameManager._numBalls - 1) % 2; // only two rainbowed type mokis per lvl
            else
                textureID = (_game._gameManager._currentBallTexture + _game._gameManager._numBalls - 1) % 6;

            // Textures 2 and 3 select the three-step blink in Animate.
            _bIsMoshette = (textureID == 3) || (textureID == 2);
            
            _texture = textureID;
        }
    }
}
