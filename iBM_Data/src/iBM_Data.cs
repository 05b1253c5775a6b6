/*
 * Field-only data classes with no behaviour: a WorldData holds an array of IslandData, each of
 * which holds its own LevelData array, while PropData stands apart.
 */
namespace iBM_Data
{
	public class LevelData
	{
		public int id;
		public string name;
		public string fileName;
		public float bestTime;
		public int notimer;
		public int help;
		public int bombs;
		public int bars;
		public int ropes;
		public int gears;
		public int balloons;
		public int wheels;
	}
	
	public class IslandData
	{
		public string name;
		public int hidden;
		public int environment;
		public int color;
		public int bShowEnd;
		public string info;
		/// <summary>
		/// Neither this array nor Islands has an initialiser, so each stays null until it is
		/// assigned.
		/// </summary>
		public LevelData[] Levels;
	}
	
	public class WorldData
	{
		public IslandData[] Islands;
	}
	
	public class PropData
	{
		public int category;
		public int id;
		public int x;
		public int y;
		public int width;
		public int height;
		public int layer;
		public int page;
		public int bIsTutorialElement;
	}
}
