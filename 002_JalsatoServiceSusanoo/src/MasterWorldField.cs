/*
 * Holds world fields, each placed by Position within an area, plus the dark lord squares that link
 * a field to a field object level. Lookups scan All each time: the fields of an area, the
 * neighbour at Position minus one, and the area's last field by highest Position. A field's dark
 * lord name chains square to level to field object and uses only the first square found.
 */
using System;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - ワールドマップ フィールドの情報
	/// </summary>
	public class MasterWorldField : MasterBase<uint, MasterWorldField, MasterWorldField.Element>
	{
		public class Element{
			
			public uint Id { get; protected set; }
			public uint Name { get; protected set; }
			public uint MasterWorldAreaId { get; protected set; }
			public int Position { get; protected set; }
			public string NameLwf { get; protected set; }
			public int DarklordValue { get; protected set; }

			/// <summary>
			/// Position 1 is the start of an area, and GetPreviousFieldId stops there.
			/// </summary>
			public bool IsFirstField()
			{
				return Position == 1;
			}

			/// <summary>
			/// Uses the first square in master order; 0 means the field has no dark lord square.
			/// </summary>
			public uint GetDarkLordLevelId()
			{
				ListEx<MasterWorldFieldDarklordsquare.Element> squares = MasterWorldFieldDarklordsquare.GetListByMasterWorldFieldId(Id);
				if(squares.Count == 0)
				{
					return 0;
				}
				return squares[0].MasterFieldObjectLevelId;
			}

			/// <summary>
			/// Null means the field has no dark lord square, which lets MasterWorldArea's
			/// GetDarkLordName move on to the next field. A square that points at a missing level
			/// or field object throws ArgumentException instead.
			/// </summary>
			public string GetDarkLordName()
			{
				ListEx<MasterWorldFieldDarklordsquare.Element> squares = MasterWorldFieldDarklordsquare.GetListByMasterWorldFieldId(Id);
				if(squares.Count == 0)
				{
					return null;
				}
				uint levelId = squares[0].MasterFieldObjectLevelId;
				MasterFieldObjectLevel.Element level = MasterFieldObjectLevel.Get(levelId);
				if(level == null)
				{
					throw new ArgumentException("Invalid value " + levelId);
				}
				uint fieldObjectId = level.MasterFieldObjectId;
				MasterFieldObject.Element fieldObject = MasterFieldObject.Get(fieldObjectId);
				if(fieldObject == null)
				{
					throw new ArgumentException("Invalid value " + fieldObjectId);
				}
				return fieldObject.NameLwf;
			}

			public uint GetAreaId()
			{
				return MasterWorldAreaId;
			}
		}

		public MasterWorldField(){}

		public static ListEx<Element> GetListByMasterWorldAreaId(uint masterWorldAreaId)
		{
			ListEx<Element> ret = new ListEx<Element>();
			foreach(Element element in All)
			{
				if(element.MasterWorldAreaId == masterWorldAreaId)
				{
					ret.Add(element);
				}
			}
			return ret;
		}

		/// <summary>
		/// Unknown ids and first fields give 0. Otherwise, for a field at Position 3 it returns the
		/// field in the same area at Position 2, and throws ArgumentException if no such field
		/// exists.
		/// </summary>
		public static uint GetPreviousFieldId(uint fieldId)
		{
			Element field = Get(fieldId);
			if(field == null || field.IsFirstField())
			{
				return 0;
			}
			foreach(Element element in All)
			{
				if(element.MasterWorldAreaId == field.MasterWorldAreaId && element.Position == field.Position - 1)
				{
					return element.Id;
				}
			}
			throw new ArgumentException("Invalid value " + field.Id);
		}

		/// <summary>
		/// Unlike GetNameById, a missing id is logged and yields string.Empty rather than an
		/// exception.
		/// </summary>
		public static string GetLwfNameById(uint masterWorldFieldId)
		{
			Element field = Get(masterWorldFieldId);
			if(field == null)
			{
				ErrorEngine.LogError("MasterWorldField: Data Not Found with WorldFieldId = " + masterWorldFieldId.ToString());
				return string.Empty;
			}
			return field.NameLwf;
		}

		public static uint GetNameById(uint masterWorldFieldId)
		{
			Element field = Get(masterWorldFieldId);
			if(field == null)
			{
				throw new ArgumentException("Invalid value " + masterWorldFieldId.ToString());
			}
			return field.Name;
		}

		public static bool IsDarkLordField(uint masterWorldFieldId)
		{
			ListEx<MasterWorldFieldDarklordsquare.Element> squares = MasterWorldFieldDarklordsquare.GetListByMasterWorldFieldId(masterWorldFieldId);
			return squares.Count > 0;
		}

		/// <summary>
		/// Tracks the highest Position in the area and keeps the first row on a tie, because the
		/// test is strictly greater. Positions of 0 or below never count, so an area with no such
		/// fields yields true only for field id 0.
		/// </summary>
		public static bool IsLastField(uint masterWorldAreaId, uint masterWorldFieldId)
		{
			int maxPosition = 0;
			uint lastFieldId = 0;
			foreach(Element element in All)
			{
				if(element.MasterWorldAreaId == masterWorldAreaId && element.Position > maxPosition)
				{
					maxPosition = element.Position;
					lastFieldId = element.Id;
				}
			}
			return lastFieldId == masterWorldFieldId;
		}
	}
	
	/// <summary>
	/// Links a field to the field object level placed on it. A field may have several rows, and the
	/// queries in MasterWorldField read only the first.
	/// </summary>
	public class MasterWorldFieldDarklordsquare : MasterBase<uint, MasterWorldFieldDarklordsquare, MasterWorldFieldDarklordsquare.Element>
	{
		public class Element{
			
			public uint Id { get; protected set; }
			public uint MasterWorldFieldId { get; protected set; }
			public uint MasterWorldFieldLayoutId { get; protected set; }
			public uint MasterFieldObjectLevelId { get; protected set; }
		}
		public MasterWorldFieldDarklordsquare(){}
		
		public static ListEx<Element> GetListByMasterWorldFieldId(uint masterWorldFieldId)
		{
			ListEx<Element> ret = new ListEx<Element>();
			foreach(Element element in All)
			{
				if(element.MasterWorldFieldId == masterWorldFieldId)
				{
					ret.Add(element);
				}
			}
			return ret;
		}
	}
}
