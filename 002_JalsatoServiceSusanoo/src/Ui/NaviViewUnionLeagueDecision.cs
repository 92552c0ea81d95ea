/*
 * Drives the navi popup. init fills the speech bubble and plays the movie from frame 1. When the
 * timeline raises ON_SHOW, the movie is stopped and two ways to close are armed: a button press or
 * a Delay(60) tween. Either path goes through _close, which stops the pending tween, removes the
 * press handler and dispatches CLOSE for the owner to tear the view down. _isTween and _delayTween
 * are shared by _close and finalize to decide whether a tween still needs stopping.
 */
using UnityEngine;
using TweenLWF;


namespace Jalsato.Service.Susanoo.Ui{
    /**
     * ナビ
     * 
     */
    internal class NaviViewUnionLeagueDecision : ViewBase
    {
        public static string CLOSE = "CLOSE_NaviViewUnionLeagueDecision";

        /**
         * コンポーネント
         */

        private HukidasiUnionLeagueDecision _hukidasi;
        private LWF.Button _btn;
        private TweenLWF.Tween _delayTween;
        private bool _isTween;


        /*
         * 定数
         */
        private string ON_SHOW = "onShowNaviViewUnionLeagueDecision";


        public NaviViewUnionLeagueDecision(LWF.Movie mc) : base(mc)
        {
            // The "hukidasi" and "btn" children are looked up once here, and init, _close and
            // finalize all rely on them.
            _hukidasi = new HukidasiUnionLeagueDecision(this.mc.SearchMovieInstance("hukidasi"));
            _btn = ButtonSearcher.search(this.mc, "btn");
        }

        /**
         * @param isHighestLeague 最上位リーグかどうか
         * @param rankNum ユニオンランク
         * @param bonusRuneName ボーナスルーン画像名
         * @param bonusResourceType ボーナス報酬種別
         * @param bonusResourceNum ボーナス報酬数量
         */
        public void init(bool isHighestLeague, int rankNum, string bonusRuneName=null, string bonusResourceType = null, int bonusResourceNum = 0) {
            _hukidasi.init(isHighestLeague, rankNum, bonusRuneName, bonusResourceType, bonusResourceNum);

            
            //イベントハンドラ登録
            var self = this;
            this.lwfSetEventHandler(ON_SHOW, (m, b) => {
                self._onShow();
            } );
            this.mc.GotoAndPlay(1);
   
        }

        private void _onShow()
        {
            // The handler is cleared first, so a later ON_SHOW does not register a second press
            // handler or start a second tween.
            this.lwfClearEventHandler(ON_SHOW);
            this.mc.Stop();

            var self = this;
            this._btn.AddEH(LwfButtonEvent.PRESS, () =>
            {
                self._close();
            });


            this._isTween = true;
            // Whichever comes first, the press or the end of this delay, calls _close.
            this._delayTween = this.AddTween().Delay(60).OnComplete(_ =>
            {
                self._close();
            }).Start();

        }
        
        private void _close()
        {
            if (this._isTween && this._delayTween != null)
            {
                this._delayTween.Stop();
            }
            this._isTween = false;
            this._btn.ClearEH(LwfButtonEvent.PRESS);
            this.DispatchE(NaviViewUnionLeagueDecision.CLOSE);
        }


        public override void finalize()
        {
            // ON_SHOW is cleared here as well, in case the view is torn down before the timeline
            // reached that event.
            this.lwfClearEventHandler(ON_SHOW);
            this.mc.Stop();
            this._hukidasi.finalize();
            this._hukidasi = null;
            this._btn.ClearEH(LwfButtonEvent.PRESS);
            if (this._isTween && this._delayTween != null)
            {
                this._delayTween.Stop();
            }
            if (this._delayTween != null)
            {
                this._delayTween = null;
            }
            base.finalize();
        }

    }


}
