/*
 * Holds the per-lord values that LordSelectScroll.init passes to each tile's init. The constructor
 * sets every field. Afterwards only the selection flag and the other-square flag can change,
 * through their setters.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	public class LordSelectData
	{
		private uint lordId;

		private string name;

		private string jName;

		private int level;

		private bool isSelected;

		private bool isOtherLordSquare;

		private bool isLocked;

		private ListEx<string> runesState;

		private bool isNew;

		public LordSelectData(uint lordId, string name, string jName, int level, bool isSelected, bool isOtherLordSquare, bool isLocked, bool isNew, ListEx<string> runesState)
		{
			this.lordId   = lordId;
			this.name     = name;
			this.jName    = jName;
			this.level    = level;
			this.isSelected = isSelected;
			this.runesState = runesState;
			this.isOtherLordSquare = isOtherLordSquare;
			this.isLocked = isLocked;
			this.isNew = isNew;
		}

		#region Properties

		public bool IsNew
		{
			get
			{
				return this.isNew;
			}
		}

		public uint LordId
		{
			get
			{
				return this.lordId;
			}
		}
		
		public string Name
		{
			get
			{
				return this.name;
			}
		}
		
		public string JName
		{
			get
			{
				return this.jName;
			}
		}

		public int Level
		{
			get
			{
				return this.level;
			}
		}

		public bool IsSelected
		{
			get
			{
				return this.isSelected;
			}
		}

		/// <summary>
		/// LordSelectScroll.init calls this and setIsOtherLordSquare with false when opened from
		/// the item list, which changes this data object itself and not only the tile built from
		/// it.
		/// </summary>
		public void setIsSelected(bool value)
		{
			this.isSelected = value;
		}
        
        public bool IsOtherLordSquare
		{
			get
			{
				return this.isOtherLordSquare;
			}
		}
		
		public void setIsOtherLordSquare(bool value)
		{
			this.isOtherLordSquare = value;
		}

		public bool IsLocked
		{
			get
			{
				return this.isLocked;
			}
		}

		/// <summary>
		/// Handed to the tile's init as it is.
		/// </summary>
		public ListEx<string> RunesState
		{
			get
			{
				return this.runesState;
			}
		}

		#endregion
	}
}
