/*
 * Keeps an ordered list of parameterless callbacks that DoAction runs in turn; + appends to it,
 * creating the list when given null, and the implicit conversion lets it stand wherever an Action
 * is expected.
 */
using System;
using System.Collections.Generic;

namespace Jalsato.Ville
{
	/// <summary>
	/// 順次アクション呼び出しクラス.
	/// .net3.5でないと、 System.Action系デリゲートに + 演算子が使えないようなので、
	/// 悲しいのでラップして使うようにしたもの。
	/// </summary>
	public class ActionList
	{
		List<Action> mList;
		List<Action> mAddList;
		bool mIsAction;
		
		public ActionList()
		{
			mList = new List<Action>();
		}
		
		public void DoAction()
		{
			mIsAction = true;
			foreach( Action action in mList )
			{
				action();
			}
			mIsAction = false;
			if( mAddList != null )
			{
				mList.AddRange( mAddList );
				mAddList.Clear();
				mAddList = null;
			}
		}
		
		public void Clear()
		{
			if( mList != null )
			{
				mList.Clear();
			}
			if( mAddList != null )
			{
				mAddList.Clear();
			}
		}

		public static ActionList operator + ( ActionList pList, Action pAction )
		{
			if( pList == null )
			{
				pList = new ActionList();
			}
			// Actions added while DoAction runs go to mAddList and are appended after the pass, so
			// the list being enumerated never changes and they first run on the next call.
			if( ! pList.mIsAction )
			{
				if( pList.mList == null )
				{
					pList.mList = new List<Action>();
				}
				pList.mList.Add( pAction );
			}
			else
			{
				if( pList.mAddList == null )
				{
					pList.mAddList = new List<Action>();
				}
				pList.mAddList.Add( pAction );
			}
			return pList;
		}
		
		public static implicit operator Action(ActionList pList)
		{
			return pList.DoAction;
		}
	}
}
