
/*
 * Fills one side panel of the replay result with materia, orb, crown and treasure counts, a signed
 * crown display and an attack or defence title. It hides treasure or crown rows on request and
 * moves treasure up into the crown row when it is shown alone.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    //----------------------------------------------------------------------
    // サークル計略戦リプレイ用リザルト内の攻撃側・防衛側シンボルビューインスタンスクラス
    //----------------------------------------------------------------------
    /// <summary>
    /// サークル計略戦リプレイ用リザルト内の攻撃側・防衛側シンボルビューインスタンスクラス
    /// </summary>
    internal class InfoViewBattleReplayResult : ViewBase
    {
        //==============================
        // 変数
        //==============================
        private LWF.Movie _title = null;

        private NumDigit8 _numCrown = null;

        private NumDigit8 _numTreasure = null;

        private LWF.Movie _plusMinus = null;

        private NumDigit8 _numOrb = null;

        private NumDigit8 _numMateria = null;

        private LWF.Movie iconTreasure = null;

        private LWF.Movie iconCrown = null;

        private LWF.Movie multiplicationSymbol = null;
        //==============================
        // function
        //==============================
        public InfoViewBattleReplayResult(LWF.Movie mc) : base(mc)
        {
            this._title = this.mc.SearchMovieInstance("title");
            this.iconTreasure = this.mc.SearchMovieInstance("iconTreasure");
            this.iconCrown = this.mc.SearchMovieInstance("iconCrown");
            this.multiplicationSymbol = this.mc.SearchMovieInstance("batsu");
            this._numCrown = new NumDigit8(this.mc.SearchMovieInstance("numCrown"));
            this._numTreasure = new NumDigit8(this.mc.SearchMovieInstance("numTreasure"));
            this._plusMinus = this.mc.SearchMovieInstance("plusMinus");
            this._numOrb = new NumDigit8(this.mc.SearchMovieInstance("numOrb"));
            this._numMateria = new NumDigit8(this.mc.SearchMovieInstance("numMateria"));
        }

        /// <summary>
        /// サークル計略戦リプレイ用リザルト表示時の初期化処理
        /// </summary>
        /// <param name="isAttack">攻撃側かどうか</param>
        /// <param name="nMateria">魔石の数</param>
        /// <param name="nOrb">結晶の数</param>
        /// <param name="nCrown">王冠の数</param>
        /// <param name="nTreasure">宝物の数</param>
        public void init(bool isAttack, int nMateria, int nOrb, int nCrown, int nTreasure, bool showTreasure, bool showCrown)
        {
            this._numMateria.setNum(nMateria);
            this._numOrb.setNum(nOrb);
            // The crown sign goes to the plusMinus frame and its magnitude to the number; for
            // example -3 shows minus and 3, while 0 shows plus and 0.
            int _cNum;
            if (nCrown < 0) {
                this._plusMinus.GotoAndStop("minus");
                _cNum = -nCrown;
            } else {
                this._plusMinus.GotoAndStop("plus");
                _cNum = nCrown;
            }
            this._numCrown.setNum(_cNum);
            this._numTreasure.setNum(nTreasure);

            // Each flag hides or shows an icon, the symbol next to it and the number together, so
            // a row is never half shown.
            this.iconTreasure.SetVisible(showTreasure);
            this.multiplicationSymbol.SetVisible(showTreasure);
            this._numTreasure.setVisible(showTreasure);

            this.iconCrown.SetVisible(showCrown);
            this._plusMinus.SetVisible(showCrown);
            this._numCrown.setVisible(showCrown);

            // When only treasure is shown, its icon, symbol and number are moved to the crown
            // row's y positions so no empty row is left above them.
            if (showTreasure && !showCrown) {
                this.iconTreasure.MoveTo(this.iconTreasure.x, this.iconCrown.y);
                this.multiplicationSymbol.MoveTo(this.multiplicationSymbol.x, this._plusMinus.y);
                this._numTreasure.setY(this._numCrown.getY());
            }

            // The title frame depends only on isAttack, independent of which rows are visible.
            if (isAttack) {
                this._title.GotoAndStop("attack");
            } else {
                this._title.GotoAndStop("defense");
            }
        }

        //==============================
        // dispose
        //==============================
        /// <summary>
        /// 終了処理
        /// <para>今クラスで確保したインスタンスのDetachやnull代入を行う。</para>
        /// </summary>
        public override void finalize()
        {
            // Frame-controlled movies are stopped and number displays finalized before the
            // references are dropped, and the base teardown runs last.
            this._title.Stop();
            this._title = null;

            this._numCrown.finalize();
            this._numCrown = null;

            this._numTreasure.finalize();
            this._numTreasure = null;

            this._numMateria.finalize();
            this._numMateria = null;

            this._numOrb.finalize();
            this._numOrb = null;

            this._plusMinus.Stop();
            this._plusMinus = null;

            base.finalize();
        }
    }
}
