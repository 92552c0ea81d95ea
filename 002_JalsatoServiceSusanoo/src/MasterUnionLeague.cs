/*
 * Holds union league master rows and answers ranking questions by scanning every row: whether a
 * league has the smallest or largest Id, the largest Id itself, the rows ordered by Id, and a
 * league's LWF name. Nothing is cached, so each call walks All again, and a larger Id counts as a
 * higher league.
 */
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - Union View表示に必要なユニオンリーグ情報
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="name">Name.</param>
	/// <param name="text_name_lwf">Text name lwf.</param>
	/// <param name="num_subleague">Number subleague.</param>
	/// <param name="master_id_bonus_materia">Master identifier bonus materia.</param>
	/// <param name="master_id_bonus_orb">Master identifier bonus orb.</param>
	public class MasterUnionLeague : MasterBase<uint, MasterUnionLeague, MasterUnionLeague.Element>
	{
		public class Element{
			
			public uint Id { get; protected set; }
			public uint Name { get; protected set; }
			public string NameLwf { get; protected set; }
			public int SubLeagueNum { get; protected set; }
			public uint BonusMateria { get; protected set; }
			public uint BonusOrb { get; protected set; }
			/// <summary>
			/// Finds the smallest Id over All by keeping a running minimum; with Ids 3, 1, 2 it
			/// ends at 1. With no rows the minimum stays 0.
			/// </summary>
			public bool IsLowestLeague(){
				uint lowestId = 0;
				uint prev = uint.MaxValue;
				foreach (Element element in MasterUnionLeague.All) {
					if (element.Id <= prev) {
						lowestId = element.Id;
						prev = element.Id;
					}
				}

				return Id == lowestId;
			}
				
			/// <summary>
			/// Mirror of IsLowestLeague with a running maximum; with Ids 3, 1, 2 it ends at 3.
			/// </summary>
			public bool IsHighestLeague(){
				uint highestId = 0;
				uint prev = 0;
				foreach (Element element in MasterUnionLeague.All) {
					if (element.Id >= prev) {
						highestId = element.Id;
						prev = element.Id;
					}
				}

				return Id == highestId;
			}
		}

		public MasterUnionLeague () {}
		public static string GetNameLwfById(uint id)
		{
			Element element = Get(id);
			return element.NameLwf;
		}

		/// <summary>
		/// Copies All into a new list, so sorting it ascending by Id leaves the master's own order
		/// untouched.
		/// </summary>
		public static List<Element> GetListSortedById() 
		{
			List<Element> list = new List<Element>();
			foreach (Element element in All) {
				list.Add(element);
			}
			list.Sort(
				(a, b) => {
				return a.Id.CompareTo(b.Id);
			});
			return list;
		} 

		/// <summary>
		/// Returns 0 when there are no rows, or when every Id is 0, since only an Id strictly above
		/// the running value replaces it.
		/// </summary>
		public static uint GetHighestLeagueId()
		{
			uint highestLeagueId = 0;
			uint prev = 0;
			foreach (Element element in All)
			{
				if(element.Id > prev)
				{
					prev = element.Id;
					highestLeagueId = element.Id;
				}
			}
			return highestLeagueId;
		}
	}
}
