namespace iBM_XNA
{
	public  class Inventory
	{
		public Inventory ()
		{
			// One count per item kind, all starting at zero so a new inventory is empty.
			_numItems = new int [(int)EItemInventory.NUM];
			for(int i=0;i<(int)EItemInventory.NUM;i++)
				_numItems[i] = 0;

		}
		public bool IsEmpty()
		{
			for(int i=0;i<(int)EItemInventory.NUM;i++)
			{
				if(_numItems[i] != 0)
					return false;
			}
			return true;
		}
		public int[] _numItems;
		public static Archive operator &(Archive ar, Inventory v)
		{
			// Archives before VER_MINE hold only these seven counts in this order; any other
			// kinds keep their current value.
			if(ar.Ver() < Level.VER_MINE)
			{
				ar.Serialize(ref v._numItems[(int)EItemInventory.Bomb]);
				ar.Serialize(ref v._numItems[(int)EItemInventory.Wheel]);
				ar.Serialize(ref v._numItems[(int)EItemInventory.Cog]);
				ar.Serialize(ref v._numItems[(int)EItemInventory.Bar]);
				ar.Serialize(ref v._numItems[(int)EItemInventory.Rope]);
				ar.Serialize(ref v._numItems[(int)EItemInventory.Balloon]);
				ar.Serialize(ref v._numItems[(int)EItemInventory.Shuttle]);
			}
			else
			{
				// From VER_MINE every count is stored in enum order, so adding a kind changes
				// the layout.
				for(int i=0;i<(int)EItemInventory.NUM;i++)
					ar.Serialize(ref v._numItems[i]);
			}
			
			return ar;
		}
	}
}
