/*
 * Entry point that creates the game, runs it, then disposes it afterward.
 */
namespace iBM_XNA
{
    public static class Program
    {
        static void Main()
        {
            using (var game = new Game1())
                game.Run();
        }
    }
}
