/*
 * Holds union flag master rows and offers lookups over them: a fallback id taken from the first
 * row, the LWF name string by id, and every row gathered into a list. Lookup by an id with no row
 * throws rather than returning null.
 */
namespace Jalsato.Service.Susanoo
{
	using System;
	using System.Linq;

	/// <summary>
	/// Master union flag.
	/// </summary>
	public class MasterUnionFlag : MasterBase< uint, MasterUnionFlag, MasterUnionFlag.Element >
	{
		public enum FlagType : int
		{
			Free = 0,
			Pay = 1,
			Present = 2,
		}
		
		public enum ResourceType : int
		{
			Materia = 0,
			Orb = 1,
			Crystal = 2,
			HC = 3,
		}
		

		/// <summary>
		/// 各種外部モジュール中で、ユニオンフラグが 1 つも設定されてない場合に、
		/// その代替的な id として使う値を返す
		/// </summary>
		/// <returns>有効な、見つかった最初のユニオンフラグ ID</returns>
		public static uint GetDefaultId()
		{
			// Returns inside the first iteration, so the result is whichever row All yields first;
			// an empty table falls through to the exception.
			foreach ( var element in MasterUnionFlag.All ) {
				return element.Id;
			}
			throw new System.InvalidOperationException("No master data for UnionFlag");
		}
		
		/// <summary> 文字列情報を取得（LWF 文字列カテゴリ用） </summary>
		/// <param name="id"> ユニオンフラグ ID </param>
		public static string GetNameLwfById( uint id )
		{
			Element masterData = MasterUnionFlag.Get( (uint)id );
			if ( masterData == null ) {
				throw new ArgumentException( "MasterUnionFlag: Data Not Found with id = " + id.ToString() );
			}

			return masterData.NameLwf;
		}

		/// <summary>
		/// Gets a willing to partake of the flag.
		/// </summary>
		/// <returns>UnionFlagList.</returns>
		public static ListEx<Element> GetUnionFlagList()
		{
			ListEx<Element> resultElement = new ListEx<Element>();

			// Rows go into a fresh list, so callers may add or remove entries without changing All
			// itself.
			foreach ( var element in MasterUnionFlag.All )
			{
				resultElement.Add( element );
			}

			return resultElement;
		}
		
		public class Element
		{
			public uint Id {get; protected set;}

			public uint Name { get; protected set; }
			
			public string NameLwf { get; protected set; }
			
			public uint Description { get; protected set; }
			
			public FlagType FlagType { get; protected set; }
			
			public ResourceType ResourceType { get; protected set; }
			
			public uint ResourceQuantity { get; protected set; }
		}
	}
}
