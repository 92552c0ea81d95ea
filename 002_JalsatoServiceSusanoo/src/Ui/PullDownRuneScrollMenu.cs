namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// One entry of the rune sort pull-down: the sort condition, its label text and whether it is
	/// the one checked.
	/// </summary>
	public class PullDownRuneScrollMenu
	{
		public readonly RuneSortCondition.Condition condition;
		public readonly string str;
		public bool isCheck;

		public PullDownRuneScrollMenu(RuneSortCondition.Condition condition, bool isCheck)
		{
			this.condition = condition;
			this.str = RuneSortCondition.GetTextRuneSortCondition(condition);
			this.isCheck = isCheck;
		}
	}
}
