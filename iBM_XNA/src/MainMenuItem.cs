/*
 * Draws one main-menu button. It temporarily replaces the item's layout rectangle with a fixed
 * 300x60 button centred on it, picks a focused, highlighted or normal skin, renders the label,
 * then restores the original rectangle.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using Box2D.XNA;

namespace iBM_XNA
{
    /// <summary>
    /// Draw casts its owner to UIMainMenu, so this item only works inside a UIMainMenu.
    /// </summary>
    public class MainMenuItem : UIList.Item
    {
        public string _text = "";
        /// <summary>
        /// Position in the menu; clamped to 2 when looking up the owner's scale table.
        /// </summary>
        public int _index = -1;

        float kButtonWidth = 300.0f;

        public override void Draw(ResourceManager resourceManager)
        {
            UIMainMenu owner = (UIMainMenu)(_owner);

            Vector2 center = _rect.Center();

            // The layout rectangle is saved so the button-sized rectangle used for drawing does
            // not change the list's layout.
            Rect2 prevRect = new Rect2(_rect);

            Boolean bIsHighlighted = false;
            float highlightTime = owner._highlightTime;
            if (owner._highlightedItem == this) {
                bIsHighlighted = true;
            }

            // draw the base button
            _rect = new Rect2(-kButtonWidth * 0.5f, -16.0f, kButtonWidth, 60.0f);
            // The button spans 300 wide, from 16 above to 44 below the original centre.
            _rect._origin += center;

            // Indices above 2 share the last scale entry; _index must not be negative here.
            int i = Math.Min(_index, (2));
            float scale = owner._scale[i];

            // Focus wins over highlight. A highlighted item shows the highlighted skin only while
            // the owner's highlight time is under 0.15, then falls back to the normal skin.
            if (((UIList)_owner)._selectedItem == this) {
                UISkin.RenderTiles(_rect, resourceManager._skin._buttonFocusedTiles, resourceManager._skin._buttonTexture, resourceManager);
            } else {
                if (bIsHighlighted == true && highlightTime < 0.15f)
                    UISkin.RenderTiles(_rect, resourceManager._skin._buttonHighlightedTiles, resourceManager._skin._buttonTexture, resourceManager);
                else
                    UISkin.RenderTiles(_rect, resourceManager._skin._buttonTiles, resourceManager._skin._buttonTexture, resourceManager);
            }

            resourceManager._fontLarge.Render(_rect, _text, Font.Alignment.Center, Color.White, Font.Alignment.Center);

            // Restored last, so layout and hit testing continue to use the list's rectangle.
            _rect = prevRect;
        }
    }
}
