/*
 * Stores edges between world areas as from/to pairs and finds the edge entering a given area, with
 * a from-area of 0 marking an area that has no predecessor.
 */
using System;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - ワールドマップエリア探索可能条件スキーマ
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="from_area_id">From area identifier.</param>
	/// <param name="to_area_id">To area identifier.</param>
	public class MasterWorldAreaConnection : MasterBase<uint, MasterWorldAreaConnection, MasterWorldAreaConnection.Element>
	{
		public class Element{
			
			public uint Id { get; protected set; }
			public uint FromAreaId { get; protected set; }
			public uint ToAreaId { get; protected set; }
			public bool IsFirstArea()
			{
				return FromAreaId == 0 ? true : false;
			}
		}

		public MasterWorldAreaConnection(){}
		
		/// <summary>
		/// If several rows share a ToAreaId, the first match in All order wins; throws
		/// ArgumentException when no row matches.
		/// </summary>
		public static Element GetByToAreaId(uint masterWorldAreaId)
		{
			foreach(Element element in All){
				if(element.ToAreaId == masterWorldAreaId)
				{
					return element;
				}
			}
			throw new ArgumentException("Invalid value " + masterWorldAreaId);
		}
			
		/// <summary>
		/// Gives 0 for an area whose entering edge marks it as first, and throws like GetByToAreaId
		/// when no edge enters it.
		/// </summary>
		public static uint GetPreviousAreaId(uint masterWorldAreaId)
		{
			foreach(Element element in All){
				if(element.ToAreaId == masterWorldAreaId)
				{
					return element.FromAreaId;
				}
			}
			throw new ArgumentException("Invalid value " + masterWorldAreaId);
		}
	}
}
