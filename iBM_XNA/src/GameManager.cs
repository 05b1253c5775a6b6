/*
 * Runs level gameplay on top of the physics world. It tracks the actors the player places and the
 * actors scanned every frame, detects when all balls sit in the goal or one falls out of the
 * level, collects bonuses, and plays a timed win sequence with two particle effects. As the
 * world's contact listener it squashes balls on hard impacts in PreSolve. Reset rebuilds the
 * physics world and registers this object as its listener, so contact callbacks only arrive after
 * Reset has run; StartSimulation snapshots state, and RestoreState puts user actors back into the
 * level. Selection helpers query the broad-phase tree and filter candidates in
 * SelectAnyActorCallback, which FindAttachment uses to hook bar ends onto nearby objects.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;
using System.Collections.Generic;

namespace iBM_XNA
{
    public class GameManager : IContactListener
    {
        public Game1 _game;

        /// <summary>
        /// Incremented by AddTickableActor for each Ball and set back to zero only by Reset;
        /// UpdateReachGoal compares it with _numBallsAtDestination to decide the win.
        /// </summary>
        public int _numBalls;
        /// <summary>
        /// Actors placed by the player: marked selectable by AddUserActor, saved and restored
        /// around a simulation run, and destroyed by the Delete methods.
        /// </summary>
        public List<Actor> _userActors;
        /// <summary>
        /// Scanned every Update for balls and bonuses; FindActorByType and SelectTickableActors
        /// search it in insertion order.
        /// </summary>
        public List<Actor> _tickableActors;
        public int _numUserActors;
        /// <summary>
        /// Advances only while neither the win cinematic nor the win state is active, so it stops
        /// as soon as all balls are in the goal.
        /// </summary>
        public float _simulationTime = 0.0f;
        public Goal _goal = null; //< Reference to retieve the goal position in the level
        public int _numBallsAtDestination = 0; //< Current number of balls in destination
        public bool _bIsBlinking = false;
        public int _numBonus = 0;
        public int _numBonusCollected = 0;
        public int _numImpacts = 0;
        /// <summary>
        /// Set to zero on every simulation-mode Update and on Reset.
        /// </summary>
        public int _numContactPoints = 0;
        ParticleEmitter _victoryFx;
        ParticleEmitter _sparklesFx;
        ParticleEmitter _envFx;
        public bool _bIsEditor = false;
        public bool _bPlayInEditor = false;
        public bool _bCanUseBombTimer;
        public bool _bLockedCamera = false;
        public bool _bDisplayTutorialElements = false;
        public bool _bAllowSleeping;
        public bool _bMustReset = false;			// A new level has been loaded and needs a physical reset
        public bool _bHasWin = false;
        public bool _bHasFailed = false;             //<	true when goal is not reached after a while   
        public bool _bIsPlayingWinCinematic = false;
        public bool _bShouldPlayStageClearedMusic = false;
        public bool _bIsPlayingRippleEffect = false;
        public bool _bDisableGameplay = false;
        public bool _bMiniGame = false;
        public bool _bExtraModeUnlocked;
        public bool _bBonusModeUnlocked;
        public bool _bBonusModeIsNew;
        public bool _bRenderProps = false;
        public float _winAnimationTime = 0.0f;
        /// <summary>
        /// RestoreState raises this to the largest id among the restored user actors.
        /// </summary>
        int _currentUserActorId;
        public int _currentBallTexture = 0;
        public bool _bIsWater = false;
        public bool _bUseEnvironmentFromLevel = false;
        public int _fgTexture;                     //<     Foreground texture to use for grass
        public int _currentMusic = 0;

        public float _totalPlayTime = 0f;
        public float _totalTimeSpentInEditor = 0f;
        public int _numLevelsFinished = 0;

        // Notification
        public int _hasConnectedToFacebook = 0;

        /// <summary>
        /// Bit flags combined into the selectFlags argument of SelectAnyObject: IgnoreAnchors
        /// accepts an actor whatever its anchor distance, SelectAttachableObjects skips actors that
        /// are not attachable, and SelectStatic also considers bodies that are not dynamic.
        /// </summary>
        static public int SF_IgnoreAnchors = 1;
        static public int SF_SelectAttachableObjects = 2;
        static public int SF_SelectStatic = 4;

        /// <summary>
        /// Both emitters are built here from _game._particleManager, so the game's particle manager
        /// must already exist when this object is constructed.
        /// </summary>
        public GameManager(Game1 game)
        {
            _game = game;
            _userActors = new List<Actor>();
            _tickableActors = new List<Actor>();
            _bCanUseBombTimer = true;
            _victoryFx = InitVictoryFx();
            _sparklesFx = InitStarFx();

        }

        /// <summary>
        /// Confetti burst for the win: up to 100 particles living 2 seconds, spawning off until
        /// UpdateReachGoal enables it, drifting with gravity (-4, 0.5) and drawn from the quarter
        /// of the confetti texture starting at u = 0.25.
        /// </summary>
        private ParticleEmitter InitVictoryFx()
        {
            ParticleEmitter effect = new ParticleEmitter(_game._particleManager, 100);

            effect._bAllowSpawning = false;
            effect._maxLifeTime = 2.0f;
            effect._spawnRate = 20.0f;
            effect._emitterGravity = new Vector2(-4.0f, 0.5f);
            effect._texture = (int)ETextures.Confettis;
            effect._uvs = new Rect2(0.25f, 0, 0.25f, 1);

            // Template particle: a leftward velocity of 100, size 30 and a zero colour; the
            // generator below randomises angle and position around it.
            BaseParticle initialParticle = effect._initParticle;
            initialParticle._vel.X = -100.0f;
            initialParticle._vel.Y = 0.0f;
            initialParticle._size.X = 30.0f;
            initialParticle._size.Y = 30.0f;
            initialParticle._color = new Vector4(0, 0, 0, 0);

            ParticleGenerator initialGenerator = effect._generator;
            initialGenerator._maxVelocityAngleRange = MathHelper.Pi;
            initialGenerator._maxPositionSize.X = 10;
            initialGenerator._maxPositionSize.Y = 10;
            initialGenerator._maxAngularVelocityRange = MathHelper.TwoPi;
            initialGenerator._startingAngle = MathHelper.PiOver2;
            initialGenerator._maxRangeAngle = MathHelper.PiOver2;

            // The size curve grows from 10 to 18 and the colour curve steps through six colours at
            // 0.2 intervals; both are flagged to be used for initialisation only.
            initialGenerator._bUseSizeCurveForInitOnly = true;
            effect._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 cs = effect._curveSize;
            cs.AppendPoint(0, new Vector2(10, 10));
            cs.AppendPoint(1, new Vector2(18, 18));

            initialGenerator._bUseColorCurveForInitOnly = true;
            effect._curveColor = new InterpCurveVector4(10);
            InterpCurveVector4 cc = effect._curveColor;
            cc.AppendPoint(0, new Vector4(1, 0, 0, 1));
            cc.AppendPoint(0.2f, new Vector4(0.43f, 1, 0, 1));
            cc.AppendPoint(0.4f, new Vector4(1, 0.76f, 0, 1));
            cc.AppendPoint(0.6f, new Vector4(1, 1, 0, 1));
            cc.AppendPoint(0.8f, new Vector4(1, 0, 0, 1));
            cc.AppendPoint(1.0f, new Vector4(1, 0, 1, 1));
            return effect;
        }

        /// <summary>
        /// Star sparkle effect: up to 30 motionless particles living 0.6 seconds, spawning off by
        /// default and fired in bursts with ForceSpawnParticle.
        /// </summary>
        private ParticleEmitter InitStarFx()
        {
            ParticleEmitter effect = new ParticleEmitter(_game._particleManager, 30);
            effect._bAllowSpawning = false;
            effect._maxLifeTime = 0.6f;
            effect._spawnRate = 20.0f;
            effect._emitterGravity = new Vector2(0.0f, 0.0f);
            effect._texture = (int)ETextures.ParticleStar;


            BaseParticle initialParticle = effect._initParticle;

            initialParticle._vel.X = 0.0f;
            initialParticle._vel.Y = 0.0f;
            initialParticle._size.X = 100.0f;
            initialParticle._size.Y = 100.0f;
            initialParticle._color = new Vector4(0, 0, 0, 0);

            ParticleGenerator initialGenerator = effect._generator;
            initialGenerator._maxVelocityAngleRange = 0;
            initialGenerator._maxAngularVelocityRange = 0;
            initialGenerator._maxPositionSize.X = 40;
            initialGenerator._maxPositionSize.Y = 40;
            initialGenerator._startingAngle = 0;
            initialGenerator._maxRangeAngle = 0;

            // Two sprite UV sets split the star texture into its left and right halves.
            initialGenerator._numSpriteUVSets = 2;

            initialGenerator._uvSets = new Rect2[initialGenerator._numSpriteUVSets];

            initialGenerator._uvSets[0] = new Rect2(0, 0, 0.5f, 1);
            initialGenerator._uvSets[1] = new Rect2(0.5f, 0, 0.5f, 1);

            // Size swells from 10 to 20 at mid-life and back to 10; colour stays opaque white
            // until 0.8 of the life, then fades alpha to 0.
            effect._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 cs = effect._curveSize;
            cs.AppendPoint(0, new Vector2(10, 10));
            cs.AppendPoint(0.5f, new Vector2(20, 20));
            cs.AppendPoint(1, new Vector2(10, 10));

            effect._curveColor = new InterpCurveVector4(4);
            InterpCurveVector4 cc = effect._curveColor;
            cc.AppendPoint(0, new Vector4(1, 1, 1, 1));
            cc.AppendPoint(0.8f, new Vector4(1, 1, 1, 1));
            cc.AppendPoint(1, new Vector4(1, 1, 1, 0));

            return effect;

        }

        /// <summary>
        /// Starts a run from a clean clock: frame counter, game time and simulation time go to zero
        /// before any state is saved.
        /// </summary>
        public void StartSimulation()
        {
            _game._currentFrame = 0;
            _game._time = 0.0f;
            _simulationTime = 0.0f;

            // Snapshots the level and the bombs' own state before the level actors'
            // StartSimulation runs.
            SaveState();

            // User actors have already saved their state, level actors must save theirs
            foreach (Actor a in _game._level._actors)
            {
                a.StartSimulation();
            }
        }

        /// <summary>
        /// The level saves its own actors; among user actors only bombs save here, into their
        /// _savedBombState.
        /// </summary>
        public void SaveState()
        {
            _game._level.SaveState();
            foreach (Actor a in _userActors)
            {
                if (a._actorType == (int)ActorType.Bomb)
                {
                    Bomb bomb = (Bomb)a;
                    bomb.SaveState(ref bomb._savedBombState);
                }
            }

        }

        /// <summary>
        /// Clears the outcome flags, then re-adds each user actor to the level and to the game's
        /// Components before restoring it from the state matching its type: bombs and bars use
        /// their own saved structures, everything else uses _savedState.
        /// </summary>
        public void RestoreState()
        {
            _bDisableGameplay = false;
            _bHasWin = false;
            _bHasFailed = false;

            foreach (Actor a in _userActors)
            {
                _game._level.AddActor(a);
                _game.Components.Add(a);

                if (a._actorType == (int)ActorType.Bomb)
                {
                    Bomb bomb = (Bomb)a;
                    bomb.RestoreFromState(bomb._savedBombState);
                }
                else if (a._actorType == (int)ActorType.Bar)
                {
                    Bar bar = (Bar)a;
                    bar.RestoreFromState(bar._savedBarState);
                }
                else
                {
                    a.RestoreFromState(a._savedState);
                }
                _currentUserActorId = System.Math.Max(_currentUserActorId, (int)a._id);
            }

            // Final restore for attachment
            foreach (Actor a in _userActors)
            {
                if (a._actorType == (int)ActorType.Bar)
                {
                    Bar bar = (Bar)a;
                    bar.FinishRestoring(bar._savedBarState);
                }

            }


        }

        /// <summary>
        /// Pairs every ball with every active bonus among the tickable actors and collects on
        /// circle overlap. For example, a ball of radius 10 and a bonus of radius 15 give r = 25,
        /// so the bonus is collected when the squared distance between centres is below 625.
        /// </summary>
        void UpdateBonusCollect()
        {
            // Check for a bonus collect
            foreach (Actor a in _tickableActors)
            {
                if (a._actorType == (int)ActorType.Ball)
                {
                    Ball ballA = (Ball)a;

                    foreach (Actor b in _tickableActors)
                    {
                        if (b._actorType == (int)ActorType.Bonus)
                        {
                            Bonus bonus = (Bonus)b;

                            if (bonus._bIsActive)
                            {
                                float r = bonus.GetRadius() + ballA.GetRadius();
                                Vector2 vec = bonus.GetPosition() - ballA.GetPosition();
                                if (vec.LengthSquared() < r * r)
                                {

                                    // Four star particles are forced at the bonus position with
                                    // arguments 0, 0.1, 0.2 and 0.3.
                                    bonus._starFx._initParticle._pos = bonus.GetPosition();
                                    for (int i = 0; i < 4; i++)
                                    {
                                        bonus._starFx.ForceSpawnParticle(i / 10.0f);
                                    }
                                    // Deactivating here means a bonus counts once, even when
                                    // several balls touch it in the same pass.
                                    bonus._bIsActive = false;
                                    // Next(0, 3) returns 0, 1 or 2, so one of the three sounds
                                    // starting at Bonus_1 is picked.
                                    AudioDevice.Play((ESounds)((int)ESounds.Bonus_1 + new System.Random().Next(0, 3)));
                                    _numBonusCollected++;
                                }

                            }
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Does nothing without a goal. A ball counts only on its first entry into the goal circle,
        /// guarded by _bReachedGoal, and then keeps the goal centre and its current angular
        /// velocity and stops its fire emitter.
        /// </summary>
        void UpdateReachGoal()
        {
            if (_goal != null)
            {
                foreach (Actor a in _tickableActors)
                {
                    if (a._actorType == (int)ActorType.Ball)
                    {
                        Ball ball = (Ball)a;
                        if (((CircleComponent)_goal._physicsComponent)._circle.IsInside(ball.GetPosition()) && !ball._bReachedGoal)
                        {
                            _numBallsAtDestination++;
                            ball._bReachedGoal = true;
                            ball._goalCenter = _goal.GetPosition();
                            ball._angularVelocity = ball._physicsComponent._body.GetAngularVelocity();
                            ball._fireEmitter._bAllowSpawning = false;
                            ball._animState = AnimState.Happy;
                            AudioDevice.Play(ESounds.Spiral);
                            AudioDevice.Play(ESounds.Relief);
                        }

                        // Checked after each ball; when the count matches it is reset to zero, the
                        // confetti starts and gameplay is disabled so that Update stops calling
                        // this method.
                        if (_numBalls == _numBallsAtDestination)
                        {
                            _numBallsAtDestination = 0;
                            _bIsPlayingWinCinematic = true;
                            _winAnimationTime = 0;
                            _victoryFx._bAllowSpawning = true;
                            _bDisableGameplay = true; // to let alive particles complete their journey						
                        }

                        // Did not reach the goal => failed
                        if (!ball._bReachedGoal && ball.GetPosition().Y > (_game._level._bounds._origin.Y + _game._level._bounds._size.Y + 500))
                        {
                            _bHasFailed = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Stops further spawning from both effects but leaves particles already alive; Reset
        /// additionally kills them.
        /// </summary>
        public void ResetWinState()
        {
            _bHasWin = false;
            _bDisableGameplay = false;
            _bHasFailed = false;
            _bIsPlayingWinCinematic = false;
            _bIsPlayingRippleEffect = false;
            _winAnimationTime = 0.0f;

            _victoryFx._bAllowSpawning = false;
            _sparklesFx._bAllowSpawning = false;
            _numBallsAtDestination = 0;
        }



        /// <summary>
        /// The camera orientation timer always advances. Goal checks run only while simulating with
        /// no win, cinematic or disabled gameplay, and bonus collection also runs in mini-game
        /// mode. During the win cinematic, _winAnimationTime drives a timeline that ends with
        /// _bHasWin set after 3 seconds.
        /// </summary>
        public void Update(float deltaTime)
        {
            _game._camera._orientationAnimationTime += deltaTime;



            if (!_bIsPlayingWinCinematic && !_bHasWin)
            {
                _simulationTime += deltaTime;
            }

            if (_game._gameMode == GameMode.Simulation)
            {
                _numContactPoints = 0;
            }

            bool enable = (_game._gameMode == GameMode.Simulation) && (!_bIsPlayingWinCinematic) && (!_bHasWin) && (!_bDisableGameplay);
            if (enable)
            {
                UpdateReachGoal();
            }

            if (enable || _bMiniGame)
            {
                UpdateBonusCollect();
            }

            if (_bIsPlayingWinCinematic)
            {
                _winAnimationTime += deltaTime;
                if (_victoryFx != null)
                {
                    _victoryFx._initParticle._pos = _goal.GetPosition();
                    _sparklesFx._initParticle._pos = _goal.GetPosition();
                }

                // After 0.2 seconds the goal starts its own win animation.
                if (_winAnimationTime > 0.2f)
                {
                    if (_goal != null)
                        _goal._bPlayWinAnimation = true;

                }

                // After 1.2 seconds the confetti stops spawning and the particles already emitted
                // finish their lifetime.
                if (_winAnimationTime > 1.2f)
                {
                    _victoryFx._bAllowSpawning = false;
                }

                // Every frame whose accumulated time lies between 2.2 and 2.4 seconds spawns
                // another burst of four sparkles, so the burst repeats over several frames; the
                // goal's fade alpha is also set to 0.
                if (_winAnimationTime > 2.2f && (_winAnimationTime < 2.4f))
                {
                    for (int i = 0; i < 4; i++)
                    {
                        _sparklesFx.ForceSpawnParticle(i / 4.0f);
                    }
                    if (_goal != null)
                        _goal._fadeColor.A = 0;
                }

                // At 3 seconds the cinematic ends in the win state and the stage-cleared music is
                // requested.
                if (_winAnimationTime > 3.0f)
                {
                    _bHasWin = true;
                    _bIsPlayingWinCinematic = false;
                    _bHasFailed = false;
                    _bShouldPlayStageClearedMusic = true;
                }




            }
            // Keeps the confetti origin on the goal every frame, including outside the cinematic.
            if (_victoryFx != null && _goal != null)
                _victoryFx._initParticle._pos = _goal.GetPosition();

        }

        /// <summary>
        /// Kills live particles, then destroys and re-creates the physics world. The contact
        /// listener must be set after Init because it belongs to the new world; without it PreSolve
        /// would never be called. Counters, flags and the goal are cleared, but the actor lists are
        /// left untouched.
        /// </summary>
        public void Reset()
        {
            if (_victoryFx != null)
            {
                _victoryFx._bAllowSpawning = false;
                _victoryFx.KillParticlesForced();
            }

            if (_sparklesFx != null)
            {
                _sparklesFx._bAllowSpawning = false;
                _sparklesFx.KillParticlesForced();
            }

            Physics.GetInstance().Destroy();
            Physics.GetInstance().Init(_game);
            Physics.GetInstance()._world.ContactListener = this;

            _numContactPoints = 0;
            _bLockedCamera = false;
            _bDisplayTutorialElements = true;
            _bMustReset = false;
            _bHasWin = false;
            _bDisableGameplay = false;
            _bHasFailed = false;
            _bIsPlayingRippleEffect = false;
            _bAllowSleeping = true;
            _bMiniGame = false;
            ResetWinState();
            _numBalls = 0;
            _numBallsAtDestination = 0;
            _numBonus = 0;
            _numBonusCollected = 0;
            _numImpacts = 0;
            _goal = null;
        }

        /// <summary>
        /// Flags the actor as selectable and user-created; it is not added to the level here, which
        /// RestoreState does.
        /// </summary>
        public Actor AddUserActor(Actor actor)
        {
            actor._bIsSelectable = true;
            actor._bIsUserCreated = true;
            _userActors.Add(actor);
            return actor;
        }

        /// <summary>
        /// Every user actor gets BeginDestroy before any of them gets FinishDestroy, then the list
        /// is emptied.
        /// </summary>
        public void DeleteAllUserActor()
        {
            foreach (Actor c in _userActors)
            {
                c.BeginDestroy();
            }
            foreach (Actor c in _userActors)
            {
                c.FinishDestroy();
            }
            _userActors.Clear();
        }

        /// <summary>
        /// Removes the actor from the user list and the level before tearing it down in two steps.
        /// </summary>
        public void DeleteUserActor(Actor actor)
        {
            _userActors.Remove(actor);
            _game._level.RemoveActor(actor);

            actor.BeginDestroy();
            actor.FinishDestroy();
        }

        /// <summary>
        /// Only Ball actors change _numBalls; RemoveTickableActor leaves the count as it is.
        /// </summary>
        public Actor AddTickableActor(Actor actor)
        {
            _tickableActors.Add(actor);
            if (actor._actorType == (int)ActorType.Ball)
            {
                _numBalls++;
            }

            return actor;
        }

        public void RemoveTickableActor(Actor actor)
        {
            _tickableActors.Remove(actor);
        }

        /// <summary>
        /// A body's user data holds its owning actor; returns the Ball when that actor is a ball,
        /// otherwise null.
        /// </summary>
        Ball GetBallFromShape(Fixture shape)
        {
            Body collisionBody = shape.GetBody();
            object userData = collisionBody.GetUserData();

            if (collisionBody != null && userData != null)
            {
                Actor actor = (Actor)userData;
                if (actor != null)
                {
                    if (actor._actorType == (int)ActorType.Ball)
                    {
                        return (Ball)actor;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetBallFromShape, but for bombs.
        /// </summary>
        Bomb GetBombFromShape(Fixture shape)
        {
            Body collisionBody = shape.GetBody();
            if (collisionBody != null && collisionBody.GetUserData() != null)
            {
                Actor actor = (Actor)collisionBody.GetUserData();
                if (actor != null)
                {
                    if (actor._actorType == (int)ActorType.Bomb)
                    {
                        return (Bomb)actor;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reacts to the absolute normal impulse of the first manifold point, and not at all for an
        /// obese ball. Above 4 the ball squashes along the collision normal, shows shock and tears
        /// and counts an impact; above 5 it also emits a star if none is alive; above 3, outside
        /// the menu environment, it queues a hit sound.
        /// </summary>
        void ApplySqueeze(Ball ball, Manifold manifold)
        {
            if (ball._bIsObese != 0)
                return;
            float impulse = System.Math.Abs(manifold._points[0].NormalImpulse);
            if (impulse > 4.0f)
            {
                // The normal is normalised before scaling, so a local normal (0, -2) becomes (0,
                // -1) and gives a scale impulse of (0, 0.3).
                Vector2 norm = manifold._localNormal;
                norm.Normalize();
                ball._scaleImpulse = new Vector2(System.Math.Abs(norm.X), System.Math.Abs(norm.Y)) * 0.3f;
                ball._scaleTimer = 0;
                ball._animState = AnimState.Shock;
                ball._tearsEmitter._bAllowSpawning = true;
                ball._tearsEmitter._emitterTime = 0;
                _numImpacts++;
            }

            // An impulse of 4.5 therefore squashes the ball and plays the hit sound but spawns no
            // star.
            if ((impulse > 5.0f) && (ball._starEmitter._activeParticles == 0))
            {
                ball._starEmitter.ForceSpawnParticle(0);
            }

            if ((impulse > 3.0f) && (_game._gameView._environment != EEnv.Menu))
            {
                ball._bPlayHitSound = true;
                ball._timerHitSound = 0;
            }
        }

        /// <summary>
        /// Empty handlers kept because IContactListener requires them.
        /// </summary>
        public virtual void JointDestroyed(Joint joint)
        {
        }

        // Contact leistener overriden as virtuals
        public virtual void BeginContact(Contact contact)
        {
        }

        public virtual void EndContact(Contact contact)
        {
        }

        /// <summary>
        /// The current manifold is only used to skip contacts with no points. The squeeze reads
        /// oldManifold, the manifold from the previous step, whose points carry the normal impulses
        /// the solver computed.
        /// </summary>
        public virtual void PreSolve(Contact contact, ref Manifold oldManifold)
        {
            Manifold collisionManifold;
            contact.GetManifold(out collisionManifold);
            if (collisionManifold._pointCount == 0)
                return;         // no contact points = no manifold = no collision

            if (contact.IsTouching() && oldManifold._pointCount > 0)
            {
                Ball ball;

                // A ball on either fixture is squeezed, and only while gameplay is enabled.
                ball = GetBallFromShape(contact.GetFixtureA());
                if (ball != null && !ball._bReachedGoal && !_game._gameManager._bDisableGameplay)
                    ApplySqueeze(ball, oldManifold);

                ball = GetBallFromShape(contact.GetFixtureB());
                if (ball != null && !ball._bReachedGoal && !_game._gameManager._bDisableGameplay)
                    ApplySqueeze(ball, oldManifold);
            }
        }

        /// <summary>
        /// Returns the first tickable actor of the given type in list order, or null.
        /// </summary>
        public Actor FindActorByType(ActorType type)
        {
            foreach (Actor a in _tickableActors)
            {
                if (a._actorType == (int)type)
                    return a;
            }
            return null;
        }

        /// <summary>
        /// Returns the first selected user actor in list order, or null.
        /// </summary>
        public Actor FindSelectedUserActor()
        {
            foreach (Actor a in _userActors)
            {
                if (a._bIsSelected)
                    return a;
            }
            return null;
        }

        public Actor FindActorById(int id)
        {
            return _game._level.FindActorById(id);
        }

        /// <summary>
        /// Coarse broad-phase query, then exact filtering in the callback. The world2PhyScale factor (0.05) scales
        /// the caller's coordinates into physics-world units. For example, center (100, 200) with
        /// radius 5 gives the box (4.75, 9.75)-(5.25, 10.25).
        /// </summary>
        Actor SelectAnyObject(Vector2 center, float radius, Actor actorNotToSelect, int selectFlags, int actorType, int actorTypeNotToSelect)
        {
            // The query box is the square of half-side radius around the centre, converted to
            // physics units.
            AABB aabb = new AABB();
            aabb.lowerBound = new Vector2((center.X - radius) * Physics.world2PhyScale, (center.Y - radius) * Physics.world2PhyScale);
            aabb.upperBound = new Vector2((center.X + radius) * Physics.world2PhyScale, (center.Y + radius) * Physics.world2PhyScale);

            BroadPhase broadPhase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
            DynamicTree tree = broadPhase.GetDynamicTree();
            SelectAnyActorCallback callback = new SelectAnyActorCallback(center, radius, actorNotToSelect, selectFlags, actorType, actorTypeNotToSelect);
            // The tree reports each proxy whose box overlaps the query box; the callback keeps the
            // nearest accepted actor, or null if none passes its filters.
            tree.Query(callback.ReportFixtureCallback, ref aabb);

            return callback._selectedActor;
        }

        // Find any object at the ends of the typed line; Create a bar
        public bool FindAttachment(Bar actor, Vector2 beginPos, Vector2 endPos)
        {
            // Each end first looks for a non-bar attachable object within 5 units; only when none
            // is found does a second query with exclusion 0 also accept bars, so other objects are
            // preferred over bars.
            Actor firstActor = SelectAnyObject(beginPos, 5, actor, SF_SelectAttachableObjects, (int)ActorType.None, (int)ActorType.Bar);
            Actor lastActor = SelectAnyObject(endPos, 5, actor, SF_SelectAttachableObjects, (int)ActorType.None, (int)ActorType.Bar);

            if (firstActor == null)
                firstActor = SelectAnyObject(beginPos, 5, actor, SF_SelectAttachableObjects, (int)ActorType.None, 0);

            if (lastActor == null)
                lastActor = SelectAnyObject(endPos, 5, actor, SF_SelectAttachableObjects, (int)ActorType.None, 0);

            // Anchors takes precedence on position

            Vector2 firstAnchor = beginPos;
            Vector2 lastAnchor = endPos;

            if (firstActor != null)
            {
                // GetClosestAnchor returns the anchor index and moves firstAnchor from the raw
                // point onto that anchor.
                actor._firstAnchorIndex = firstActor.GetClosestAnchor(beginPos, ref firstAnchor);
            }

            if (lastActor != null)
                actor._lastAnchorIndex = lastActor.GetClosestAnchor(endPos, ref lastAnchor);

            // The bar is rebuilt between the resolved anchor points; an end with no actor keeps
            // its raw position.
            actor.Destroy();
            actor.Create(firstAnchor, lastAnchor, firstActor, lastActor, 6f);

            // True when at least one end found something to attach to.
            return (firstActor != null) || (lastActor != null);
        }

        /// <summary>
        /// Returns the first selectable tickable actor whose selection circle contains the point,
        /// comparing squared distances: a selection radius of 20 hits when the squared distance is
        /// below 400.
        /// </summary>
        public Actor SelectTickableActors(Vector2 center, float radius)
        {
            foreach (Actor a in _tickableActors)
            {
                Vector2 pos = a.GetPosition();
                float r = a.GetSelectionRadius();
                r *= r;
                if (a._bIsSelectable)
                {
                    if ((center - pos).LengthSquared() < r)
                    {
                        return a;
                    }
                }
            }
            return null;
        }

        public virtual void PostSolve(Contact contact, ref ContactImpulse impulse)
        {
        }

        /// <summary>
        /// Broad-phase query callback that filters candidates and keeps the nearest match.
        /// _closestDist holds a squared distance and starts at 1,000,000, so any accepted actor
        /// nearer than 1000 units replaces the empty result.
        /// </summary>
        public class SelectAnyActorCallback
        {
            Vector2 _center;
            float _radius;
            Actor _actorNotToSelect;
            int _selectFlags;
            int _actorType;
            int _actorTypeNotToSelect;
            public Actor _selectedActor;
            public float _closestDist;

            public SelectAnyActorCallback(Vector2 center, float radius, Actor actorNotToSelect, int selectFlags, int actorType, int actorTypeNotToSelect)
            {
                _center = center;
                _radius = radius;
                _actorNotToSelect = actorNotToSelect;
                _selectFlags = selectFlags;
                _actorType = actorType;
                _actorTypeNotToSelect = actorTypeNotToSelect;
                _closestDist = 1000000;
                _selectedActor = null;
            }

            /// <summary>
            /// Always returns true, so the query goes on over every overlapping proxy and the
            /// nearest accepted actor wins rather than the first.
            /// </summary>
            public bool ReportFixtureCallback(int proxyId)
            {
                BroadPhase broadPhase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
                DynamicTree tree = broadPhase.GetDynamicTree();
                Fixture shape = (Fixture)tree.GetUserData(proxyId);
                Body body = shape.GetBody();

                // Without SF_SelectStatic only dynamic bodies are considered; bodies without an
                // owning actor are skipped.
                if ((_selectFlags & SF_SelectStatic) != 0 || body.GetType() == BodyType.Dynamic)
                {
                    Actor actor = (Actor)body.GetUserData();
                    if (actor == null)
                        return true;

                    // A zero _actorTypeNotToSelect disables the type exclusion.
                    if ((_actorNotToSelect != null && actor == _actorNotToSelect) ||
                        (_actorType != (int)ActorType.None && _actorType != actor._actorType) || ((_actorTypeNotToSelect != 0)
                        && _actorTypeNotToSelect == actor._actorType))
                    {
                        return true;
                    }

                    // Under SF_SelectAttachableObjects, actors not flagged attachable are
                    // rejected.
                    if ((_selectFlags & SF_SelectAttachableObjects) != 0 && !actor._bIsAttachable)
                        return true;

                    // Coarse rejection for bricks using the smaller half-extent: extents (30, 10)
                    // and radius 5 give r = 10, so the brick is skipped when its squared distance
                    // exceeds 125.
                    if (actor._actorType == (int)ActorType.Brick)
                    {
                        Brick brick = (Brick)actor;
                        float dist = brick.DistanceSquaredTo(_center);
                        float r = System.Math.Min(brick._box._extent.X, brick._box._extent.Y);
                        if (dist > ((r * r) + (_radius * _radius)))
                            return true;
                    }

                    // The point starts at the actor's position and is passed by ref so
                    // GetClosestAnchor can move it onto the nearest anchor.
                    Vector2 p = actor.GetPosition();
                    actor.GetClosestAnchor(_center, ref p);
                    float anchorRadius = actor.GetAnchorRadius();
                    anchorRadius *= anchorRadius;
                    float d = (_center - p).LengthSquared();
                    // Accepted either under SF_IgnoreAnchors or when the squared anchor distance
                    // is inside the squared anchor radius; only a strictly nearer candidate
                    // replaces the current one.
                    if (((_selectFlags & GameManager.SF_IgnoreAnchors) != 0) || d < anchorRadius)
                    {
                        if (d < _closestDist)
                        {
                            _selectedActor = actor;
                            _closestDist = d;
                        }
                    }
                }

                return true;
            }


        }
    }
}
