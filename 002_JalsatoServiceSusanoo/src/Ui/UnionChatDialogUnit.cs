using UnityEngine;
using LWF;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// ユニオンチャットのダイアログの兵士のユニットクラス.
	/// </summary>
	class UnionChatDialogUnit : ViewBase
	{
		//======================================================================
		//  変数
		//======================================================================

		/// <summary>
   		/// ユニットムービー
   		/// </summary>
		private LWF.Movie _unit;

		/// <summary>
   		/// アイコンを表示するムービー
   		/// </summary>
		private LWF.Movie _target;

		/// <summary>
   		/// レベルのテキストムービー
   		/// </summary>
		private NumDigit2 _numLevel;

		/// <summary>
   		/// 送った数のテキストムービー.
   		/// </summary>
		private NumDigit2 _numGive;

		/// <summary>
   		/// 残り数のテキストムービー
   		/// </summary>
		private NumDigit3 _numRest;

		/// <summary>
   		/// コマンドボタンを表示するムービー.
   		/// </summary>
		private LWF.Movie _btnMc;

		/// <summary>
   		/// ボタンID.
   		/// </summary>
		private LWF.Button _btn;

		/// <summary>
   		/// 兵士ID.
   		/// </summary>
		private int _id;

		/// <summary>
   		/// レベル.
   		/// </summary>
		private int _level;

		/// <summary>
   		/// コスト.
   		/// </summary>
		private int _cost;

		/// <summary>
   		/// 送った数.
   		/// </summary>
		private int _give;

		/// <summary>
   		/// 残り数.
   		/// </summary>
		private int _rest;


		/// <summary>
   		/// アイコン名.
   		/// </summary>
		private string _iconName;

	//======================================================================
	//  関数
	//======================================================================
		/// <summary>
   		/// コンストラクタ.
   		/// </summary>
   		/// <param name="mc">The MC.</param>
		public UnionChatDialogUnit( LWF.Movie mc ) : base( mc )
		{
			// Every part below is searched inside "unit", so that child must exist before the
			// counters and button can be found.
			_unit = this.mc.SearchMovieInstance("unit");
			_target = _unit.SearchMovieInstance("target");

			_numLevel = new NumDigit2(_unit.SearchMovieInstance("lv"));
			_numGive = new NumDigit2(_unit.SearchMovieInstance("give_num"));
			_numRest = new NumDigit3(_unit.SearchMovieInstance("rest_num"));

			_btnMc = _unit.SearchMovieInstance("btnMc");
			_btn = ButtonSearcher.search(_btnMc, "btn");
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="data">Data.</param>
		public void initialize( UnionChatDialog.SoldierData data )
		{
			setId(data.id);
			setGiveNum(data.giveNum);
			setLevel(data.level);
			setCost(data.cost);
			setRestNum(data.restNum);
			setIcon(data.name);

			// Each unit starts stopped on the "press" frame. press() and release() later play from
			// "press" or "release".
			mc.GotoAndStop("press");
		}

		/// <summary>
   		/// ID設定.
   		/// </summary>
   		/// <param name="value">Value.</param>
		public void setId(int value)
		{
			_id = value;
		}

		/// <summary>
   		/// ID取得.
   		/// </summary>
   		/// <returns>The identifier.</returns>
		public int getId()
		{
			return _id;
		}

		/// <summary>
   		/// アイコン設定.
   		/// </summary>
   		/// <param name="value">Value.</param>
		public void setIcon(string value)
		{
			_iconName = value;
			// The icon is attached under the name "soldier"+value, for example "soldier3" for
			// value "3". finalize detaches the same name rebuilt from _iconName, so _iconName must
			// be kept in step with what was attached.
			_attachLWF( _target , "icon."+value , "soldier"+value , null , false );
		}

		/// <summary>
   		/// 送数設定.
   		/// </summary>
   		/// <param name="value">Value.</param>
		public void setGiveNum(int value)
		{
			_give = value;

			// A sent count of zero hides the counter instead of showing 0.
			if(value == 0)
			{
				_numGive.setVisible(false);
			}
			else
			{
				_numGive.setVisible(true);
				_numGive.setNum(value);
			}
		}

		/// <summary>
		/// 送信数取得.
		/// </summary>
		/// <returns>The gift number.</returns>
		public int getGiveNum()
		{
			return _give;
		}

		/// <summary>
   		/// レベル設定.
   		/// </summary>
   		/// <param name="value">Value.</param>
		public void setLevel(int value)
		{
			_level = value;
			_numLevel.setNum(value);
		}

		/// <summary>
		/// コスト設定.
		/// </summary>
		/// <param name="value">Value.</param>
		public void setCost(int value)
		{
			_cost = value;
		}

		/// <summary>
   		/// コスト取得.
   		/// </summary>
   		/// <returns>The cost.</returns>
		public int getCost()
		{
			return _cost;
		}

		/// <summary>
		/// 残量数設定.
		/// </summary>
		/// <param name="value">Value.</param>
		public void setRestNum(int value)
		{
			_rest = value;
			_numRest.setNum(value);
		}

		/// <summary>
   		/// ボタンの領域を取得.
   		/// </summary>
   		/// <returns>The button size.</returns>
		public SizeData getBtnSize()
		{
			// The rectangle is built from the offsets of mc and _btnMc, with the size scaled only
			// by _btnMc. Example: mc.x 100, _btnMc.x 20, width 50, scaleX 2 gives left 120 and
			// right 220.
			float left = mc.x + _btnMc.x;
			float right = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
			float top = mc.y + _btnMc.y;
			float bottom = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;

			return new SizeData(left,right,top,bottom);
		}

		/// <summary>
   		/// 数を増やす.
   		/// </summary>
   		/// <returns>The unit.</returns>
		public bool addUnit()
		{
			// This moves one soldier from remaining to sent, so rest + give stays constant. At
			// zero or below nothing changes and false is returned.
			if(_rest > 0)
			{
				setRestNum(_rest - 1);
				setGiveNum(_give + 1);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 押された処理.
		/// </summary>
		public void press()
		{
			mc.GotoAndPlay("press");
		}

		/// <summary>
		/// 離した処理.
		/// </summary>
		public void release()
		{
			mc.GotoAndPlay("release");
		}

		/// <summary>
   		/// クリア処理.
   		/// </summary>
		public override void finalize()
		{
			// 兵士の絵の破棄
			_target.DetachLWFObject("soldier"+_iconName);

			// LWFオブジェクト
			_unit = null;
			_target = null;
			_numLevel = null;
			_numGive.finalize(); _numGive = null;
			_numRest.finalize(); _numRest = null;
			_btnMc = null;
			_btn = null;

			base.finalize();
		}
	}

}
