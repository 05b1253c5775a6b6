/*
 * Builds one leaderboard row for a cover-flow list. The constructor takes the gamer's name, rating
 * and profile picture from a leaderboard entry, falling back to a star texture when no picture is
 * available. Draw paints the background, text and picture, or only a centred title when the item
 * is a header.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;


namespace iBM_XNA
{
    /// <summary>
    /// Rows are sized by the static kItemWidth and kItemHeight constants, which Draw uses for the
    /// inner panel and the header text.
    /// </summary>
    public class LeaderboardListItem : UICoverFlowItem
    {
        public static float kItemWidth = 600;
        public static float kItemHeight = 70;

        private Texture2D picture = null;
        public string nameText;
        public string scoreText;

        /// <summary>
        /// When set, Draw shows only nameText centred in the large font, with no score or picture.
        /// </summary>
        public bool _bHeader = false;

        /// <summary>
        /// Any exception while fetching or decoding the profile picture is caught, and the star
        /// texture is used instead; a missing gamer or profile also uses it.
        /// </summary>
        public LeaderboardListItem(Game1 game, LeaderboardEntry entry)
        {
            try {
                if (entry.Gamer != null && entry.Gamer.GetProfile() != null) {

                    // The stream is disposed once the texture has been created from it.
                    using (Stream stream = entry.Gamer.GetProfile().GetGamerPicture ()) {
                        picture = Texture2D.FromStream( game.GraphicsDevice, stream);
                    }

                } else {
                    picture = game._resourceManager._textures[(int)ETextures.StarCircle];
                }    
            } catch (Exception) {
                picture = game._resourceManager._textures[(int)ETextures.StarCircle];
            }

            // An entry with no gamer gets an empty name.
            nameText = entry.Gamer != null ? entry.Gamer.Gamertag : "";
            // The rating is shown as plain text with no formatting.
            scoreText = String.Format("{0}", entry.Rating);
        }

        /// <summary>
        /// Builds a row with placeholder text and the star picture, without any leaderboard data.
        /// </summary>
        public LeaderboardListItem(Game1 game)
        {
            picture = game._resourceManager._textures[(int)ETextures.StarCircle];
            nameText = "Entry";
            scoreText = "100";
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (_bEnabled == false)
                return;

            // Flushing draws any pending batched shapes first, so this row's background layers
            // over them in the right order.
            resourceManager._game._renderUtils.Flush();
            resourceManager._game._renderUtils.DrawSolidOrientedRect(_rect, Vector2.Zero, 0.0f, Vector2.One, new Color (26, 64, 85), false, Color.Wheat);
            
            if (_bHeader == true)
            {
                // Header text is placed 4 right and 20 down from the row origin, and floored to
                // whole pixels.
                Rect2 nameRect = new Rect2((float)Math.Floor(_rect._origin.X + 4), (float)Math.Floor(_rect._origin.Y + 20), kItemWidth, 142);
                resourceManager._fontLarge.Render(nameRect, nameText, Font.Alignment.Center, Color.White, Font.Alignment.Top);

            } 
            else 
            {
                // The inner panel starts 65 px right and 1 px down, leaving a strip on the left
                // for the picture. Its width is 600 - 66 = 534 and its height 68.
                Rect2 itemRect = new Rect2(_rect);
                itemRect._origin += new Vector2(65, 1);
                itemRect._size = new Vector2(kItemWidth - 65 - 1, kItemHeight - 2);
                resourceManager._game._renderUtils.DrawSolidOrientedRect(itemRect, Vector2.Zero, 0.0f, Vector2.One, new Color(41, 101, 132), false, Color.Wheat);

                Color color = Color.White;
                Font font = resourceManager._fontMediumNoOutline;

                Rect2 textRect = new Rect2(itemRect);
                textRect._origin.X += 6;
                textRect._origin.Y += 4;
                // Six pixels of padding on each side leave 522 px for the text.
                textRect._size.X -= 6 + 6;

                Rect2 nameRect = new Rect2((float)Math.Floor(textRect._origin.X), (float)Math.Floor(textRect._origin.Y), textRect._size.X, 142);
                font.Render(nameRect, nameText, Font.Alignment.Left, color, Font.Alignment.Top);

                // The score uses the same rectangle as the name and is right-aligned, so both
                // share one line at opposite ends.
                nameRect = new Rect2((float)Math.Floor(textRect._origin.X), (float)Math.Floor(textRect._origin.Y), textRect._size.X, 142);
                font.Render(nameRect, scoreText, Font.Alignment.Right, color, Font.Alignment.Top);

                // render picture
                resourceManager._game._renderUtils.Flush();

                // The picture is drawn through the sprite batch, after flushing the render
                // utilities, so it lands on top of the panels already queued.
                resourceManager._spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                // The picture is drawn at its native size, 1 px inside the row's corner, with no
                // scaling to the strip.
                Vector2 rectOrigin = new Vector2((int)_rect._origin.X + 1, (int)_rect._origin.Y + 1);
                resourceManager._spriteBatch.Draw(picture, rectOrigin, Color.White);

                resourceManager._spriteBatch.End();
            }
        }
    }
}
