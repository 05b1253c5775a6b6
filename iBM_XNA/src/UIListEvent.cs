/*
 * Records one touch on a list: its first screen position and two flags, both false on creation.
 */
namespace iBM_XNA
{
	using Microsoft.Xna.Framework;
	
	using Microsoft.Xna.Framework.Input.Touch;
	
	public class UIListEvent
	{
		public UIListEvent()
		{
			this._bDraggedOut = false;
			this._bOnRelease = false;
		}
		
		// First touch pos on screen.
		public Vector2 _screenLocation;
		
		public bool _bDraggedOut;
		
		public bool _bOnRelease;
	}
}
