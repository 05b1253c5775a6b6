using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#if PROFILE
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Tasks;
#endif
namespace iBM_XNA
{
  public class ToolbarGameItem : UIList.Item
    {
        float kButtonWidth = 180;
        public string _text;
        public int _index;

        public override void Draw( ResourceManager resourceManager )
        {
            UIToolbarGame owner = ( UIToolbarGame )_owner;

            Vector2 pos             = _rect.Center();

            Rect2 rect              = new Rect2( _rect );

            if( _index == 0 )
            {
                // title
                base.Draw( resourceManager );
            }
            else
            {
                bool bIsHighlighted = false;

                float highlightTime = owner._highlightTime;
                if( owner._highlightedItem == this )
                    bIsHighlighted = true;



                _rect = new Rect2( -kButtonWidth * 0.5f, -16, kButtonWidth, 48 );
                _rect._origin += pos;

                int scaleIndex = Math.Min( _index, 2 );
                float scale = owner._scale[scaleIndex];

                if( ((UIList)_owner)._selectedItem == this )
                {
                    UISkin.RenderTiles( _rect, owner._skin._buttonFocusedTiles, owner._skin._buttonTexture, resourceManager );
                }
                else if( bIsHighlighted == true && highlightTime < 0.15f )
                {
                    UISkin.RenderTiles( _rect, owner._skin._buttonHighlightedTiles, owner._skin._buttonTexture, resourceManager );
                }
                else
                {
                    UISkin.RenderTiles( _rect, owner._skin._buttonTiles, owner._skin._buttonTexture, resourceManager );
                }

                resourceManager._fontLarge.Render( _rect, _text, Font.Alignment.Center, Color.White, Font.Alignment.Center );
            }

            _rect       =   rect;
        }
    }
}
