/*
 * Holds one level's data copied from the shared level record, along with its island and the
 * player's score, flower ratio, time and medal, and computes a level score.
 */
namespace iBM_XNA
{
    public class LevelInfo:iBM_Data.LevelData
    {
        public int _index;
        
        public IslandInfo _island;
        public float _score;
        public float _flowers;
        public float _time;
        public int _medal;

        public LevelInfo( iBM_Data.LevelData level )
        {
            this.id = level.id;
            this.name = level.name;
            this.fileName = level.fileName;
            this.bestTime = level.bestTime;
            this.notimer = level.notimer;
            this.help = level.help;
            this.bombs = level.bombs;
            this.balloons = level.balloons;
            this.ropes = level.ropes;
            this.bars = level.bars;
            this.gears = level.gears;
            this.wheels = level.wheels;
            this._medal = -1;
       }
        /// <summary>
        /// Weighs time at 200 and flowers at 100, adds 100 once flowers reach 0.999, then
        /// truncates; time 0.5 and flowers 1 give 300.
        /// </summary>
        public static int ComputeLevelScore(float time, float flowers)
        {
            float score = time * 200 + flowers * 100;
            if (flowers >= 0.999f)
            {
                score += 100;
            }

            return (int)score;
        }


    }
}
