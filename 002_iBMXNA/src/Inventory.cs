namespace iBM_XNA
{
	public  class Inventory
	{
		public Inventory ()
		{
			// One count per item kind, all starting at zero so a new inventory is empty.
			_numItems = new int [(int)Items.Items_Count];
			for(int i=0;i<(int)Items.Items_Count;i++)
				_numItems[i] = 0;

		}
		public bool IsEmpty()
		{
			for(int i=0;i<(int)Items.Items_Count;i++)
			{
				if(_numItems[i] != 0)
					return false;
			}
			return true;
		}
		public int[] _numItems;
		public static Archive operator &(Archive ar, Inventory v)
		{
			// Archives before version 13 hold only these seven counts in this order; any other
			// kinds keep their current value.
			if(ar.Ver() < 13u)
			{
				ar.Serialize(ref v._numItems[0]);
				ar.Serialize(ref v._numItems[(int)Items.Wheels]);
				ar.Serialize(ref v._numItems[(int)Items.Gears]);
				ar.Serialize(ref v._numItems[(int)Items.Cubes]);
				ar.Serialize(ref v._numItems[(int)Items.Ropes]);
				ar.Serialize(ref v._numItems[(int)Items.Hooks]);
				ar.Serialize(ref v._numItems[(int)Items.Trampolines]);
			}
			else
			{
				// From version 13 every count is stored in enum order, so adding a kind changes
				// the layout.
				for(int i=0;i<(int)Items.Items_Count;i++)
					ar.Serialize(ref v._numItems[i]);
			}
			
			return ar;
		}
	}
}
