/*
 * Places its movie at a fixed offset on construction and stores the tablet flag. init is empty,
 * and finalize only calls the base class.
 */
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui{
    internal class UnionLeagueDetail : ViewBase
    {
        /**
         * コンポーネント
         */

        private bool _isTablet;

        public UnionLeagueDetail(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _isTablet = isTablet;
            setX(getMcPoint().x);
            setY(getMcPoint().y);
        }

        /// <summary>
        /// Returns the fixed (-438, -256) offset that the constructor passes to setX and setY.
        /// </summary>
        public LWF.Point getMcPoint()
        {
            return new LWF.Point(-438.0f, -256.0f);
        }

        public void init()
        {
    
        }




        public override void finalize()
        {
            base.finalize();
        }
    }
}
