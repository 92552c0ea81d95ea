/*
 * Sizes and positions a vertical scroll bar inside its background, so the bar's height matches the
 * visible share of the content and its offset follows the scroll position.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class ScrollBarRow : ViewBase
	{
		Movie _bar;
		float _bgHeight;
		float _barHeight;
		
		/// コンストラクタ
		/// 
		/// movieの構成
		///cont
        ///|---bg
        ///|---bar
		/// 
		/// contのサイズは移動範囲を考慮したサイズになるように組む
		/// bgHeight:はscrollbar.bgの高さ
		public ScrollBarRow(Movie mc, float bgHeight, float barHeight) : base(mc)
		{
			this._bar = this.mc.SearchMovieInstance("bar", true);
			this._bgHeight = bgHeight;
			this._barHeight = barHeight;
		}
		
		/// 実際に画面に見えているサイズからscrollBarを拡縮する
		/// viewH:画面にとして見えている――座標の最大値
		/// allH:見えていないところも含めた――と座標の最大値と最小値の差
		/// minY:Control側は、表示可能な最上位がマイナスになるため、それを考慮した値を渡す
		/// yy:現在座標
		public void setScroll(float viewH, float allH, float minY, float yy)
		{
			// For example, bgHeight 300, barHeight 30, viewH 600 and allH 1200 give baH 150 and
			// scaleY 5. The cap of bgHeight/barHeight, here 10, keeps the bar within the
			// background.
			float baH = viewH * this._bgHeight / allH;
			this._bar.scaleY = baH / this._barHeight;
			this._bar.scaleY = this._bar.scaleY > this._bgHeight / this._barHeight ? this._bgHeight / this._barHeight : this._bar.scaleY;
			
			// Content moved up by 600 from minY puts the bar at y 150 with this scale.
			float s = this._bgHeight / allH;
			this._bar.y = -(yy - minY) * s;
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
