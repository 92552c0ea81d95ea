/*
 * Loads the multi-battle comment table and groups its text IDs by category. OnLoad fills the two
 * static fields: categoryList in first-seen order, and for each category its TextIds sorted by
 * DisplayOrder. For example, the rows (cat 3, order 2, text 50), (cat 3, order 1, text 40) and
 * (cat 1, order 0, text 7) give [3,1] and {3:[40,50], 1:[7]}. The getters only read these fields,
 * so OnLoad must have run first.
 */
namespace Jalsato.Service.Susanoo
{
	using System.Collections.Generic;

	using Jalsato.Ville;

	public class MasterMultiBattleComment : MasterBase<uint, MasterMultiBattleComment, MasterMultiBattleComment.Element>
	{
		/// <summary>
		/// Both fields are null until OnLoad runs, so GetTextIdListByCategory throws
		/// NullReferenceException if it is called earlier. Each OnLoad call replaces both fields.
		/// </summary>
		public static ListEx<uint> categoryList;
		public static Dictionary<uint, List<uint>> textIdListByCategory;

		/// <summary>
		/// 初期化　大元は MasterDataManager の Load から呼ばれる
		/// </summary>
		public override void OnLoad()
		{
			// 初期化
			categoryList = new ListEx<uint>();
			textIdListByCategory = new Dictionary<uint, List<uint>>();

			// categoryList を作る用
			Dictionary<uint, List<Element>> tmpTextIdListByCategory = new Dictionary<uint, List<Element>>();

			// カテゴリ作成
			foreach (Element data in All)
			{
				// カテゴリ一覧取得
				uint newCategory = data.Category;
				// The linear Contains keeps each category once while preserving the order of its
				// first row.
				if (!categoryList.Contains(newCategory))
				{
					categoryList.Add(newCategory);
				}

				List<Element> newElList;
				if (tmpTextIdListByCategory.ContainsKey(newCategory))
				{
					newElList = tmpTextIdListByCategory[newCategory];
				}
				else
				{
					newElList = new List<Element>();
				}

				// 同じカテゴリをひと固まりに
				newElList.Add(data);

				// カテゴリ毎に一時保存
				tmpTextIdListByCategory[newCategory] = newElList;
			}

			// ソート
			foreach (KeyValuePair<uint, List<Element>> pair in tmpTextIdListByCategory)
			{
				// ソート
				pair.Value.Sort((a, b) => { return a.DisplayOrder - b.DisplayOrder; });

				// ソートが終わったリストから id だけ取り出す
				List<uint> idList = new List<uint>();
				// The list was just sorted ascending, and the ushort operands of the comparison
				// promote to int, so the subtraction cannot overflow. List.Sort is unstable, so
				// rows with equal DisplayOrder may come out in either order.
				for (int i = 0; i < pair.Value.Count; i++)
				{
					idList.Add(pair.Value[i].TextId);
				}

				// Id を取り出したリストを本体データにつっこむ
				textIdListByCategory[pair.Key] = idList;
			}
		}

		/// <summary>
		/// カテゴリ毎の TextId リストを取得
		/// </summary>
		/// <param name="key">カテゴリ</param>
		/// <returns>指定カテゴリの TextId リスト</returns>
		public static List<uint> GetTextIdListByCategory(uint key)
		{
			List<uint> textIdList = null;
			// An unknown category logs a warning and returns a fresh empty list. A known one
			// returns the stored list itself, so a caller that edits it changes the shared data.
			if (!textIdListByCategory.TryGetValue(key, out textIdList))
			{
				ErrorEngine.LogWarning("MasterMultiBattleComment: Data Not Found with CategoryName = " + key);
				return new List<uint>();
			}
			else
			{
				return textIdList;
			}
		}

		/// <summary>
		/// カテゴリ一覧を取得
		/// </summary>
		/// <returns>カテゴリ一覧</returns>
		public static ListEx<uint> GetCategoryList()
		{
			// Returns the static field itself rather than a copy.
			return categoryList;
		}

		/// <summary>
		/// マスターデータ→マルチ戦コメント
		/// 行ID、表示順、カテゴリ、テキストID
		/// </summary>
		public class Element
		{
			public uint Id { get; protected set; }
			public ushort DisplayOrder { get; protected set; }
			public uint Category { get; protected set; }
			public uint TextId { get; protected set; }
		}
	}
}
