/*
 * Draws one level tile in a list: the level's preview image, the tile frame, the level name and,
 * when set, a medal. Positions are laid out for a 120 by 200 tile and scaled to the item's actual
 * rect.
 */
namespace iBM_XNA
{
	using System;
	using Microsoft.Xna.Framework;
	
	using Microsoft.Xna.Framework.Graphics;
	
	using Microsoft.Xna.Framework.Input.Touch;
	
	public class UIListLevelItem : iBM_XNA.UIList.Item
	{
		public UIListLevelItem()
		{
		}
		
		public override void Draw(ResourceManager resourceManager)
		{
			// Drawing queued shapes first keeps earlier geometry beneath this tile.
			resourceManager._game._renderUtils.Flush();
			Rectangle srcUVs = new Rectangle(this._uvs.X, this._uvs.Y, this._uvs.Width, this._uvs.Height);
			// Medal values above 3 are clamped to 3, and a negative value skips the medal.
			int bestMedal = System.Math.Min(3, _medal);
			// A 240 by 400 rect gives scale (2, 2), placing the preview 20 right and 56 down at
			// 192 by 192.
			Vector2 scale = new Vector2(_rect._size.X / kItemWidth, _rect._size.Y / kItemHeight);
			Rect2 previewRect = new Rect2(_rect._origin.X + (10f * scale.X), _rect._origin.Y + (28f * scale.Y), 96f * scale.X, 96.0f * scale.Y);
			resourceManager._game._renderUtils.DrawTextureRect(previewRect, ((iBM_XNA.ETextures)this._texture), this._uvs, Color.White);
			this._uvs = srcUVs;
			Rectangle src = new Rectangle(288, 0, 120, 200);
			Color msgColor = Color.White;
			resourceManager._game._renderUtils.DrawTextureRect(_rect, iBM_XNA.ETextures.UILevelMenu, src, Color.White);
			iBM_XNA.Font boardFont = resourceManager._fontMediumNoOutline;
			Rect2 titleRect = new Rect2(((float)(Math.Floor(_rect._origin.X))), ((float)(Math.Floor((_rect._origin.Y + 142.0f*scale.Y))))
						, (scale.X*iBM_XNA.UIListLevelItem.kItemWidth), 142.0f);
			boardFont.Render(titleRect, _levelName, iBM_XNA.Font.Alignment.Center, msgColor, iBM_XNA.Font.Alignment.Top);
			
			if (bestMedal >= 0)
			{
				Vector2 medalLoc = new Vector2(_rect._origin.X + (95f * scale.X), _rect._origin.Y + (35f*scale.Y));
				float width = 0x2a;
				float height = 0x40;
				// The medal rect is centred on its own origin, so it is placed and scaled around
				// medalLoc.
				Rect2 rect = new Rect2(((float)-0.5 * width), ((float)-0.5 * height), width, height);
				resourceManager._game.RenderMedal(bestMedal, rect, medalLoc, 0f, scale);
			}
		}
		
		public static float kItemWidth = 120f;
		
		public static float kItemHeight = 200f;
		
		public int _index;
		
		public int _medal;
		
		public bool _bUnlocked;
		
		public iBM_XNA.LevelInfo _level;
		
		public string _levelName;
		
		public string _authorName;
		
		public string _numDownloads;
	}
}
