/*
 * Abstract base for a view: subclasses handle touches beginning, moving and ending at a location,
 * and draw their user interface.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Input.Touch;

namespace iBM_XNA
{
    public abstract class ViewInterface
    {
        public ViewInterface() { }

        // controller input
        public abstract void TouchesBegan(Vector2 location);
        public abstract void TouchesMoved(Vector2 location);
        public abstract void TouchesEnded(Vector2 location);

        // rendering
        public abstract void DrawUI(GameTime gameTime);
    }
}
