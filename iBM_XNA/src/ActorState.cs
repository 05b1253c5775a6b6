/*
 * Plain snapshot of an actor's id, position, angle and scale, defaulting to the origin and unit
 * scale.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
	public class ActorState
	{
		public Vector2 _pos;
		public Vector2 _scale;
		public Vector2 _extent;
		public float _angle;
		public ushort _id;
		public bool _bValid;
		public ActorState(){
			_pos = new Vector2(0,0);
			_scale = new Vector2(1,1);
		}
	}
}
