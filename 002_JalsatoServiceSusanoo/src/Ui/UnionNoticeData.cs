/*
 * Holds one notice's content, read-only after construction. UnionNotice.init reads every property
 * and passes them, in this order, to UnitUnionNotice.init. That method shows the title, comment,
 * date and new marker, uses LeagueName to choose the row layout, and uses IsShowBtn to show or
 * hide the yes and no buttons.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui
{
	public class UnionNoticeData
	{
		private ulong unionNoticeId;
		private UserData.Player.UnionNotification.Type type;
		private string title;
		private string leagueName;
		private string comment;
		private bool isNew;
		private bool isShowBtn;
		private int numYear;
		private int numMonth;
		private int numDay;

		/// <summary>
		/// Values are stored as given; a null leagueName selects the plain comment layout in the
		/// row.
		/// </summary>
		public UnionNoticeData(ulong unionNoticeId, UserData.Player.UnionNotification.Type type, string title, string leagueName, string comment, bool isNew, bool isShowBtn, int numYear, int numMonth, int numDay)
		{
			this.unionNoticeId = unionNoticeId;
			this.type = type;
			this.title = title;
			this.leagueName = leagueName;
			this.comment = comment;
			this.isNew = isNew;
			this.isShowBtn = isShowBtn;
			this.numYear = numYear;
			this.numMonth = numMonth;
			this.numDay = numDay;
		}

		public ulong UnionNoticeId
		{
			get
			{
				return this.unionNoticeId;
			}
		}

		public UserData.Player.UnionNotification.Type Type
		{
			get
			{
				return this.type;
			}
		}

		public string Title
		{
			get
			{
				return this.title;
			}
		}

		public string LeagueName
		{
			get
			{
				return this.leagueName;
			}
		}

		public string Comment
		{
			get
			{
				return this.comment;
			}
		}

		public bool IsNew
		{
			get
			{
				return this.isNew;
			}
		}

		public bool IsShowBtn
		{
			get
			{
				return this.isShowBtn;
			}
		}

		public int NumYear
		{
			get
			{
				return this.numYear;
			}
		}

		public int NumMonth
		{
			get
			{
				return this.numMonth;
			}
		}

		public int NumDay
		{
			get
			{
				return this.numDay;
			}
		}
	}
}
