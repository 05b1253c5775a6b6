/*
 * One island card in the island list, drawn twice: upright, and as a vertically flipped reflection
 * below it with a strip stretched over it. The focused card in the owning UIListIsland rises by
 * the list's jump height while its reflection drops by the same amount. A card is an atlas
 * screenshot inside a frame, plus a lock while levels remain to unlock and a medal when one is
 * set; index 5 uses one dedicated image instead.
 */
using System;
using System.Collections.Generic;using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    public class UIListIslandItem : UIList.Item
    {
        public static float kItemWidth = 184.0f;
        public static float kItemHeight = 120.0f;
        Game1 _game;
        public int _medal;
        public int _numLevelsToUnlock;
        public int _index;
        public String _name;
        public String _info;
        public bool _bBonus;
        public bool _bNeverShow;

        public UIListIslandItem(Game1 game)
        {
            _game = game;
            // Minus one means no medal; RenderCard draws one only when _medal is zero or more.
            _medal = -1;
            _bBonus = false;
            _bNeverShow = false;
        }

        private void RenderCard(Vector2 translate, ResourceManager resourceManager, bool bMirror)
        {
            // Cards lying entirely off the screen horizontally are skipped.
            if (_rect._origin.X> _game.width || _rect._origin.X + _rect._size.X < 0)
                return;
            Vector2 center = _rect.Center();
            

            Rect2 rect;
            if (_index == 5)
            {
                rect = new Rect2(_rect);
                // Subtracting the card's center and adding translate makes translate the drawn
                // center; every piece below is placed the same way.
                rect._origin += translate - center;

                // A remaining-level count above zero picks the locked image, 192x112 from y 144,
                // instead of the unlocked 192x144 one.
                if (_numLevelsToUnlock > 0)
                {
                    Rectangle source = new Rectangle(32, 144, 192, 112);
                    resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UI_I_Moshitozor, source, Color.White);
                }
                else
                {
                    Rectangle source = new Rectangle(32, 0, 192, 144);
                    resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UI_I_Moshitozor, source, Color.White);
                }

                return;
            }

            int index = _index < 6 ? _index : 5;
            
            // The atlas holds 280x188 cells in 3 columns and 2 rows; index 4 gives column 1 and
            // row 1, so source (280, 188). Indexes above 5 reuse cell 5.
            Rectangle shotSource = new Rectangle((index % 3) * 140 * 2, ((index / 3) % 2) * 94 * 2, 280, 188);

            // Offsets and sizes below are in a card's 184x120 design space and scale with the
            // item's actual size.
            Vector2 scale = new Vector2(_rect._size.X / UIListIslandItem.kItemWidth, _rect._size.Y / UIListIslandItem.kItemHeight);

            Rect2 shotRect;
            shotRect = new Rect2(_rect._origin.X + 23 * scale.X - center.X, _rect._origin.Y + 12 * scale.Y - center.Y, 142 * scale.X, 96 * scale.Y);
            shotRect._origin += translate;

            if (bMirror)
            {
                // Starting at the bottom edge with a negative height makes the source run upward,
                // which flips the reflection.
                shotSource.Y += shotSource.Height;
                shotSource.Height *= -1;
            }

            resourceManager._game._renderUtils.DrawTextureRect(shotRect, ETextures.UIIslandShots, shotSource, Color.White);

            Rectangle frameSource = new Rectangle(0, 0, 184, 120);
            Color kColor1 = Color.White;
            Color kColor2 = Color.Black;

            rect = new Rect2(_rect);
            rect._origin += translate - center;

            resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UIIslandCadre, frameSource, kColor1);

            if (_numLevelsToUnlock > 0)
            {
                Rectangle lockSource = new Rectangle(186, 0, 70, 55);
                Vector2 lockPos = new Vector2(_rect._origin.X + 54 * scale.X, _rect._origin.Y + 32 * scale.Y);
                lockPos -= center;
                Rect2 lockRect = new Rect2(lockPos.X, lockPos.Y, 74 * scale.X, 56 * scale.Y);
                lockRect._origin += translate;
                resourceManager._game._renderUtils.DrawTextureRect(lockRect, ETextures.UIIslandCadre, lockSource, Color.White);
            }

            // The medal appears only on the upright card, never on the reflection.
            if (!bMirror && _medal >= 0)
            {
                Vector2 medalPos = new Vector2(_rect._origin.X + 140 * scale.X, _rect._origin.Y - 4 * scale.Y);
                medalPos -= center;
                Rect2 medalRect = new Rect2(medalPos.X, medalPos.Y, 42 * scale.X, 64 * scale.Y);
                medalRect._origin += translate;
                _game.RenderMedal(_medal, medalRect, Vector2.Zero, 0, Vector2.One);
            }
        }
        public override void Draw(ResourceManager resourceManager)
        {
            _texture = (int)ETextures.UIIslands;

            // Only the focused item uses the jump height; every other item gets zero.
            float jumpHeight = ((UIListIsland)_owner)._focusedItem == this ? ((UIListIsland)_owner)._jumpHeight : 0.0f;

            Vector2 center = _rect.Center();
            Vector2 pos = new Vector2(center.X, center.Y - jumpHeight);
            
            RenderCard(pos, resourceManager, false );

            // The reflection sits just below the card, overlapping it by 3, and moves down as the
            // card moves up; with height 120 and jump 10, the card's center is 10 above the item's
            // and the reflection's is 127 below it.
            pos = new Vector2(center.X, center.Y + _rect._size.Y - 3 + jumpHeight);


            RenderCard(pos, resourceManager, true);

            Rectangle stripSource = new Rectangle(8, 120, 16, 120);

            // The strip covers the reflected card's rectangle, extended by one pixel above and
            // below.
            Rect2 stripRect = new Rect2(_rect);
            stripRect._origin += pos - center;
            stripRect._origin.Y -= 1;
            stripRect._size.Y += 2;
            resourceManager._game._renderUtils.DrawTextureRect(stripRect, ETextures.UIIslandCadre, stripSource, Color.White);
        }
    }
}
