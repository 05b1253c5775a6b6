/*
 * A buoyant disc actor that pops with a burst of star particles. The constructor builds a
 * 30-particle emitter with spawning off and registers the balloon for ticking; Create then builds
 * a circular Box2D body and adds it to the level. During simulation, Update pushes the body upward
 * every tick and caps its speed. Destroy starts the burst, plays the pop sound, detaches every Bar
 * joined to the body and removes the body; Update switches spawning off again once the emitter has
 * run 0.3 seconds. SaveState stores the position and angle, and RestoreFromState rebuilds the body
 * from them through Create.
 */
using System;
using Microsoft.Xna.Framework;

using Box2D.XNA;

namespace iBM_XNA
{
	public  class Balloon : Disc
	{
		public Rect2 _uvs;
		public Balloon (Game1 game)
			: base(game)
		{
			_actorType = (ushort)ActorType.Balloon;
			_explosionFx = InitExplosionFx();
			_uvs = new Rect2(0,0,64,71);
			DrawOrder = 3;
			// FinishDestroy removes this registration again.
			game._gameManager.AddTickableActor (this);
			Reset ();
		}
		public override string GetName ()
		{
			return "Balloon";
		}
		public override void FinishDestroy()
		{
			base.FinishDestroy ();
			_game._gameManager.RemoveTickableActor (this);

			// Without this, a burst started by Destroy would keep spawning after the actor is
			// gone.
			_explosionFx._bAllowSpawning = false;
		}
		ParticleEmitter InitExplosionFx()
		{
			const int maxParticles = 30;
			ParticleEmitter ret = new ParticleEmitter(_game._particleManager ,maxParticles);
			ret._bAllowSpawning = false;
			ret._maxLifeTime = 1.0f;
			ret._spawnRate = 80;
			ret._emitterGravity =  new Vector2(0,70);
			ret._texture = (int)ETextures.ParticleStar;
			ret._uvs = new Rect2(0,0,1,1);
			ret._motionType = EMotionType.GravityFollowDir;
			BaseParticle bp = ret._initParticle;
			bp._vel = new Vector2(-80,0);
			bp._size = new Vector2(30,30);
			bp._color = new Vector4(1,1,1,1);

			
			ParticleGenerator pg = ret._generator;

			pg._maxVelocityAngleRange = (float)Math.PI;
			pg._maxPositionSize = new Vector2 (0);
			pg._maxAngularVelocityRange = (float)(Math.PI*2);
			pg._startingAngle = (float)(Math.PI *0.5);
			pg._maxRangeAngle = (float)Math.PI*0.5f;
			
			ret._curveSize = new InterpCurveVector2 (2);
			InterpCurveVector2 curveSize = ret._curveSize;
			// Particle size shrinks from (10,20) at curve time 0 to (5,10) at time 1.
			curveSize.AppendPoint (0, new Vector2 (10, 20));
			curveSize.AppendPoint (1, new Vector2 (5, 10));
			ret._curveColor = new InterpCurveVector4 (4);
			InterpCurveVector4 curveColor =  ret._curveColor;
			// Alpha fades in to 0.6 by time 0.1, holds until 0.6, then fades out to 0 at time 1.
			curveColor.AppendPoint (0, new Vector4(1, 1, 1, 0));
			curveColor.AppendPoint (0.1f, new Vector4(1, 1, 1, 1*0.6f));
			curveColor.AppendPoint (0.6f, new Vector4(1, 1, 1, 1*0.6f));
			curveColor.AppendPoint (1, new Vector4(1, 1, 1, 0));
			
			return ret;

		}
		public override void Update (GameTime gameTime)
		{
			if(_game._gameMode == GameMode.Simulation && _physicsComponent != null && _physicsComponent._body != null)
			{
				Vector2 dirForce = new Vector2(0,-50);
				
				// The upward force acts one radius above the centre (converted to physics units),
				// so the body tends to turn with that side on top.
				_physicsComponent._body.ApplyForce(dirForce,_physicsComponent._body.GetWorldCenter() + new Vector2(0,- GetRadius() * Physics.world2PhyScale));
				Vector2 vel = _physicsComponent._body.GetLinearVelocity();
				// A squared length above 9 means a speed above 3; the direction is kept and the
				// speed is set to exactly 3, so (4,0) becomes (3,0).
				if(vel.LengthSquared() > 9)
				{
					vel.Normalize();
					vel*= 3;
					_physicsComponent._body.SetLinearVelocity(vel);
				}
			}
			

			// Destroy resets _emitterTime to 0, so each pop spawns for about 0.3 seconds.
			if(_explosionFx._bAllowSpawning && _explosionFx._emitterTime > 0.3f)
				_explosionFx._bAllowSpawning = false;
		}
		public override  void Draw (GameTime gameTime)
		{
			if(_physicsComponent == null || _physicsComponent._body == null)
				return ;

			// The body drives the sprite in simulation or when unselected; while the balloon is
			// selected in editing, the edited position and angle are pushed into the body instead.
			if(_game._gameMode == GameMode.Simulation || !_bIsSelected)
				UpdateFromBody();
			else
				UpdateBodyFromObject();
			
			
			Vector2 pos = GetPosition ();
			// With the fixed radius of 23, width is 1.2*23 = 27.6 and height is 27.6*37/32 ≈ 31.9,
			// giving a 55.2 by 63.8 quad centred on the position.
			float aspect = 37.0f/32.0f;
			float hscale = 1.2f; 
			float size = GetRadius ();
			float height =hscale* size*aspect;
			float width =hscale* size;
			Microsoft.Xna.Framework.Color color = new Microsoft.Xna.Framework.Color(255,255,255);
			// Blinking selection lowers alpha from 255 to 155.
			if(_bIsSelected && _game._gameManager._bIsBlinking)
				color.A -= 100;
			
			Rect2 bound = new Rect2(-width,-height,2*width,2*height);

			_game._renderUtils.DrawTextureOrientedRect(bound,pos,_angle,Vector2.One,ETextures.Balloon,_uvs.GetRectangle(),color);

		}
		public override  void SaveState (ref ActorState state)
		{
			base.SaveState (ref state);
			state._pos = GetPosition();
			state._angle = _angle;
		}
		public override  void RestoreFromState (ActorState state)
		{
			// Spawning is cleared so a burst from an earlier pop does not carry into the restored
			// actor.
			_explosionFx._bAllowSpawning = false;
			base.RestoreFromState (state);
			_game._gameManager.AddTickableActor(this);
			Create (state._pos, state._angle);
			
		}
		void Reset ()
		{
			_explosionFx._bAllowSpawning = false;
		}
		public  void Destroy ()
		{
			_explosionFx._bAllowSpawning = true;
			_explosionFx._emitterTime = 0;
			_explosionFx._initParticle._pos = GetPosition ();
			AudioDevice.Play(ESounds.BalloonPop);
			
			if (_physicsComponent != null && _physicsComponent._body != null)
			{
				JointEdge je = _physicsComponent._body.GetJointList();
				while (je != null)
				{
					// Next is read first so the walk can continue even if Detach removes this
					// joint from the list.
					JointEdge nextEdge = je.Next;
					if (je.Other != null && je.Other.GetUserData() != null)
					{
						Actor a = (Actor)je.Other.GetUserData();
						if (a != null && a._actorType == (ushort)ActorType.Bar)
						{
							Bar bar = (Bar)a;
							bar.Detach(false);
						}
					}
					je = nextEdge;
				}
			}
			// The body is removed only after the attached bars have been detached.
			DestroyBody();
		}
		public override bool GetAnchor (int index, out Vector2 anchor)
		{
			// Indices 0 and 1 both resolve to the single hook point; higher indices fail.
			if(index > 1)
			{
				anchor = Vector2.Zero;
				return false;
			}
			Matrix rot = Matrix.CreateRotationZ (_angle);
			anchor = GetPosition () + Vector2.TransformNormal ( _localAnchor,rot);
			return true;
		}
		public override float GetSelectionRadius ()
		{
			// Scales with screen height: 36 at a height of 320, 54 at 480.
			return 36*_game.height/320.0f;
		}
		public override int GetClosestAnchor (Vector2 point, ref Vector2 anchor)
		{
			// The point is ignored; the hook is the only anchor.
			GetAnchor(0, out anchor);
			return 0;
		}

		public override void Serialize (Archive ar)
		{
			base.Serialize (ar);
		}
		public  void Create (Vector2 pos,float angle)
		{
			const float radius = 23;
			SetPosition(pos);
			SetRadius(radius);
			_vel = new Vector2 (0, 0);
			// The hook sits 24 units below the centre in local space, opposite the upward force,
			// and turns with _angle in GetAnchor.
			_localAnchor = new Vector2 (0f, 24);
			_texture =(int)ETextures.BalloonHook;
			CircleShape circleShape = new CircleShape ();
			circleShape._radius = radius * Physics.world2PhyScale;
			circleShape._p = Vector2.Zero;
			FixtureDef fixtureDef = new FixtureDef ();
			fixtureDef.shape = circleShape;
			
			fixtureDef.filter.categoryBits = 4;
			fixtureDef.density = 0.3f;
			fixtureDef.friction = 0.3f;
			fixtureDef.restitution = 0.7f;
			CreateBody (true, fixtureDef);
			_angle = angle;
			// Copies the stored position and angle into the newly created body.
			UpdateBodyFromObject ();
			_game._level.AddActor(this);
		}
		public ParticleEmitter _explosionFx;
		public Vector2 _localAnchor;
	}
}
