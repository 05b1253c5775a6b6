/*
 * Runs a timed bomb or mine actor in a Box2D world. A bomb's timer runs down only in simulation
 * mode. When it runs out, Update pushes nearby bodies through a broad-phase query, plays effects,
 * removes its own body and hides itself. While it is selected in the editor, Draw sends the same
 * kind of query to preview each nearby ball's flight path. DrawUI prints the remaining time. The
 * three nested callback classes hold the query parameters for the explosion, the preview and the
 * ignite sound pass. Create must run before the bomb has a body, and StartSimulation turns on the
 * smoke and the explosion sound for the simulation phase.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Box2D.XNA;

namespace iBM_XNA
{
	public class Bomb : Disc
	{

		/// <summary>
		/// NUM_STEPS caps the preview path at 40 samples, which also fixes the size of the vertex
		/// buffers. ARROW_WIDTH is the half-width of the drawn ribbon, in world units.
		/// </summary>
		const int NUM_STEPS		= 40;	
		const float ARROW_WIDTH = 4f;

		public ParticleEmitter _smokeEmitter;
		public ParticleEmitter _cloudExplosionEmitter;
		public ParticleEmitter _cloudCircularExplosionEmitter;
		
		/// <summary>
		/// The saved and restored snapshot is filled through SaveState and read back by
		/// RestoreFromState.
		/// </summary>
		public BombState	_savedBombState;

		public EBombType 	_bombType;
		
		/// <summary>
		/// _bHasTimer is read once, in the constructor. _justDied is true only for the one frame in
		/// which the timer crosses zero, and Update clears it once the explosion is handled.
		/// </summary>
		public bool			_bHasTimer;
		public bool			_justDied;
		
		/// <summary>
		/// _life is the remaining fuse time in seconds. Reset sets it to 0.05, Update counts it
		/// down, and an explosion forces it to 0.
		/// </summary>
		public float		_life;
		public float		_lifeLastSound;
		
		/// <summary>
		/// _worldCadranRadius is the cadran radius in world units. _renderedCadranRadius is the
		/// radius actually drawn after zoom compensation, and the selection radius reuses it.
		/// </summary>
		public float		_worldCadranRadius;
		public float		_renderedCadranRadius;

		public float		_blinkTime;
		
		/// <summary>
		/// kBombHeight is the bomb sprite's texel height, used both for the UV rectangle and for
		/// the drawn aspect ratio (152/128 = 1.1875).
		/// </summary>
		public static int		kBombHeight				= 128+24;
		public static float		kBombExplosionRadius	= 80f;
		public static float		kBombForce				= 27f;

		public static float		kMineExplosionRadius	= 120f;
		public static float		kMineForce				= 50f;
	
		/// <summary>
		/// Stays false until StartSimulation, so no explosion sound plays before the simulation has
		/// started.
		/// </summary>
		bool _bIsSoundPlaying;
		
		/// <summary>
		/// The type is fixed to Bomb here, so the two flags below always come out as not attachable
		/// and timed.
		/// </summary>
		public Bomb(Game1 game): base(game)
		{
			_actorType = (ushort)ActorType.Bomb;
			_bombType = EBombType.Bomb;
			_savedBombState = new BombState();
				
			_bIsAttachable = _bombType==EBombType.Mine?true:false;
			_bHasTimer = _bombType==EBombType.Bomb?true:false;
			_bIsSelectable = true;
			// The radius scales with screen height: a height of 640 gives 60*640/320 = 120.
			_worldCadranRadius = 60f*_game.height/320f;
			
			// Register for tick
			game._gameManager.AddTickableActor(this);
			
			// Add explosion smoke
			_cloudExplosionEmitter = InitExplosionSmoke();
			_cloudCircularExplosionEmitter = InitExplosionCircularSmoke();
			
			// Fire
			_smokeEmitter = new ParticleEmitter( _game._particleManager, 30);
			
			// The fuse smoke stays off until StartSimulation enables it for bombs.
			_smokeEmitter._bAllowSpawning = false;	
			
			_smokeEmitter._maxLifeTime = 1f;
			_smokeEmitter._spawnRate = 20f;
			_smokeEmitter._emitterGravity = new Vector2(0,-1f);
			
			// The emitter's template particle rises at 40 units per second. The size and colour
			// curves make it grow, hold, then shrink and fade to transparent.
			BaseParticle particle = _smokeEmitter._initParticle;	
			particle._vel = new Vector2(0,-1f)*40f;
			particle._size = new Vector2(30,30);
			particle._color = new Vector4(1,1,1,1);
			
			ParticleGenerator generator = _smokeEmitter._generator;
			
			generator._maxVelocityAngleRange = MathHelper.PiOver4/2f;
			generator._maxAngularVelocityRange = 5f;	

			_smokeEmitter._curveSize = new InterpCurveVector2(4);
			_smokeEmitter._curveSize.AppendPoint(0f,new Vector2(5,5));
			_smokeEmitter._curveSize.AppendPoint(0.2f,new Vector2(10,10));
			_smokeEmitter._curveSize.AppendPoint(0.7f,new Vector2(10,10));
			_smokeEmitter._curveSize.AppendPoint(1f,new Vector2(0,0));	
				
			_smokeEmitter._curveColor = new InterpCurveVector4(4);
			_smokeEmitter._curveColor.AppendPoint(0f,new Vector4(1,1,1,1));
			_smokeEmitter._curveColor.AppendPoint(0.7f,new Vector4(0.5f,0.5f,0.5f,1));
			_smokeEmitter._curveColor.AppendPoint(1f,new Vector4(0,0,0,0));			
		}
		
		/// <summary>
		/// Builds the burst emitter used at the explosion. Its particles start still inside a 20x20
		/// spawn area, and their colour runs from pale yellow through orange to transparent.
		/// Spawning is off, so particles appear only through ForceSpawnParticle.
		/// </summary>
		ParticleEmitter		InitExplosionSmoke()
		{
			ParticleEmitter emitter = new ParticleEmitter( _game._particleManager, 10);
			emitter._bAllowSpawning = false;
			emitter._maxLifeTime = 1.5f;
			emitter._spawnRate = 100f;
			emitter._emitterGravity = Vector2.Zero;
			emitter._texture = (int)ETextures.ParticleCloudOpaque;
			
			BaseParticle particle = emitter._initParticle;	
			particle._vel = Vector2.Zero;
			particle._size = new Vector2(30,30);
			particle._color = new Vector4(1,1,1,1);
			
			ParticleGenerator generator = emitter._generator;
			
			generator._maxVelocityAngleRange = 0;
			generator._maxAngularVelocityRange = 0f;	
			generator._maxPositionSize = new Vector2(20,20);
			generator._startingAngle = 0;
			generator._maxRangeAngle = MathHelper.PiOver4;
			
			emitter._curveSize = new InterpCurveVector2(4);
			emitter._curveSize.AppendPoint(0f,new Vector2(20,20));
			emitter._curveSize.AppendPoint(0.3f,new Vector2(30,30));
			emitter._curveSize.AppendPoint(0.7f,new Vector2(40,40));
			emitter._curveSize.AppendPoint(1f,new Vector2(30,30));
			
			emitter._curveColor = new InterpCurveVector4(4);
			emitter._curveColor.AppendPoint(0f,new Vector4(1,1,0.74f,1));
			emitter._curveColor.AppendPoint(0.7f,new Vector4(1,0.8f,0.5f,1));
			emitter._curveColor.AppendPoint(0.8f,new Vector4(0.8f,0.4f,0.5f,1));			
			emitter._curveColor.AppendPoint(1f,new Vector4(0,0,0,0));		
					
			return emitter;
		}
		
		/// <summary>
		/// Builds the ring emitter for the explosion. The Circular spawning type and the (30,0)
		/// template velocity throw its particles outward, and like the burst emitter it emits only
		/// when forced.
		/// </summary>
		ParticleEmitter	InitExplosionCircularSmoke()
		{
			ParticleEmitter emitter = new ParticleEmitter( _game._particleManager, 10);
			emitter._bAllowSpawning = false;
			emitter._maxLifeTime = 1f;
			emitter._spawnRate = 100f;
			emitter._emitterGravity = Vector2.Zero;
			emitter._texture = (int)ETextures.ParticleCloudOpaque;
			
			BaseParticle particle = emitter._initParticle;	
			particle._vel = new Vector2(30,0);
			particle._size = new Vector2(30,30);
			particle._color = new Vector4(1,1,1,1);
			
			ParticleGenerator generator = emitter._generator;
			
			generator._maxVelocityAngleRange = 0;
			generator._maxAngularVelocityRange = 0f;				
			generator._maxPositionSize = new Vector2(20,0);
			generator._startingAngle = 0;
			generator._maxRangeAngle = MathHelper.PiOver4;
			generator._spawningType = ESpawningType.Circular;
				
			emitter._curveSize = new InterpCurveVector2(4);
			emitter._curveSize.AppendPoint(0f,new Vector2(20,20));
			emitter._curveSize.AppendPoint(0.7f,new Vector2(20,20));
			emitter._curveSize.AppendPoint(1.0f,new Vector2(10,10));

			emitter._curveColor = new InterpCurveVector4(4);
			emitter._curveColor.AppendPoint(0f,new Vector4(1,0.9f,0.65f,1));
			emitter._curveColor.AppendPoint(0.5f,new Vector4(0.95f,0.5f,0.4f,1));
			emitter._curveColor.AppendPoint(0.8f,new Vector4(0.6f,0.34f,0.43f,1));
			emitter._curveColor.AppendPoint(1f,new Vector4(0,0,0,0));			
			
			return emitter;
		}

		/// <summary>
		/// Stops all three emitters and unregisters from ticking before the base class finishes
		/// destruction, so Update no longer runs for this actor.
		/// </summary>
		public override void FinishDestroy()	
		{
			_smokeEmitter._bAllowSpawning = false;
			_cloudExplosionEmitter._bAllowSpawning = false;	
			_cloudCircularExplosionEmitter._bAllowSpawning = false;
			
			_game._gameManager.RemoveTickableActor(this);

			base.FinishDestroy();
		}
		
		/// <summary>
		/// Rearms the fuse at 0.05 s. That value is below the 0.2 s threshold in StartSimulation,
		/// so a freshly created bomb triggers no ignite sounds.
		/// </summary>
		public void Reset()
		{
			_justDied = false;
			_life = 0.05f;
			
			if (_bombType == EBombType.Bomb)
			{
				_texture = (int)ETextures.Bomb;
				_uvs = new Rectangle(0,0,128,kBombHeight);
			}
		}
		
		// Static version to allow explosion from mouse after game finish
		public static void _ApplyPhysicsImpact( Bomb bomb, Vector2 center, float force, float explosionRadius)
		{
			// Find bodies in range
			AABB box;
					
			// The query box is the square that encloses the explosion circle, converted to physics
			// units. Bodies in its corners get a fall-off of zero from ComputeImpactVelocity.
			box.lowerBound = new Vector2((center.X - explosionRadius)*Physics.world2PhyScale,(center.Y - explosionRadius)*Physics.world2PhyScale);
			box.upperBound = new Vector2((center.X + explosionRadius)*Physics.world2PhyScale,(center.Y + explosionRadius)*Physics.world2PhyScale);

			BroadPhase broadphase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
			DynamicTree dynamicTree = broadphase.GetDynamicTree();	
			ApplyImpactCallback cb = new ApplyImpactCallback(bomb, center, force, explosionRadius);
			
			// The tree calls ReportFixtureCallback once for each fixture proxy that overlaps the
			// box.
			dynamicTree.Query( cb.ReportFixtureCallback, ref box);
		}
		
		// Looks for all box body in the minx-maxx and applies impulse to each if applicable
		private void ApplyPhysicsImpact(Vector2 center, float force, float explosionRadius)
		{
			_ApplyPhysicsImpact( this, center, force, explosionRadius);
		}
				
		public override void Update(GameTime gameTime)
		{
			// Uses only the milliseconds part of the elapsed time, so one frame of 16 ms gives
			// 0.016 s.
			float deltaSeconds = gameTime.ElapsedGameTime.Milliseconds*0.001f;

			if ( _bHasTimer && _game._gameMode == GameMode.Simulation)
			{
				// The explosion fires exactly on the frame that crosses zero. For example, a life
				// of 0.01 with a delta of 0.016 sets the flag. A life already at or below 0 can
				// never set it again.
				if ( _life > 0 && _life - deltaSeconds < 0)
				{
					_justDied = true;
				}
				
				_life -= deltaSeconds;
				
				if ( _life < 3 )
				{
					_blinkTime+= deltaSeconds;
					
					// The blink period shrinks with the remaining time. At 2 s left the counter
					// resets every 0.2 s, and at 0.5 s left every 0.05 s.
					if (_blinkTime> _life/10f)
					{
						_blinkTime = 0;
					}
				}
				
			}

			// While armed, a bomb body is pinned each frame to the actor's position with zero
			// velocity, so physics cannot move it. The fuse smoke follows it at an offset of
			// (-10,-15).
			if (_bombType==EBombType.Bomb 
				&&
				_life > 0 
				&&
				_physicsComponent._body != null
				)
			{
				Vector2 worldLocation = GetPosition();
				_physicsComponent.SetTransform( worldLocation, _angle);
				
				 _physicsComponent._body.SetLinearVelocity(new Vector2(0,0));
				
				if (_smokeEmitter != null)
				{
					_smokeEmitter._initParticle._pos = worldLocation + new Vector2(-10,-15);
				}
			}

			// Mines only get here if _justDied is set from outside, because their constructor
			// flags give them no timer.
			if ( _justDied )
			{
				_game._camera.GenerateShake(4f);
				
				Vector2	position = GetPosition();
				
				if (_bombType==EBombType.Bomb)
				{
					ApplyPhysicsImpact( position, kBombForce, kBombExplosionRadius);
				}
				else
				{
					ApplyPhysicsImpact( position, kMineForce, kMineExplosionRadius);		
				}
				
				if (_bIsSoundPlaying)
				{
					AudioDevice.Play( ESounds.BombExplosion);
				}
				
				_justDied = false;
				// _life is set to 0 before the body is destroyed, so the pinning block above skips
				// this actor from then on.
				_life = 0;
				
				DestroyBody();

				if (_smokeEmitter != null)
				{
					_smokeEmitter._bAllowSpawning = false;
				}
				
				if (_cloudExplosionEmitter != null)
				{
					// Emit a quick smoke	
					_cloudExplosionEmitter._initParticle._pos = GetPosition();
					// Forces 4 burst particles and 8 ring particles at the bomb's position. This
					// works even though spawning is disabled on both emitters.
					for ( int i = 0 ; i < 4 ;i++)
						_cloudExplosionEmitter.ForceSpawnParticle(0);
				}
				if ( _cloudCircularExplosionEmitter != null)
				{
					// Emit a quick smoke	
					_cloudCircularExplosionEmitter._initParticle._pos = GetPosition();
					for ( int i = 0 ; i < 8 ;i++)
						_cloudCircularExplosionEmitter.ForceSpawnParticle(0);
				}
				
				Visible = false;

			}
		}
		
				/// <summary>
				/// Predicts a ball's path after the explosion by stepping gravity, plus water
				/// buoyancy and drag when the level is underwater, from the given start point and
				/// velocity. It draws the result as a ribbon with a triangular head.
				/// </summary>
				private void RenderCurve( Body b, Vector2 initialLocation, Vector2 initialVelocity)
				{
					// Compute curve
					Vector2[]	vertices = new Vector2[NUM_STEPS*2+2];

					// Compute steps to draw the higher number 
					
					float initialVelocityLength = initialVelocity.Length();
					// A faster launch gets more samples and a shorter step, because stepTime uses
					// the value before the clamp. At speed 5: 20 steps of 40/600 ≈ 0.067 s, about
					// 1.33 s of flight. At speed 20: 80 becomes 40 steps of 0.0167 s, about 0.67
					// s.
					int	numSteps = (int)Math.Max(initialVelocityLength*4,2);
					
					float	stepTime = NUM_STEPS / (numSteps * 30f);
					
					numSteps = Math.Min(numSteps, NUM_STEPS);
									
					if (numSteps <= 0)
					{
						return;
					}
					
					// Sim
					Vector2	location = initialLocation;
					Vector2 velocity = initialVelocity;

					// Adjust to box2d world
					location*=Physics.world2PhyScale;
					
					float oneOverMass = 1/b.GetMass();
					
					Vector2 gravity = Physics.gravity;
	
					Vector2[]	discreteLocation = new Vector2[NUM_STEPS];

					Vector2 initialLocationPhysics = initialLocation*Physics.world2PhyScale;

					int index = 0;
					while (index < numSteps)
					{	
						// Adjust to world space because we have to draw with it
						discreteLocation[index] = location*Physics.phy2WorldScale;
						
						// Update velocity and position with acceleration and gravity
						
						if (_game._gameView._environment == EEnv.Water)
						{
							// Buoyancy opposes gravity in proportion to the water controller's
							// density, and drag opposes velocity in proportion to its linear drag.
							// Both are scaled by this fixed factor and applied through 1/mass.
							float	archimede = 1.7671459f*1;
							
							Vector2	force = -gravity * Physics.GetInstance()._waterController.density * archimede;
							
							Vector2	dragForce = velocity;

							dragForce *= -Physics.GetInstance()._waterController.linearDrag * archimede;
							Vector2	totalForce = force+dragForce;
		
							velocity += (gravity + totalForce*oneOverMass) * stepTime;
						}
						else
						{
							velocity += gravity*stepTime;
						}
						
						location += velocity*stepTime;
				
						// The first sample is overwritten, without advancing, until the simulated
						// point is more than 1.2 physics units from the start. This keeps the
						// ribbon from starting with a zero-length segment inside the ball.
						if (index <= 0)
						if ( !((location - initialLocationPhysics).LengthSquared() > 1.2f*1.2f))
						{
							continue;
						}
						
						index++;
						
					}

					Color	color = new Color(249,56,114);
					int vertexIndex = 0;
					
					Vector2	segmentDir = new Vector2(0,0);
					Vector2	normalFirstVertex = new Vector2(0,0);
					Vector2	normalFirstVertex2 = new Vector2(0,0);
					
					// First vertex
					if ( numSteps > 0 )
					{
						// Each sample gets two vertices, placed ARROW_WIDTH on either side of the
						// path, perpendicular to the segment leading to the next sample. That
						// gives 2*numSteps vertices, at most 80, within the 82-slot buffer.
						segmentDir = discreteLocation[1] - discreteLocation[0];
						segmentDir.Normalize();
					
						segmentDir*= ARROW_WIDTH;

						normalFirstVertex = new Vector2( -segmentDir.Y, segmentDir.X) + discreteLocation[0];
						normalFirstVertex2 = new Vector2( segmentDir.Y, -segmentDir.X) + discreteLocation[0];
						
						vertices[vertexIndex] = normalFirstVertex;
						vertexIndex++;
						vertices[vertexIndex] = normalFirstVertex2;
						vertexIndex++;
					}
					
					for ( int i = 1 ; i < numSteps-1; i++)
					{	
						segmentDir = discreteLocation[i+1] - discreteLocation[i];
						segmentDir.Normalize();
						segmentDir *= ARROW_WIDTH;
						
						normalFirstVertex = new Vector2( -segmentDir.Y, segmentDir.X) + discreteLocation[i];
						normalFirstVertex2 = new Vector2( segmentDir.Y, -segmentDir.X) + discreteLocation[i];
						
						vertices[vertexIndex] = normalFirstVertex;
						vertexIndex++;
						vertices[vertexIndex] = normalFirstVertex2;
						vertexIndex++;
					}
					
					// The last sample has no next segment, so it reuses the direction of the
					// previous one.
					normalFirstVertex = new Vector2( -segmentDir.Y, segmentDir.X) + discreteLocation[numSteps-1];
					normalFirstVertex2 = new Vector2( segmentDir.Y, -segmentDir.X) + discreteLocation[numSteps-1];
					
					vertices[vertexIndex] = normalFirstVertex;
					vertexIndex++;
					vertices[vertexIndex] = normalFirstVertex2;
					vertexIndex++;
					
					
					_game._renderUtils.DrawSolidTriStrip( ref vertices, vertexIndex, color);
					
					// Undoing the final step puts location back at the last recorded sample, so
					// the arrow head sits at the end of the ribbon.
					location -= velocity*stepTime;
					Vector2	previousToLocation = location*Physics.phy2WorldScale;
					
					// Triangle pointer
					segmentDir.Normalize();
					// The arrow head's tip is 20 units ahead along the final direction, and its
					// base corners are 10 units to either side.
					segmentDir *= 20;
						
					vertices[0] = previousToLocation + segmentDir;
					
					vertices[1] = previousToLocation + new Vector2(segmentDir.Y, -segmentDir.X)*0.5f;

					vertices[2] = previousToLocation + new Vector2(-segmentDir.Y, segmentDir.X)*0.5f;
					
					_game._renderUtils.DrawSolidTriStrip( ref vertices, 3, color);
				}
				
				/// <summary>
				/// Returns the velocity the explosion gives a body. It points away from the centre
				/// and falls off linearly with distance. Both the distance and the radius are
				/// reduced by 24, and balls also subtract their own radius and take 40% of the
				/// force.
				/// </summary>
				private void ComputeImpactVelocity( out Vector2 outVelocity, Vector2 center, Body body, float force, float explosionRadius)
				{
					Vector2	bodyCenter = body.GetPosition()*Physics.phy2WorldScale;
					
					// The further we are, the less impact we have
					Actor	actor = (Actor)body.GetUserData();
					
					Vector2	diff = bodyCenter - center;

					float distance = diff.Length()-24; // Bomb radius smallest
					
					explosionRadius-=24;
					
					diff.Normalize();
					
					if ( actor._actorType == (ushort)ActorType.Ball)
					{
						Ball	ball = (Ball)actor;
						
						distance -= ball.GetRadius();
						
						// Example with force 27 and radius 80 (56 after the reduction): a ball of
						// radius 16 at distance 52 gets 1-12/56 ≈ 0.79, so its speed is
						// 27*0.79*0.4 ≈ 8.5.
						float	fallOff = 1-distance/explosionRadius;		
						
						fallOff = MathHelper.Clamp(fallOff, 0,1);
				
						outVelocity = diff*force*fallOff*0.4f;
	
						
					}
					else
					{				
							
						// Example: a non-ball body at distance 52 gets 1-28/56 = 0.5, so its
						// velocity is 13.5 along the direction away from the centre. Anything
						// whose reduced distance is 56 or more gets zero.
						float	fallOff = 1-distance/explosionRadius;		
						
						fallOff = MathHelper.Clamp(fallOff, 0,1);
				
							outVelocity = diff*force*fallOff;
					}
				}
				
				// CAMERA PASS
				public override void Draw(GameTime gameTime)
				{
					Vector2	position = GetPosition();
						
					Rect2 destRect;

					{
						// Keeps the sprite's 128x152 aspect: the drawn rectangle is 40 wide and
						// 47.5 tall, centred on the bomb.
						float	width = 128;
						float	height = kBombHeight;
						float	ratio = height/width;
						
						float	texWidth = 20;
						float	texHeight = 20*ratio;
						destRect = new Rect2( -texWidth, -texHeight, 2*texWidth,2*texHeight);
					}				

					float radius = GetRadius();
					
					_game._renderUtils.DrawTextureOrientedRect(destRect, position, 0, new Vector2(1,1), ETextures.Bomb,
					_uvs);
					
					_game._renderUtils.Flush();

					Camera2D	camera = _game._camera;
					if ( camera._bRenderUI && _bIsSelected)
					{
						float realRotationAngle = 0;

						if ( _bombType == EBombType.Bomb)
						{
							realRotationAngle = _angle;	
						}
						
						// When zoomed out, the radius is divided by the scale so the cadran keeps
						// its on-screen size. A scale of 0.5 doubles 60 to 120 world units.
						if ( camera._scale > 1 )
						{
							_renderedCadranRadius = _worldCadranRadius;
						}
						else
						{
							_renderedCadranRadius = _worldCadranRadius/camera._scale;		
						}
						
						float	r = _renderedCadranRadius;
						Rect2 cadranRect = new Rect2(-r,-r,2*r,2*r);
						_game._renderUtils.DrawTextureOrientedRect( cadranRect, position, realRotationAngle, new Vector2(1,1), ETextures.Cadran, new Rectangle(0,0,128,128));
					}
					
					if (camera._bRenderUI)
					{	
					
						if (_bIsSelected)
						{
							// With the UI shown and the bomb selected, every ball inside the
							// explosion box gets a predicted path. These use the bomb constants
							// even for a mine.
							AABB box;
							box.lowerBound = new Vector2((position.X - kBombExplosionRadius)*Physics.world2PhyScale,(position.Y - kBombExplosionRadius)*Physics.world2PhyScale);
							box.upperBound = new Vector2((position.X + kBombExplosionRadius)*Physics.world2PhyScale,(position.Y + kBombExplosionRadius)*Physics.world2PhyScale);
		
							BroadPhase broadphase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
							DynamicTree dynamicTree = broadphase.GetDynamicTree();	
							RenderCurveCallback cb = new RenderCurveCallback(this, position);
						
							dynamicTree.Query( cb.ReportFixtureCallback, ref box);
						}

						// Queues the actor so DrawUI runs for it in the UI pass.
						_game._gameView._actorsToDrawUI.Add( this);
					}

				}

		
				public override void DrawUI()
				{	
					Vector2	position = GetPosition();

					Vector2	screenLoc;
					
					Camera2D	camera = _game._camera;
					camera.WorldToScreen( out screenLoc, position);
					
					if ( _bHasTimer)
					{	
						// Rounds to the nearest 0.05 s. For example, 2.437 becomes 49/20 = 2.45
						// and shows as "2:45". The part after the colon is hundredths of a second,
						// not seconds.
						float	seconds = (float)Math.Round(_life*20f)/20f;
						
						float	wholeSeconds = (float)Math.Floor(seconds);
						
						float width = 20;
							
						float hundredths = (seconds - wholeSeconds)*100;
												
						// The text box is 40 pixels wide, starts 20 pixels left of the bomb's
						// screen position and 16 pixels below it.
						_game._resourceManager._fontDigital.Render( 
							new Rect2( (float)Math.Floor(screenLoc.X - width),(float)Math.Floor(screenLoc.Y + 16),2*width,200),
							string.Format("{0}:{1:00.}",wholeSeconds, hundredths), 
							Font.Alignment.Left, Color.White, Font.Alignment.Top);
					}
				}
				
				public override void Serialize( Archive ar)
				{
					base.Serialize(ar);	
					

				}
								
				public override void PostLoad()
				{
					
				}
				
				
				private float GetCadranRadius()
				{	
					return(_worldCadranRadius);
				}
				
				/// <summary>
				/// Radii of 30 or less are ignored, so the cadran cannot shrink below that.
				/// </summary>
				private void SetCadranRadius( float radius)
				{				
					if ( radius > 30)
					{
						_worldCadranRadius = radius;
					}
				}
				
				public void Copy( Bomb dest, bool bCreate)
				{
				}

				/// <summary>
				/// Sizes the circle from the current radius, so SetRadius must be called first, as
				/// Create does.
				/// </summary>
				public void CreateBody()
				{	
					CircleShape circleShape = new CircleShape();
					circleShape._radius = GetRadius()*Physics.world2PhyScale;
		
					FixtureDef fixtureDef = new FixtureDef();
					fixtureDef.shape = circleShape;
					
					// Category vs density
					if (_bombType == EBombType.Bomb)
					{
						// A bomb fixture uses Bomb as both its category and its mask, so it
						// collides only with fixtures that include the Bomb bit on both sides. A
						// mine keeps the default filter.
						fixtureDef.filter.categoryBits = (ushort)CollisionFilter.Bomb;
						fixtureDef.filter.maskBits = (ushort)CollisionFilter.Bomb;
						fixtureDef.density = 1f;
						fixtureDef.friction = 0.3f;
						fixtureDef.restitution = 0.5f;
					}
					else
					{
						fixtureDef.density = 1f;
						fixtureDef.friction = 0.3f;
						fixtureDef.restitution = 0.5f;
					}
		
					CreateBody(true,fixtureDef);
				}
				
				// Static bomb body to allow level to ignite bomb from triggers
				public static void Ignite( Vector2 center, float explosionRadius)
				{
					// Find bodies in range
					AABB box;
							
					box.lowerBound = new Vector2((center.X - explosionRadius)*Physics.world2PhyScale,(center.Y - explosionRadius)*Physics.world2PhyScale);
					box.upperBound = new Vector2((center.X + explosionRadius)*Physics.world2PhyScale,(center.Y + explosionRadius)*Physics.world2PhyScale);
		
					BroadPhase broadphase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
					DynamicTree dynamicTree = broadphase.GetDynamicTree();	
					IgniteCallback cb = new IgniteCallback( center, explosionRadius);
					
					dynamicTree.Query( cb.ReportFixtureCallback, ref box);
				}
				
				/// <summary>
				/// Snaps the fuse to a multiple of 0.05 s, like the displayed timer. Only fuses
				/// above 0.2 s play the ignite sounds for nearby balls.
				/// </summary>
				public override void StartSimulation()
				{	
					// The minimum we can have is 1, after we switch to simulation
					_life = (float)Math.Round(_life*20f)/20f;
					
					if (_life > 0.2f)
					{			
						Ignite( this.GetPosition(), kBombExplosionRadius);
					}
					
					_bIsSoundPlaying = true;
					
					if (_bombType == EBombType.Bomb &&
						_smokeEmitter != null)
					{
						_smokeEmitter._bAllowSpawning = true;	
					}
				}
				
						
				/// <summary>
				/// Base fields are written through a local of the base type, because a ref argument
				/// must match the parameter type exactly.
				/// </summary>
				public virtual void SaveState( ref BombState state)
				{
					ActorState	baseState = state;
					base.SaveState( ref baseState);
					
					state._pos = GetPosition();
					state._bombType = _bombType;
					state._life = _life;
					
				}
				
				/// <summary>
				/// Stops the smoke and burst emitters and rebuilds the body at the saved position.
				/// _life is assigned after Create because Reset inside Create sets it to 0.05.
				/// </summary>
				public virtual void RestoreFromState( BombState state)
				{
					if (_smokeEmitter != null)
					{
						_smokeEmitter._bAllowSpawning = false;
					}
					
					if (_cloudExplosionEmitter != null)
					{
						_cloudExplosionEmitter._bAllowSpawning = false;
					}

					base.RestoreFromState( state);
					
					Create( state._pos);
					_life = state._life;
				}
				
				/// <summary>
				/// An unselected bomb uses a radius that scales with screen height (64 at height
				/// 640). A selected one uses 1.3 times the drawn cadran, so the whole dial can be
				/// grabbed.
				/// </summary>
				public override float GetSelectionRadius()
				{
					if (!_bIsSelected)
					{
						return(32*_game.height/320f);
					}
					else
					{
						return(_renderedCadranRadius*1.3f);
					}
				}

				/// <summary>
				/// Each call creates a new body and adds the actor to the level again.
				/// </summary>
				public void		Create( Vector2 world)
				{
					Reset();
					SetPosition(world);
					SetRadius(16);
					_vel = new Vector2(0,0);
					
					Visible = true;
					
					CreateBody();
					
					_game._level.AddActor( this);
				}
				
				public void Explode()
				{

				}

				/// <summary>
				/// Only a mine provides an anchor, and only for index 0 or 1, at its centre. Bombs
				/// and higher indices return false with a zero anchor.
				/// </summary>
				public override bool GetAnchor( int index, out Vector2 anchor)
				{
					anchor = Vector2.Zero;

					if (index > 1)
						return false;
					
					if (_bombType == EBombType.Mine)
					{
						anchor = GetPosition();
						return true;
					}
				
					return false;
				}

				/// <summary>
				/// Always reports anchor 0. The anchor comes out as the mine's centre, or as zero
				/// for a bomb.
				/// </summary>
				public override int GetClosestAnchor( Vector2 point, ref Vector2 anchor)
				{
					GetAnchor( 0, out anchor);

					return 0;
				}

		/// <summary>
		/// Holds the explosion parameters for one query and applies the effect to each fixture that
		/// is found.
		/// </summary>
		private class ApplyImpactCallback
		{
			public Bomb		_bomb;
			public Vector2	_center;
			public float	_force;
			public float	_explosionRadius;

			public ApplyImpactCallback( Bomb bomb, Vector2 center, float force, float explosionRadius)
			{
				_bomb = bomb;
				_center = center;
				_force = force;
				_explosionRadius = explosionRadius;
			}

			public bool ReportFixtureCallback( int proxyId)
			{
				BroadPhase broadphase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
				DynamicTree dynamicTree = broadphase.GetDynamicTree();
				Fixture fixture = (Fixture)dynamicTree.GetUserData(proxyId);
				Body body = fixture.GetBody();
				   
				Actor actor = (Actor)body.GetUserData();	
				// Bodies without an actor, and the exploding bomb itself, are skipped. Returning
				// true keeps the query going.
				if ( actor == null)
					return(true);
	
				// Exclude myself
				if ( actor == _bomb )
					return(true);
				
				Vector2 impactVelocity;
						
				_bomb.ComputeImpactVelocity( out impactVelocity, _center, body, _force, _explosionRadius);
						
				// An obese ball falls through to the final branch and gets a plain impulse like
				// any other body.
				if (actor._actorType == (ushort)ActorType.Ball && ((Ball)actor)._bIsObese==0)
				{
					Ball	ball = (Ball)actor;
					
					Vector2 linearVelocity = body.GetLinearVelocity();
	
					Vector2 newVelocity = new Vector2(impactVelocity.X, impactVelocity.Y);
					
					// A ball already moving with the blast keeps its speed and gains the new
					// velocity. Otherwise the new velocity replaces it only if its squared speed
					// exceeds 30% of the current one. At a current speed of 10, a new speed of 6
					// (36 > 30) replaces it and 5 (25) does not.
					if (Vector2.Dot( linearVelocity, newVelocity)> 0.0f)
					{
						newVelocity += linearVelocity;
						body.SetLinearVelocity(newVelocity);						
					}
					else if ( newVelocity.LengthSquared() > linearVelocity.LengthSquared() * 0.3f)
					{
						body.SetLinearVelocity( newVelocity);
					}
					
					impactVelocity.Normalize();
					ball._animState = AnimState.Scared;
					ball._scaleImpulse = new Vector2( Math.Abs( impactVelocity.X), Math.Abs( impactVelocity.Y) )*0.2f;
					ball._fireEmitter._bAllowSpawning = true;
					ball._fireSpawningTime = ball._game._absoluteTime;
							
					Random rand = new Random();	
					// Next(0,5) returns 0 to 4, so five sounds must follow Fly1 consecutively
					// in ESounds.
					AudioDevice.Play( ESounds.Fly1 + rand.Next(0,5));
				}
				else if ( actor._actorType == (ushort)ActorType.Brick)
				{
					// Bricks get a tenth of the impulse, applied at the body centre, so the push
					// adds no torque.
					Vector2 bodyCenter = body.GetPosition()*Physics.phy2WorldScale;
					// Balance body
					body.ApplyLinearImpulse( impactVelocity*0.1f, bodyCenter * Physics.world2PhyScale);
				}
				else if ( actor._actorType == (ushort)ActorType.Balloon)
				{
					Balloon balloon = (Balloon)actor;
					balloon.Destroy();
				}
				else
				{
					Vector2 bodyCenter = body.GetPosition()*Physics.phy2WorldScale;
				
					// Balance body
					body.ApplyLinearImpulse( impactVelocity, bodyCenter * Physics.world2PhyScale);
				}
				// Wakes each reported body so that a sleeping body responds to the new velocity.
				body.SetAwake(true);
				
				return(true);
			}
		}

		/// <summary>
		/// For each ball in the queried box, computes the blast velocity with the bomb constants
		/// and draws that ball's predicted path.
		/// </summary>
		private class RenderCurveCallback
		{
			public Bomb		_bomb;
			public Vector2	_center;

			public RenderCurveCallback( Bomb bomb, Vector2 center)
			{
				_bomb = bomb;
				_center = center;
			}

			public bool ReportFixtureCallback( int proxyId)
			{
				BroadPhase broadphase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
				DynamicTree dynamicTree = broadphase.GetDynamicTree();
				Fixture fixture = (Fixture)dynamicTree.GetUserData(proxyId);
				Body body = fixture.GetBody();
			   
				Actor actor = (Actor)body.GetUserData();	
				
				if ( actor != null && actor._actorType == (ushort)ActorType.Ball)
				{
					Vector2 impactVelocity;
										
					_bomb.ComputeImpactVelocity( out impactVelocity, _center, body, Bomb.kBombForce, Bomb.kBombExplosionRadius);

					Vector2 bodyCenter = body.GetPosition()*Physics.phy2WorldScale;

					_bomb.RenderCurve( body, bodyCenter, impactVelocity);
				}
				
				return(true);
			}
		}

		/// <summary>
		/// Plays one random surprised sound for each non-obese ball fixture in the box. It applies
		/// no force.
		/// </summary>
		private class IgniteCallback
		{
			public Vector2	_center;
			public float	_explosionRadius;

			public IgniteCallback( Vector2 center, float explosionRadius)
			{
				_center = center;
				_explosionRadius = explosionRadius;
			}

			public bool ReportFixtureCallback( int proxyId)
			{
				BroadPhase broadphase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
				DynamicTree dynamicTree = broadphase.GetDynamicTree();
				Fixture fixture = (Fixture)dynamicTree.GetUserData(proxyId);
				Body body = fixture.GetBody();
				   
				Actor actor = (Actor)body.GetUserData();	
				if ( actor == null)
					return(true);
	
				if ( actor._actorType == (ushort)ActorType.Ball && ((Ball)actor)._bIsObese==0)
				{
					Random rand = new Random();	
					// Next(0,4) returns 0 to 3, so four sounds must follow Surprised1
					// consecutively in ESounds.
					AudioDevice.Play( ESounds.Surprised1 + rand.Next(0,4));
				}
				
				return(true);
			}
		}
	}

	/// <summary>
	/// The snapshot of a bomb that SaveState fills and RestoreFromState reads. It adds the fuse
	/// time and bomb type to the base actor state.
	/// </summary>
	public class BombState : ActorState
	{
		public	float	_life;
		public	EBombType	_bombType;
	}
}
