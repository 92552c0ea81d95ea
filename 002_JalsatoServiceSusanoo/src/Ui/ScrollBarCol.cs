/*
 * Sizes and positions a horizontal scroll bar inside its background, so the bar's length matches
 * the visible share of the content and its offset tracks the scroll position.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class ScrollBarCol : ViewBase
	{
		
		private Movie _bar;
		private float _bgWidth;
		private float _barWidth;
		
		/// コンストラクタ
		/// 
		/// movieの構成
		///cont
        ///|---bg
        ///|---bar
		/// 
		/// contのサイズは移動範囲を考慮したサイズになるように組む
		/// bgWidth:はscrollbar.bgの横幅
		public ScrollBarCol(Movie mc, float bgWidth, float barWidth) : base(mc)
		{
			this._bar = this.mc.SearchMovieInstance("bar", true);
			this._bgWidth = bgWidth;
			this._barWidth = barWidth;
		}
		
		/// 実際に画面に見えているサイズからscrollBarを拡縮する
		/// viewW:画面にとして見えている――座標の最大値
		/// allW:見えていないところも含めた――と座標の最大値と最小値の差
		/// xx:現在座標
		public void setScroll(float viewW, float allW, float minX, float xx)
		{
			// For example, bgWidth 200, barWidth 50, viewW 400 and allW 800 give baW 100 and
			// scaleX 2. The scale is capped at bgWidth/barWidth, here 4, so the bar never outgrows
			// the background.
			float baW = viewW * this._bgWidth / allW;
			this._bar.scaleX = baW / this._barWidth;
			this._bar.scaleX = this._bar.scaleX > this._bgWidth / this._barWidth ? this._bgWidth / this._barWidth : this._bar.scaleX;
			
			
			// The offset is mapped by bgWidth/allW. For xx = minX - 400, the bar sits at x 100.
			float s = this._bgWidth / allW;
			this._bar.x = -(xx - minX) * s;
		}
		
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		public override void finalize()
		{
			this._bar = null;
			base.finalize();
		}
	}
}
