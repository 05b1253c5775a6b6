namespace iBM_XNA
{
    // The idea is that every actor in the game has a member called : m_filterCategory
    // So if you want to say that : "I hit only with ball and chain (nothing with bomb neither bar)"
    // you can put in the filter mask of your actor m_filterMask : CollisionFilter.Chain | CollisionFilter.Ball

    public enum CollisionFilter : int
    {
        /// <summary>
        /// Each value is a single bit so they combine with |; a new group would take 32.
        /// </summary>
        Bomb = 2,
        Ball = 4,
        Chain = 8,
        Bar = 16,
    }
}
