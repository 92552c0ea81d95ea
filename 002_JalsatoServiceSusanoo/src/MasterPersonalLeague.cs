/*
 * Defines the personal league table and provides a copy of its rows ordered by LowerTrophy, the
 * lower trophy bound of each league.
 */
namespace Jalsato.Service.Susanoo
{
	public class MasterPersonalLeague : MasterBase<uint, MasterPersonalLeague, MasterPersonalLeague.Element>
	{
		public class Element
		{
			public uint Id { get; protected set; }
			public uint Name { get; protected set; }
			public string NameLwf { get; protected set; }
			public int SubLeagueNum { get; protected set; }
			public uint BonusMateria { get; protected set; }
			public uint BonusOrb { get; protected set; }
			public uint LowerTrophy { get; protected set; }
			public uint UpperTrophy { get; protected set; }
			public uint DowngradeTrophy { get; protected set; }
			public uint UpgradeTrophy { get; protected set; }
		}

		/// <summary>
		/// Copies every row of All into a new list, so callers may reorder it, and sorts that list
		/// ascending by LowerTrophy. Leagues with equal LowerTrophy have no fixed relative order.
		/// </summary>
		public static System.Collections.Generic.List<Element> GetListSortedByLowerTrophy()
		{
			System.Collections.Generic.List<Element> ret = new System.Collections.Generic.List<Element>();
			foreach (var data in All)
			{
				ret.Add(data);
			}
			ret.Sort((a, b) => a.LowerTrophy.CompareTo(b.LowerTrophy));
			return ret;
		}
	}
}
