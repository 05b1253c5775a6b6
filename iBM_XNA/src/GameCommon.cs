/*
 * Holds a float rectangle type and the resource manager that loads and keeps the game's textures,
 * bitmap fonts and shared UI skin. ResourceManager keeps one Texture2D slot per ETextures value,
 * and every load goes through CacheTexture. CacheTexture fills a slot only when it is empty and
 * bumps the game's load-progress counter. EnsureContent creates the SpriteBatch once and then sets
 * up the fonts and common assets. InitMainMenu, InitLoadingSplashScreen and InitEnvironment add
 * more sets on demand, and ReleaseTexture empties slots so a later CacheTexture loads them again.
 * Rect2 values feed the UISkin tile math and the draw calls.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace iBM_XNA {
    /// <summary>
    /// Mutable axis-aligned rectangle in floats. _origin is the minimum corner and _size the width
    /// and height, so the far corner is _origin + _size.
    /// </summary>
    public class Rect2 {
        public Vector2 _origin;
        public Vector2 _size;
        public Rect2() {
        }
        // needed for some copy function
        public Rect2(Rect2 src) {
            // Builds fresh vectors from src, so later edits to this copy leave src untouched.
            // UISkin.RenderTiles relies on this when it reshapes copies of the frame.
            _origin = new Vector2(src._origin.X, src._origin.Y);
            _size = new Vector2(src._size.X, src._size.Y);
        }
        public Rect2(float x, float y, float width, float height) {
            _origin = new Vector2(x, y);
            _size = new Vector2(width, height);
        }
        public Rect2(Vector2 origin, Vector2 size) {
            _origin = origin;
            _size = size;
        }
        public Vector2 Center() {
            // Example: origin (10,20) with size (40,10) gives (30,25).
            return _origin + _size * 0.5f;
        }
        public Rectangle GetRectangle() {
            // The int casts truncate toward zero, so (10.7, 3.2, 5.9, 5.9) becomes (10, 3, 5, 5).
            // UISkin uses this to turn tile UVs into source rectangles in texels.
            return new Rectangle((int)_origin.X, (int)_origin.Y, (int)_size.X, (int)_size.Y);
        }
        // size has to be different from 0
        /// Union with the given rect.
        /// NOTE: This function doesn't consider empty rect (size == 0).
        /// When union with an empty rect, the result is unknown.
        public void Union(ref Rect2 rect) {
            // Grows this rect in place to the bounding box of both. The far corner is saved before
            // _origin moves, because _size is measured from the old origin. Example: this
            // (0,0,10,10) with rect (5,5,10,10) keeps origin (0,0), max becomes (15,15), so size
            // is (15,15).
            Vector2 oldMax = _origin + _size;

            _origin.X = Math.Min (_origin.X, rect._origin.X);
            _origin.Y = Math.Min (_origin.Y, rect._origin.Y);

            Vector2 otherMin, otherMax;
            rect.GetMinMax(out otherMin, out otherMax);
            oldMax.X = Math.Max (oldMax.X, otherMax.X);
            oldMax.Y = Math.Max (oldMax.Y, otherMax.Y);
            
            _size = oldMax - _origin;
        }
        public void GetMinMax(out Vector2 min, out Vector2 max) {
            min = _origin;
            max = _origin + _size;
        }
    }
    /// <summary>
    /// One instance is handed to UI code so it can reach the game, its render utilities, the skin
    /// and the loaded textures.
    /// </summary>
    public class ResourceManager {
        public UISkin _skin;
        public Game1 _game;
        public SpriteBatch _spriteBatch;
        /// <summary>
        /// Passed as the transform matrix to SpriteBatch.Begin in DrawString.
        /// </summary>
        public Matrix _viewProjection;

        public SpriteFont _font;
        public Font _fontSmall;
        public Font _fontDigital;
        public Font _fontMediumNoOutline;
        public Font _fontLarge;
        public Font _fontDefaultText;

        public Texture2D[] _textures;
        // allocate the total number of textures
        public ResourceManager(Game1 game) {
            _game = game;
            // All slots start null, which CacheTexture treats as not loaded.
            _textures = new Texture2D[(int)ETextures.kNumTextures];
        }
        public void EnsureContent() {
            // Only the SpriteBatch is made once. InitFonts and InitCommon run on every call,
            // rebuilding the fonts and the skin as new objects, while textures already in their
            // slots are not loaded again.
            if (_spriteBatch == null)
            {
                _spriteBatch = new SpriteBatch(_game.GraphicsDevice);
            }
            InitFonts();
            InitCommon();
        }
        public Texture2D GetTexture(ETextures texIndex) {
            return _textures[(int)texIndex];
        }
        public Vector2 GetTextureSize(ETextures texIndex) {
            Texture2D texture = _textures[(int)texIndex];
            if (texture != null)
            {
                return new Vector2(_textures[(int)texIndex].Width, _textures[(int)texIndex].Height); 
            }
            // An empty slot yields (1,1) rather than a zero size.
            return new Vector2(1,1);
        }

        private ETextures CacheTexture(ETextures texIndex, String fileName, bool bUnmultipliedAlpha, bool bHighRange) {
            // Loads through the game's ContentManager only when the slot is null. Repeated calls
            // for the same slot keep the first texture, even when fileName differs.
            Texture2D texture = _textures[(int)texIndex];
            if (texture == null) {
                _textures[(int)texIndex] = _game.Content.Load<Texture2D>(fileName);
            }
            texture = _textures[(int)texIndex];
            // Counted on every call, including calls that find the slot already filled, so it
            // counts requests rather than actual loads.
            _game._contentLoadProgress++;
            return texIndex;
        }

        private void ReleaseTexture(ETextures texIndex) {
            if (_textures[(int)texIndex] != null)
            {
                // Only clears the slot, so the next CacheTexture for this index calls Content.Load
                // again.
                _textures[(int)texIndex] = null;
            }
        }
        public ETextures CacheTexture(ETextures texIndex, String fileName) {
            return CacheTexture(texIndex, fileName, false, false);
        }
        public Font CreateFont(String fileName, ETextures index) {
            // The page texture is loaded from "<fileName>_00" into the given slot, and the glyph
            // file is read from "Content/<fileName>.fnt". The font keeps the slot index, not the
            // Texture2D itself.
            CacheTexture(index, fileName + "_00");

            Font font = new Font(_game);
            font.ParseStreamFont("Content/" + fileName + ".fnt");
            font._texture = (int)index;
            return font;
        }
        /// <summary>
        /// Each font gets its own texture slot. _fontDefaultText ends up as the same object as
        /// _fontMediumNoOutline, so a change to one shows in the other.
        /// </summary>
        private void InitFonts() {
            _fontDigital = CreateFont("fonts/digital_22", ETextures.FontDigital);
            _fontDigital._spacing = 2;
            
            _fontMediumNoOutline = CreateFont("fonts/arialrd_22_no", ETextures.FontArialRd22Bold);
            _fontMediumNoOutline._spacing = 1;

            _fontLarge = CreateFont("fonts/Ravie22", ETextures.FontVerdana30);
            _fontLarge._spacing = 2;

            // default text font
            _fontDefaultText = _fontMediumNoOutline;
        }

        /// <summary>
        /// Adds the menu and island-selection textures. Slots that are already loaded stay as they
        /// are, so a repeat call only adds progress increments.
        /// </summary>
        public void InitMainMenu() {
            CacheTexture(ETextures.UIBack, "ui/UI_BackHorizontal");
            CacheTexture(ETextures.LevelCarte, "ui/LevelCarte");

            CacheTexture(ETextures.Islands, "ui/Islands");
            CacheTexture(ETextures.UIIslandCadre, "ui/UI_I_Cadre");
            CacheTexture(ETextures.UI_I_Moshitozor, "ui/UI_I_Moshitozor");
            CacheTexture(ETextures.UIIslandBG, "ui/UI_I_BG");
            CacheTexture(ETextures.UIIslandShots, "ui/UI_I_Shots_ipad");
            CacheTexture(ETextures.UILogo, "ui/UI_Logo_ipad");
            CacheTexture(ETextures.Map, "ui/Map_ipad");
            CacheTexture(ETextures.MapPastilles, "ui/MapPastilles");

            CacheTexture(ETextures.UIIslandScrollBG, "ui/UI_IslandBG_wp7");
            CacheTexture(ETextures.UIScrollbar, "ui/UI_scrollbar");
        }
        /// <summary>
        /// Called from InitCommon after the skin is built, loading the shared particle and star
        /// sprites.
        /// </summary>
        private void InitParticles() {
			CacheTexture(ETextures.ParticleCloudOpaque,             "cmn/ParticleOpaqueCloud");
			CacheTexture(ETextures.ParticleCloudExplosion,          "cmn/ParticleCloudExplosion");
			CacheTexture(ETextures.ParticleSleep,          "cmn/Z");
            CacheTexture(ETextures.Star1,                   "cmn/Star01");
            CacheTexture(ETextures.Star2,                   "cmn/Star02");
			CacheTexture(ETextures.ParticleDrop,                "cmn/ParticleDrop");
			CacheTexture(ETextures.Confettis,                "cmn/Confettis");
			CacheTexture(ETextures.ParticleStar,                "cmn/ParticleStar");
        }
        private void InitCommon() {

            // A new skin is built on each call. The 256x512 size is recorded for the toolbar
            // texture that both the background and button tile sets index into.
            _skin = new UISkin();
            _skin._textureSize = new Vector2(256, 512);
            // Both the background and the buttons come from the UI_IG_Toolbar texture.
            _skin._bgTexture = (int)ETextures.UI_IG_Toolbar;
            _skin._buttonTexture = (int)ETextures.UI_IG_Toolbar;

            // Three rows of 18 texels with 28-texel columns, so each 3x3 tile set spans 84x54
            // texels.
            float[] h = new float[3]{ 18.0f, 18.0f, 18.0f};

            // Background tiles start at y=108 and normal buttons at y=0. Focused and highlighted
            // buttons share the block at y=54, so those two states look alike. The skin stores
            // only slot indices, which is why the toolbar texture can be cached further down this
            // method.
            UISkin.InitTilesUvs(_skin._bgTiles, new Vector2(0, 108.0f), 28.0f, h);
            UISkin.InitTilesUvs(_skin._buttonTiles, new Vector2(0, 0.0f), 28.0f, h);
            UISkin.InitTilesUvs(_skin._buttonFocusedTiles, new Vector2(0, 54.0f), 28.0f, h);
            UISkin.InitTilesUvs(_skin._buttonHighlightedTiles, new Vector2(0, 54.0f), 28.0f, h);

			InitParticles();

			CacheTexture(ETextures.Circle,         	"cmn/Circle");
			CacheTexture(ETextures.Balloon,				"cmn/Balloon");
			CacheTexture(ETextures.Bar,					"cmn/Bar_ipad");
			CacheTexture(ETextures.Bar_Fence,					"cmn/Bar_Fence");
			CacheTexture(ETextures.Rope,				"cmn/Rope_ipad");
			CacheTexture(ETextures.Bonus,				"cmn/Bonus");
			CacheTexture(ETextures.Wheel,				"cmn/Wheel");
			CacheTexture(ETextures.Cog,					"cmn/Cog");
			CacheTexture(ETextures.Goal,				"cmn/Goal");
			CacheTexture(ETextures.Bomb,				"cmn/Bomb_ipad");
			CacheTexture(ETextures.Sign,				"cmn/Sign");
			CacheTexture(ETextures.Cadran,				"cmn/Cadran");
			CacheTexture(ETextures.JointLarge,			"cmn/JointLarge");
			CacheTexture(ETextures.Joint,				"cmn/Joint");
			CacheTexture(ETextures.Lens,				"cmn/Lens");
			CacheTexture(ETextures.SignBackground,		"cmn/SignBackground");

            CacheTexture(ETextures.UIStart,      "ui/UI_Start");
			CacheTexture(ETextures.SideBar,		"ui/SideBar");
			CacheTexture(ETextures.UIWin,		"ui/UI_Win01");
            CacheTexture(ETextures.Medals,          "ui/Medals");
			CacheTexture(ETextures.UI_IG_Toolbar,		"ui/UI_IG_Toolbar_ipad");
			CacheTexture(ETextures.UILevelMenu,		"ui/UI_MenuLevel");
			CacheTexture(ETextures.UICancelOk,		"ui/UI_CancelOK");
			CacheTexture(ETextures.UITutorial,		"ui/UI_Tutorial");
			CacheTexture(ETextures.BackMenuButton,		"ui/BackMenuButton");
			CacheTexture(ETextures.Hud_PanelsInventoryTop,		"ui/Hud_PanelsInventoryTop");
			CacheTexture(ETextures.Items_Explosive,		"ui/Items_Explosive");
			CacheTexture(ETextures.Items_Balloon,		"ui/Items_Balloon");
			CacheTexture(ETextures.Items_Wheel,		"ui/Items_Wheel");
			CacheTexture(ETextures.Items_Rope,		"ui/Items_Rope");
			CacheTexture(ETextures.Items_Gear,		"ui/Items_Gear");
			CacheTexture(ETextures.Items_Diamond,		"ui/Items_Diamond");
			CacheTexture(ETextures.MainMenu,		"ui/MainMenu");
			CacheTexture(ETextures.UI,		"ui/UI");
			CacheTexture(ETextures.Button,		"ui/Button");
			CacheTexture(ETextures.BG2,		"ui/BG2");
			CacheTexture(ETextures.BlastMokiLoading,		"ui/Loading");
			CacheTexture(ETextures.Mokis_HD3,		"cmn/Mokis_HD3");
			CacheTexture(ETextures.Pixel,		"cmn/Pixel");
			CacheTexture(ETextures.Fx,		"cmn/Fx");
			CacheTexture(ETextures.CrayonHole,		"cmn/CrayonHole");
			CacheTexture(ETextures.CrayonAnchor_rect,		"cmn/CrayonAnchor_rect");
			CacheTexture(ETextures.CrayonBrick_red_11,		"cmn/CrayonBrick_red_11");
			CacheTexture(ETextures.StarCircle,		"ui/StarCircle");
			CacheTexture(ETextures.Achievement_DefaultPicture,		"ui/Achievement_DefaultPicture");
			CacheTexture(ETextures.HeightShape,		"cmn/HeightShape");
        }
        public void InitLoadingSplashScreen() {
            // Paired with ReleaseLoadingSplashScreen, which empties this slot again.
            CacheTexture(ETextures.UISplashMS, "ui/MGS_WP7_Horiz_Still");
        }
        public void ReleaseLoadingSplashScreen() {
            ReleaseTexture(ETextures.UISplashMS);
        }
        /// <summary>
        /// Swaps environment art. Six shared environment slots are emptied first so the switch can
        /// refill them with this environment's files; without that, CacheTexture would keep the
        /// previous environment's textures. Slots outside that set keep whatever was loaded before,
        /// such as ENV5_Sky, ENV6_Sky, the particle slots and the special pet slots.
        /// </summary>
        public void InitEnvironment(EEnv env) {
            // all the env may need
            ReleaseTexture(ETextures.ENVCountry_BG);
            ReleaseTexture(ETextures.ENV_Ground);
            ReleaseTexture(ETextures.ENV4_Sky);
            ReleaseTexture(ETextures.ENV1_Sky);
            ReleaseTexture(ETextures.kTextureEnv_First);
            ReleaseTexture(ETextures.ENV_Props2);

            // The pet textures are requested for every environment; after the first call their
            // slots are already filled.
            CacheTexture(ETextures.RedPet, "moki/Perso_exp");
			CacheTexture(ETextures.YoungPet, "moki/Perso_exp4");
			CacheTexture(ETextures.PinkPet, "moki/Perso_exp6");
			CacheTexture(ETextures.BluePet, "moki/Perso_exp3");
			CacheTexture(ETextures.OrangePet, "moki/Perso_exp5");
			CacheTexture(ETextures.SPPet, "moki/Perso_SP");
			CacheTexture(ETextures.Mokitozor, "moki/Mokitozor");
            // Jungle, Doodle and Editor add nothing beyond the pets. Example: Snow after Country
            // reloads the ground, background and props into the emptied slots, while
            // ParticleLeaves_ENV1 from Country stays loaded.
            switch(env) {
                case EEnv.Menu:
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_MenuMain_BG_ipad", false, true);
                    CacheTexture(ETextures.ENV_Ground,"env/ENV_1_Ground");
                    CacheTexture(ETextures.kTextureEnv_First, "env/ENV_MenuMain_props");
					CacheTexture(ETextures.ParticleLeaves,         "env/ParticleLeaves", true, false);
                break;
                case EEnv.Country:
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_1_BG_wp7", false, true);
                    CacheTexture(ETextures.ENV4_Sky, "env/ENV_1_sky_ipad");
                    CacheTexture(ETextures.ENV_Ground,"env/ENV_1_Ground");
                    CacheTexture(ETextures.kTextureEnv_First, "env/ENV1_Props");
                    CacheTexture(ETextures.ENV_Props2, "env/ENV1_Tree");
					CacheTexture(ETextures.ParticleLeaves_ENV1,         "env/ParticleLeaves_Env1", true, false);
                break;
                case EEnv.Spring:
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_1_BG_wp7", false, true);
                    CacheTexture(ETextures.ENV1_Sky, "env/ENV_1_sky_ipad");
                    CacheTexture(ETextures.ENV_Ground,"env/ENV_1_Ground");
					CacheTexture(ETextures.ParticleLeaves_ENV1,         "env/ParticleLeaves_Env1", true, false);
                break;
                case EEnv.Night:                                       
					CacheTexture(ETextures.ENV_Ground,"env/ENV_Night_Ground");
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_3_BG_wp7", false, true);
                    CacheTexture(ETextures.kTextureEnv_First, "env/ENV3_Props");
					CacheTexture(ETextures.ParticleCircleAdditive,                  "env/ParticleCircleAdditive");
					CacheTexture(ETextures.SkullPet,                  "moki/Perso_Skull");
					CacheTexture(ETextures.PumpkinPet,                  "moki/Perso_Pumpkin");
                break;
                case EEnv.Water:                                       
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_4_BG_wp7", false, true);
                    CacheTexture(ETextures.kTextureEnv_First, "env/ENV_Water_props");
                    CacheTexture(ETextures.ENV_Ground,"env/ENV_4_Ground");
					CacheTexture(ETextures.ParticleBulle,                  "env/ParticleBulle", true, false);
                break;
                case EEnv.Snow:                                       
                    // BG textures
					CacheTexture(ETextures.ENV_Ground,"env/ENV_Snow_Ground");
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_Snow_BG_ipad", false, true);
                    CacheTexture(ETextures.ENV5_Sky, "env/ENV_Indus_sky_ipad");

                    CacheTexture(ETextures.kTextureEnv_First, "env/ENV_Snow_props");
					CacheTexture(ETextures.ParticleSnowFlake,                  "env/ParticleSnowFlake", true, false);
				break;
                case EEnv.Indus:                                       
                    CacheTexture(ETextures.ENV_Ground, "env/ENV_1_Ground");
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_Indus_BG_ipad", false, true);
                    CacheTexture(ETextures.ENV5_Sky, "env/ENV_Indus_sky_ipad");

					CacheTexture(ETextures.ParticleAshes,         "env/ParticleAshes", true, false);
                    break;
                case EEnv.Jungle:                                       
                    break;
                case EEnv.Moshitozor:
                    // BG textures
					CacheTexture(ETextures.ENV_Ground,"env/ENV_6_Ground");
                    CacheTexture(ETextures.ENVCountry_BG, "env/ENV_6_BG_ipad", false, true);
                    CacheTexture(ETextures.kTextureEnv_First, "env/ENV_Moshitozor_props");
                    CacheTexture(ETextures.ENV6_Sky, "env/ENV_6_sky");
					CacheTexture(ETextures.ParticleCircleOpaque,                  "cmn/ParticleOpaqueCircle");
					break;
                    
                case EEnv.Doodle:                                       
                    break;
                case EEnv.Editor:                                       
                    break;
            }
        }
        public void DrawString(SpriteFont font, String text, Vector2 offset, Color color) {
            // Each call opens and closes its own batch, so it cannot run while _spriteBatch is
            // already between Begin and End. The null blend state falls back to SpriteBatch's
            // default alpha blending, with no depth test and no culling.
            _spriteBatch.Begin(
                SpriteSortMode.Texture, 
                null,
                SamplerState.LinearClamp, 
                DepthStencilState.None, 
                RasterizerState.CullNone, 
                null, 
                _viewProjection);

            _spriteBatch.DrawString(
                font,
                text,
                offset,
                color
            ) ;
            _spriteBatch.End();
        }
       
    }
}
