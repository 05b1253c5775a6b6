/*
 * Draws one button of the end-of-level list. The base item draws first, then pending
 * render-utility drawing is flushed, then a caption is chosen from the item's user data and
 * rendered in the large font.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    public class UIListEndLevelItem : UIList.Item
    {
        int _text;
 
         public override void Draw(ResourceManager resourceManager)
        {
            base.Draw(resourceManager);

            // Flushes the base item's batched drawing before the font renders the caption on top
            // of it.
            resourceManager._game._renderUtils.Flush();

            // _userData holds an EListEndLevelButtons value; it must be set before drawing or the unboxing
            // throws.
            int index = (int)_userData;
            // Quit gets a black caption in the item's own rect. Every other value gets a white
            // caption in a rect moved 10 units down.
            if(index == (int)EListEndLevelButtons.Quit)
            {
                resourceManager._fontLarge.Render(_rect, Strings.Quit, Font.Alignment.Center, Microsoft.Xna.Framework.Color.Black, Font.Alignment.Top);
            }
            else
            {
                Rect2 dstRect = new Rect2 (_rect._origin.X, _rect._origin.Y + 10, _rect._size.X, _rect._size.Y);

                // An index matching none of Replay, Next or Rate renders this empty string.
                string text = "";
                if(index == (int)EListEndLevelButtons.Replay)
                {
                    text = Strings.Replay;
                }
                else if(index == (int)EListEndLevelButtons.Next)
                {
                    text = Strings.Next;
                }
                else  if(index == (int)EListEndLevelButtons.Rate)
                {
                    text = Strings.Rate;
                }          

                resourceManager._fontLarge.Render (dstRect, text, Font.Alignment.Center, Color.White, Font.Alignment.Top);
            }
        }
    }
}
