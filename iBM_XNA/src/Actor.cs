/*
 * Base type for scene objects that add themselves to the game's component list when constructed
 * and remove themselves in FinishDestroy. Each actor takes a sequential id from a static counter.
 * Subclasses supply its position through GetPosition and SetPosition. SaveState copies id,
 * position, angle and scale into an ActorState, and MoveToState blends the actor toward such a
 * state. Serialize writes or reads the type and id as raw values, then angle, x and y as
 * half-precision floats. Loading applies position and angle only after all three have been read.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;


namespace iBM_XNA
{
	public abstract class Actor : DrawableGameComponent {
		
		public void MoveToState(ref ActorState state, float blendTime)
		{
			Vector2 newPos = MathUtils.Lerp(GetPosition(), state._pos, blendTime);

			if (_bIsUserCreated)
			{
				SetPosition(newPos);
			}
			else
			{
				SetPosition(newPos);
			}

			// Angles within 0.001 of the target snap to it exactly, so repeated blends settle on
			// the stored angle instead of creeping toward it.
			if (Math.Abs(_angle - state._angle) < .001f)
			{
				_angle = state._angle;
			}
			else
			{
				_angle = MathUtils.Lerp(_angle, state._angle, blendTime);
			}

			_scale = MathUtils.Lerp(_scale, state._scale, blendTime);
		}

		public Actor(Game1 game) : base(game)
		{	
			_game = game;
			_actorType = (ushort)ActorType.None;
			_bIsSelectable = false;
			_bIsSelected = false;
			_bIsStatic = false;
			_bIsAttachable = true;
			_bShouldConstrainProportion = true;
			_bCanRotateInEditor = true;
			_bCanScaleInEditor = true;
			// Ids start at 32000 and grow by one per construction; the cast to ushort wraps once
			// the counter passes 65535.
			_id = (ushort)_actorCurrentId++;
			_scale = Vector2.One;
			_savedState = new ActorState();
			_physicsComponent = null;
			this.Visible = true;
			// Registering here ties the actor's lifetime in the component list to FinishDestroy,
			// which removes it.
			game.Components.Add(this);
		}

		public virtual string GetName() { return "Actor"; }
		public virtual float GetAnchorRadius() { return 32.0f; }
		public virtual int GetSelectionPoints(out Vector2[] points, int maxPoints) { 
			points = new Vector2[1];
			points[0] = GetPosition();
			return 1;
		}
		public virtual float GetSelectionRadius()
		{
			// Scales a 32-unit radius by screen height relative to 320, so a 640-high screen gives
			// 64.
			return 32.0f * _game.height / 320.0f;
		}
		public virtual Vector2 GetPosition()
		{
			// The base version reports the origin; SetPosition has no base body, so a concrete
			// actor supplies both.
			return new Vector2(0,0);
		}

		public abstract void SetPosition(Vector2 position);

		public virtual void StartSimulation() {}
		public virtual void SaveState(ref ActorState state)
		{
			state._bValid = true;
			state._id = _id;
			state._pos = GetPosition();
			state._angle = _angle;
			state._scale = _scale;
		}
		/// <summary>
		/// Only id and scale are taken from the state; this base version leaves position and angle
		/// untouched.
		/// </summary>
		public virtual void RestoreFromState(ActorState state)
		{
			_id = state._id;
			_scale = state._scale;
		}

		public virtual void BeginDestroy() {	}

		public virtual void FinishDestroy() { _game.Components.Remove(this); }

		public virtual void FinishRestoring(ref ActorState state)
		{

		}
	
		public static int _actorCurrentId = 32000;

		public Game1 _game;
		public ActorState _savedState;
		public PhysicsComponent _physicsComponent;
		public ushort _actorType;
		public ushort _id;
		public short _renderLayer;
		public Vector2 _scale;
		public float _angle;
		public string _name;
		public bool _bIsSelectable;
		public bool _bIsUserCreated;
		public bool _bIsSelected;
		public bool _bIsStatic;
		public bool _bIsAttachable;
		public bool _bShouldConstrainProportion;
		public bool _bCanScaleInEditor;
		public bool _bCanRotateInEditor;
	

		public virtual int GetClosestAnchor(Vector2 point, ref Vector2 anchor) { return Constants.kIndexNone; }
		public virtual bool GetAnchor(int index, out Vector2 anchor) { 
			anchor = Vector2.Zero;
			return false; 
		} 
	// Serialization
		public virtual void Serialize(Archive ar)
		{
			ar.Serialize(ref _actorType);
			ar.Serialize(ref _id);
	
			// Half-precision storage keeps only about three significant digits; between 512 and
			// 1024, for example, values round to steps of 0.5.
			Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle x,y,angle;
			x = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle();
			y = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle();
			angle = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle();
			if (ar.IsSaving())
			{
				Vector2 pos = GetPosition();
				x = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle(pos.X);
				y = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle(pos.Y);
				angle = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfSingle(_angle);
			}
			// The order angle, x, y must match between saving and loading because the archive is
			// read sequentially.
			ar.Serialize(ref angle);
			ar.Serialize(ref x);
			ar.Serialize(ref y);
			
			if (ar.IsLoading())
			{
			
				Vector2 pos = new Vector2(x.ToSingle(), y.ToSingle());
				SetPosition(pos);
				_angle = angle.ToSingle();
			}
		}
		public virtual void PostLoad() {}

		public virtual void Dereference(Joint joint) {}

		public virtual void UpdateBodyFromObject() {} // For Sliders, Rotators

		public override void Draw(GameTime gameTime) {}
		public virtual void DrawUI() {}

		/// <summary>
		/// Does nothing for actors without a physics component.
		/// </summary>
		public void DestroyBody() {
			if( _physicsComponent != null)
			{
				_physicsComponent.DestroyBody();
			}
		}
	}
}
