/*
 * Wraps a price button movie that holds two price displays, one styled for an affordable price and
 * one for a price the player cannot cover. init fills both with the same icon and amount, hides
 * the one that does not match isEnough, and rests the movie on its "def" frame. press and release
 * play the labels of the same names, and finalize tears down both displays before the base class.
 */
using TweenLWF;
using UnityEngine;
using LWF;
    
namespace Jalsato.Service.Susanoo.Ui
{
    internal class BtnPriceSoldierLevelup : ViewBase
    {
        private NumPrice _numPrice;
        private NumPrice _numPriceNotEnough;
        public BtnPriceSoldierLevelup (Movie mc) : base (mc)
        {
            _numPrice = new NumPrice(this.mc.SearchMovieInstance("numPrice", true));
            _numPriceNotEnough = new NumPrice(this.mc.SearchMovieInstance("numPriceNotEnough", true));
        }
        
        public void init (int num ,string priceType ,bool isEnough) {
            _numPrice.setIcon(priceType);
            _numPrice.setNum(num);
            _numPriceNotEnough.setIcon(priceType);
            _numPriceNotEnough.setNum(num);
            // Only one display is hidden here and neither is set visible, so init relies on both
            // starting visible.
            if (isEnough == true) {
                _numPriceNotEnough.setVisible(false);
            } else {
                _numPrice.setVisible(false);
            }
            mc.GotoAndStop("def");
        }
        public void press() {
            mc.GotoAndPlay("press");
        }
        public void release() {
            mc.GotoAndPlay("release");
        }
            
        public override void finalize ()
        {
            _numPrice.finalize();
            _numPrice = null;
            _numPriceNotEnough.finalize();
            _numPriceNotEnough = null;
            base.finalize();
        }
    }
}
