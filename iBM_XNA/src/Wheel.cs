/*
 * A disc actor that is either a wheel or a gear, chosen by _bIsGear. Create sets the radius and
 * material for that kind, builds a circular body, lays out five anchor points and adds the actor
 * to the level. In simulation a gear is pinned to the ground at its centre by an unmotorized
 * revolute joint in StartSimulation, while a wheel with no joint has its angular velocity set to
 * _motorSpeed on every Update. Dereference clears _joint when that joint is released, and PostLoad
 * rebuilds the body after loading.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace iBM_XNA
{
	public  class Wheel : Disc
	{
		public Wheel (Game1 game,bool bIsGear)
			: base(game)
		{
			_actorType = (ushort)ActorType.Wheel;
			_renderLayer = 3;
			_joint = null;
			_bIsGear = bIsGear;
			_texture = (int)ETextures.Wheel;
		}
		public override void FinishDestroy()
		{
			_game._gameManager.RemoveTickableActor(this);
			base.FinishDestroy ();
		}
		public override string GetName ()
		{
			if(_bIsGear)
				return "Gear";
			return "Wheel";
		}
		/// <summary>
		/// Connects this body to prevBody, or to the world ground when prevBody is null, with a
		/// revolute joint at origin (converted to physics units). A motor with a torque limit of
		/// 300 is enabled only for a wheel with nonzero speed, and the joint is kept in _joint.
		/// </summary>
		Joint CreateJoint(Vector2 origin,float motorSpeed,Body prevBody)
		{
			
			RevoluteJointDef rDef = new RevoluteJointDef();
			rDef.collideConnected = false;
			if(!_bIsGear)
			{
				if(motorSpeed != 0)
				{
					rDef.motorSpeed = motorSpeed;
					rDef.maxMotorTorque = 300;
					rDef.enableMotor = true;
				}
			}
			Vector2 relVect = origin * Physics.world2PhyScale;
			if(prevBody == null)
			{
				rDef.Initialize(Physics.GetInstance()._ground, _physicsComponent._body, relVect);
			}
			else
			{
				rDef.Initialize(prevBody, _physicsComponent._body, relVect);
			}
			Joint joint = Physics.GetInstance()._world.CreateJoint(rDef);
			_joint = joint;
			return joint;
		}

		public override void	Dereference(Joint joint)
		{
			// Only the joint this wheel holds is forgotten; any other joint is ignored.
			if(_joint == joint)
				_joint = null;
		}
		
		public void Create(Vector2 pos,float angle)
		{
			const float motorSpeed = 3;
			SetPosition(pos);
			_vel = Vector2.Zero;
			FixtureDef fixtureDef = new FixtureDef();
			if(_bIsGear)
			{
				SetRadius(15);
				fixtureDef.filter.categoryBits = 4;
				// Clearing bit 0 of the mask keeps the gear from colliding with fixtures in
				// category 0x0001.
				fixtureDef.filter.maskBits = 0xFFFE;
				fixtureDef.density = 0.7f;
				fixtureDef.friction = 3.3f;
				fixtureDef.restitution = 0.5f;
			}
			else
			{
				SetRadius(24);
				fixtureDef.density = 0.7f;
				fixtureDef.friction = 5.0f;
				fixtureDef.restitution = 0.2f;
			}

			CircleShape  shapeDef = new CircleShape ();
			shapeDef._radius = GetRadius () * Physics.world2PhyScale;
			shapeDef._p = Vector2.Zero;
			fixtureDef.shape = shapeDef;

			CreateBody(true, fixtureDef);
			float size = GetRadius();
			_localAnchors = new Vector2[kMaxAnchors];
			// Four rim anchors at 0.9 of the radius (21.6 for a wheel of radius 24, 13.5 for a
			// gear of radius 15) plus the centre at index 4.
			_localAnchors[0] = new Vector2(-size*0.9f,0);
			_localAnchors[1] = new Vector2(size*0.9f,0);
			_localAnchors[2] = new Vector2(0,-size*0.9f);
			_localAnchors[3] = new Vector2(0,+size*0.9f);
			_localAnchors[4] = new Vector2(0,0);
			_angle = angle;
			UpdateBodyFromObject();
			_motorSpeed = motorSpeed;

			_game._level.AddActor(this);
		}
		public override void SaveState(ref ActorState state)
		{
			base.SaveState ( ref state);
			state._pos = GetPosition();
			state._angle = _angle;
		}
		public override void RestoreFromState(ActorState state)
		{
			base.RestoreFromState (state);
			Create (state._pos, state._angle);
			_game._gameManager.AddTickableActor(this);
		}
		public override void StartSimulation ()
		{
			// Only gears get a joint, and CreateJoint enables no motor for a gear.
			if(_bIsGear)
				CreateJoint(GetPosition (),_motorSpeed,null);
		}
		public override float GetAnchorRadius ()
		{
			return 16;
		}
		public override bool GetAnchor (int index, out Vector2 anchor)
		{
			if(index >= kMaxAnchors)
			{
				anchor = Vector2.Zero;
				return false;
			}
			Matrix rot = Matrix.CreateRotationZ (_angle);
			anchor = GetPosition () + Vector2.TransformNormal ( _localAnchors[index],rot);
			return true;
		}

		public override int GetClosestAnchor(Vector2 point,ref Vector2 anchor)
		{
			Matrix rot = Matrix.CreateRotationZ (_angle);
			float minDist = 10000000;
			int selected = -1;
			if(_bIsGear)
			{
				// A gear always links at its centre, whatever point is given.
				selected = 4;
				anchor = GetPosition () + Vector2.TransformNormal ( _localAnchors[selected],rot);
			}
			else
			{
				int count = kMaxAnchors;
				// A wheel picks the nearest of all five anchors by squared distance; if every
				// anchor is at least about 3162 units away, -1 is returned and anchor is left as
				// it was.
				for (int i = 0; i < count; i++) 
				{
					Vector2 v = GetPosition () + Vector2.TransformNormal ( _localAnchors[i],rot);
					float dist = (v - point).LengthSquared();
					if(dist < minDist)
					{
						anchor = v;
						minDist = dist;
						selected = i;
					}
				}
			}

			return selected;
		}
		public override void Serialize (Archive ar)
		{
			base.Serialize (ar);
			byte b = 0;
			ar.Serialize(ref b);
			// On load, any nonzero byte marks the actor as a gear.
			_bIsGear = (b>0);
		}
		public override void PostLoad ()
		{
			// The body is dropped and recreated so its radius and material match the _bIsGear
			// value just loaded.
			DestroyBody();
			Create(GetPosition(),_angle);
			_game._level.AddActor(this);
		}

		public override void Update (GameTime gameTime)
		{
			if(_joint == null)
			{
				// Without a joint, a wheel is spun at _motorSpeed (3) on every update rather than
				// through a joint motor.
				if(!_bIsGear)
					_physicsComponent._body.SetAngularVelocity(_motorSpeed);
				_physicsComponent._body.GetLinearVelocity();
			}
		}
		public static int kMaxAnchors = 5;
		public Vector2[] _localAnchors;
		public float _motorSpeed;
		public Joint _joint;
		public bool _bIsGear;
		public override void Draw(GameTime gameTime)
		{
			if(_physicsComponent._body != null)
			{
				if(_game._gameMode == GameMode.Simulation || !_bIsSelected)
					UpdateFromBody();
				else
					UpdateBodyFromObject();
			}

			Vector2 pos = GetPosition ();
			float size = GetRadius ();
			Rectangle r;
			Rect2 bound = new Rect2 (-size, -size, 2 * size, 2 * size);
			// The gear samples a 32-pixel source square and the wheel a 128-pixel one; both are
			// drawn at twice the radius, 30 and 48 units.
			if(_bIsGear)
				r = new Rectangle (0, 0, 32, 32);
			else
				r = new Rectangle (0, 0, 128, 128);
			_game._renderUtils.DrawTextureOrientedRect (bound,pos,_angle,Vector2.One,_bIsGear?ETextures.Cog:ETextures.Wheel, r); 
		}
	}
}
