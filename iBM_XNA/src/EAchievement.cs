/*
 * Achievement identifiers take implicit values counting from 0 in the listed order, so inserting
 * or reordering a member changes the number of every member after it.
 */
namespace iBM_XNA
{
    public enum EAchievement
	{
        REACHED_FORMULA_1_SPEED,
        REACHED_SPEED_OF_SOUND,
        REACHED_SPEED_OF_LIGHT,
        MOKILAND_FINISHED_ALL_LEVELS,
        BLOWINGLAND_FINISHED_ALL_LEVELS,
        WATERLAND_FINISHED_ALL_LEVELS,
        MOUNTAINLAND_FINISHED_ALL_LEVELS,
        INDULAND_FINISHED_ALL_LEVELS,
        MOKITOZOR_FINISHED_ALL_LEVELS,
        WATERLAND_BOSS_VICTORY,
        MOUNTAINLAND_BOSS_VICTORY,
        MOKITOZOR_BOSS_VICTORY,
        MOKILAND_GOT_ALL_GOLD_MEDALS,
        BLOWINGLAND_GOT_ALL_GOLD_MEDALS,
        WATERLAND_GOT_ALL_GOLD_MEDALS,
        MOUNTAINLAND_GOT_ALL_GOLD_MEDALS,
        INDULAND_GOT_ALL_GOLD_MEDALS,
        MOKITOZOR_GOT_ALL_GOLD_MEDALS,
        /// <summary>
        /// Last member, value 18; no Max entry counts the achievements.
        /// </summary>
        COMPLETED_IBLAST_MOKI
    }
}
