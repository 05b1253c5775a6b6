using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    /// <summary>
    /// Values are implicit from RedPet = 0; inserting an entry renumbers everything after it,
    /// including the environment range and kNumTextures.
    /// </summary>
    public enum ETextures : int
    {	
        RedPet = 0,				// from resource.h
        YoungPet,				// from resource.h
        PinkPet,				// from resource.h
        BluePet,				// from resource.h
        OrangePet,				// from resource.h
        SPPet,					// from resource.h
        SkullPet,				// from resource.h
        PumpkinPet,				// from resource.h
        MonkeyM,				// from resource.h
        MonkeyF,				// from resource.h
        Mokitozor,
        Joint,					// from resource.h
        JointLarge,				// from resource.h
        Bomb,					// from resource.h
        Bar,					// from resource.h
        Bar_Fence,				// from resource.h
        Rope,					// from resource.h
        Cadran,
        Goal,					// from resource.h
        Balloon,
        Rocket,					// from resource.h
        Mine,
        Cog,
        Wheel,
        Circle,					// from resource.h
        CircleBorder,			// from resource.h
        Lens,					// from resource.h
            Sign,					// from resource.h
        SignTuto,				// from resource.h
        Bonus,					// from resource.h
        Bonus_Doodle,			// from resource.h
        LevelCarte,				// from resource.h
        Medals,					// from resource.h
        Islands,
        Splash,
        TheEnd,
        Purchase,
        Map,
        MapPastilles,
        UISplashMS,			// from resource.h
        UISplashTelnedex,	// from resource.h
        UIStart,
        UIBack,
        UICancelOk,			// from resource.h
        UIIslandBG,
        UIIslandCadre,			// from resource.h
        UIIslandShots,			// from resource.h
        UI_I_Moshitozor,			// from resource.h
        UIScrollbar,			// from resource.h
        UIIslandScrollBG,		// from resource.h
        UILevelMenu,
        UIMenuBG,
        UIPaperBG,
        UI_IG_Toolbar,
        UIEditorItems,
        UIWin,					// from resource.h
        UILogo,					// from resource.h
        UIEnableSound,			// from resource.h
        UITransformButtons,
        UIToolbarButtons,		// from resource.h
        UIWheel,				// from resource.h
        UIGalnevia,
        UIRatingStars,			// from resource.h
        UIShare,				// from resource.h
        UIShareBG,
        UIShareSkin,
        UITutorial,
        TelnedexElements,		
        ParticleCloudOpaque,
        ParticleCircleOpaque,
        ParticleCircleAdditive,
        ParticleCloudExplosion,
        ParticleAshes,
        ParticleLeaves,
        ParticleLeaves_ENV1,
        ParticleStar,
        ParticleDrop,
        ParticleBulle,
        Confettis,
        Star1,
        Star2,
        ParticleSnowFlake,
        ParticleSleep,

        SignBackground,
        SlideBar,
        SideBar,

        FontArial20,
        FontVerdana20,
        FontVerdana30,
        FontRavieXL,
        FontDigital,
        FontArialRd20,
        FontArialRd22Bold,
        FontArialBlack18,

        /// <summary>
        /// kTextureEnv_First takes the next value and ENV_Props reuses it, so both name the same
        /// texture and the environment textures stay contiguous from here.
        /// </summary>
        kTextureEnv_First,
        ENV_Props	= kTextureEnv_First,
        ENV_Props2,

        ENVCountry_BG,
        ENVDoodle_BG,
        ENVMenu_BG,
        ENV1_Sky,
        ENV4_Sky,
        ENV5_Sky,
        ENV6_Sky,
        ENV_Ground,
        /// <summary>
        /// kTextureEnv_Last is one past ENV_Ground, so the environment range runs from First
        /// inclusive to Last exclusive.
        /// </summary>
        kTextureEnv_Last,
        BackMenuButton,
        Hud_PanelsInventoryTop,
        Items_Explosive,
        Items_Balloon,
        Items_Wheel,
        Items_Rope,
        Items_Gear,
        Items_Diamond,
        MainMenu,
        UI,
        Button,
        BG2,
        BlastMokiLoading,
        Mokis_HD3,
        Pixel,
        Fx,
        CrayonHole,
        CrayonAnchor_rect,
        CrayonBrick_red_11,
        BalloonHook,
        UIIslands,
        UIIsland_0,
        BallMain,
        StarCircle,
        Achievement_DefaultPicture,
        HeightShape,
        /// <summary>
        /// kNumTextures is one above the last entry, so an array sized by it also has a slot for
        /// the kTextureEnv_Last sentinel.
        /// </summary>
        kNumTextures
    };
}
