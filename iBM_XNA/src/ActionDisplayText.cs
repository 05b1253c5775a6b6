/*
 * Draws a tutorial-style message box for a scripted action: a fixed panel texture at the action's
 * rectangle, an optional icon picked from an atlas by _id, and localized text fitted into the
 * space beside it. All of its work happens in the Render override, which ActionGroup calls; it
 * adds no per-tick logic.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace iBM_XNA
{
    class ActionDisplayText : ActionScript
    {
        public Game1 _game;
        public String _text;
        public Rect2 _rect;
        public int _id;

        public ActionDisplayText(Game1 game, ActionGroup group)
            : base(group)
        {
            _game = game;
            // Minus one means no icon, so Render skips the icon and starts the text near the
            // panel's left edge.
            _id = -1;
        }

        public ActionDisplayText(Game1 game, ActionGroup group, String text, Rect2 rect, int id)
            : base(group)
        {
            _game = game;
            _text = text;
            _rect = rect;
            _id = id;
        }


        public override void Render()
        {
            Color textColor = new Color(86, 59, 6);

            Rect2 rectBG = new Rect2(_rect._origin.X, _rect._origin.Y, 256, 128);
            Rect2 sourceBG = new Rect2(0, 0, 256, 128);
            _game._renderUtils.DrawTextureRect(rectBG, ETextures.UITutorial, sourceBG.GetRectangle(), Color.White);

            Rect2 textRect;

            if (_id != -1)
            {
                Rect2 rect = new Rect2(_rect._origin.X + 10, _rect._origin.Y + 13, 40, 40);
                // Icons sit in a two-column grid of 40x40 cells starting at (320, 176); _id 3
                // gives column 1, row 1, so source (360, 216).
                Rect2 source = new Rect2(320 + (40 * (_id % 2)), 176 + (40 * (_id / 2)), 40, 40);
                _game._renderUtils.DrawTextureRect(rect, ETextures.kTextureEnv_First, source.GetRectangle(), Color.White);

                // With an icon the text starts 50 in and is 194 wide; without one it starts 8 in
                // and is 175 wide.
                textRect = new Rect2(_rect._origin.X + 50, _rect._origin.Y + 8, 194, 78);
            }
            else
                textRect = new Rect2(_rect._origin.X + 8, _rect._origin.Y + 8, 175, 78);

            // _text is a resource key, not display text; the shown string comes from the Strings
            // resources.
            String text = Strings.ResourceManager.GetString(_text);
            Font font = _game._resourceManager._fontDefaultText;

            font.Render(textRect, text, Font.Alignment.Center, textColor, Font.Alignment.Top);
        }
    }
}
