/*
 * Draws one button of the options menu. It uses focused tiles when its owning UIList has it
 * selected, normal tiles otherwise, and adds a centred label chosen from the option stored in
 * `_userData`.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Phone.Tasks;
using Box2D.XNA;
using iBM_Data;

namespace iBM_XNA
{
    public class OptionsItem : UIList.Item
    {
        public override void Draw(ResourceManager resourceManager)
        {
            Rect2 rect = new Rect2(_rect._origin.X, _rect._origin.Y, _rect._size.X, _rect._size.Y);
            if (((UIList)_owner)._selectedItem == this)
            {
                UISkin.RenderTiles(_rect, resourceManager._skin._buttonFocusedTiles, resourceManager._skin._buttonTexture, resourceManager);
            }
            else
            {
                UISkin.RenderTiles(_rect, resourceManager._skin._buttonTiles, resourceManager._skin._buttonTexture, resourceManager);
            }

            String text;
            // The sound label names the action a tap would take: with audio enabled it reads
            // "Sound Off", matching the toggle in UIOptions.OnItemSelected.
            EOptions opt = (EOptions)_userData;
            switch (opt)
            {
                case EOptions.SoundSwitch:
                    if (AudioDevice.IsEnable())
                    {
                        text = Strings.ResourceManager.GetString("Sound Off");
                    }
                    else
                    {
                        text = Strings.ResourceManager.GetString("Sound On");
                    }
                    break;
                case EOptions.Credits:
                    text = Strings.ResourceManager.GetString("Credits");
                    break;
                // Any other option shows an empty label.
                default:
                    text = "";
                    break;
            }

            resourceManager._fontLarge.Render(rect, text, Font.Alignment.Center,
                            new Color(255, 255, 255),
                            Font.Alignment.Center);
        }

        int _text;
    }
} // namespace
