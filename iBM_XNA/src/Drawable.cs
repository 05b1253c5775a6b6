/*
 * Abstract base for renderable items: subclasses must implement Render, both destroy hooks do
 * nothing unless overridden, and the parent link and flags are public fields.
 */
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    public abstract class Drawable
    {
        public Drawable _parent;
        public int _renderPriority;
        public bool _bIsVisible;
        public bool _bIsMasked;
        public bool _bIsTranslucent;
        public bool _bIsUserCreated;

        public abstract void Render();
        public virtual void BeginDestroy() { }
        public virtual void FinishDestroy() { }
    }
}
