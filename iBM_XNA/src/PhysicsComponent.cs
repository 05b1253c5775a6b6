/*
 * Links an actor to an optional Box2D body while keeping its own position and angle in game units.
 * SetTransform updates that copy and, when a body exists, pushes it to the body scaled to physics
 * units. UpdateFromBody pulls the body's pose back and rescales it. DestroyBody clears the body's
 * user data, removes it from the shared world and drops the reference.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace iBM_XNA {
	public class PhysicsComponent : ActorComponent 
	{
		protected Transform _xf;	/// the body origin transform
	
		// Member functions
		public PhysicsComponent()
		{
			_xf = new Transform();
		}
		public Body _body;
		public virtual void  Dereference(Joint joint) {}
		public virtual void  UpdateBodyFromObject() {} // For Sliders, Rotators
		public virtual void DestroyBody()
		{
			// Returning early makes repeated calls harmless once the body is gone.
			if (_body == null)
				return;
			_body.SetUserData(null);
			Physics.GetInstance()._world.DestroyBody(_body);
			_body = null;
		}
		public virtual void BeginDestroy()
		{
		}

		public virtual void SetTransform(Vector2 center, float angle)
		{
			_xf._angle = angle;
			_xf._position = center;
			
			if (_body != null)
			{
				_body.SetTransform(Physics.world2PhyScale * (center), angle);
			}
		}
		public virtual Vector2 GetPosition()
		{
			return _xf._position;
		}
		public float GetAngle()
		{
			return _xf._angle;
		}

		public void UpdateFromBody()
		{
			if (_body == null) return;
			
			_xf._angle = _body.GetAngle();
			Vector2 center = _body.GetPosition();
			// Converts back to game units, the inverse of world2PhyScale in SetTransform.
			center *= Physics.phy2WorldScale;
			SetTransform(center, _xf._angle);
		}
	}
}
