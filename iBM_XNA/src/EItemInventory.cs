namespace iBM_XNA
{
    enum EItemInventory
    {
        Bomb    = 0,
        Mine    = 1,
        Bar     = 2,
        Rope    = 3,
        Balloon = 4,
        Shuttle = 5,
        Cog     = 6,
        Wheel   = 7,
        /// <summary>
        /// EListItems builds its values from LastGame (8), so keep it after the game items.
        /// </summary>
        LastGame= 8,
        Diamond = 9,
        NUM     = 10
    }
}
