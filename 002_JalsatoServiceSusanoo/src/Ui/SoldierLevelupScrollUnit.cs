/*
 * Builds and refreshes one row of the soldier level-up scroll list from a SoldierLevelupData
 * record. A row shows the soldier's big icon, its level, a price in either the affordable or the
 * not-enough style, and overlays for locked or max-level states. init sets up a new row and
 * attaches either a disable sheet or a level-max marker, updateData reapplies data to a live row,
 * and setDisableSheet lets the list cover or uncover a row. _isUnLock is the shared gate: it is
 * forced false at max level, and setDisableSheet does nothing unless it is true. finalize detaches
 * the overlays it finds.
 */
using System;
using TweenLWF;
using UnityEngine;
using LWF;
    
namespace Jalsato.Service.Susanoo.Ui
{
    internal class SoldierLevelupScrollUnit : ViewBase
    {
        private Movie _btnMcPrice;
        private Button _btnP;
        private NumPrice _numPrice;
        private NumPrice _numPriceNotEnough;
        private NumDigit3 _numLv;
        private Movie _iconTarget;
        private DisableSheetSoldierLevelup _disableSheet;
        /// <summary>
        /// True only for rows that are unlocked and below max level; set by init and updateData.
        /// </summary>
        private bool _isUnLock;
        private string _name;

        /// <summary>
        /// Library names of the movies attached as overlays: the cover sheet and the level-max
        /// marker.
        /// </summary>
        private string LINKAGE_DISABLESHEET = "_soldierLevelupScroll__unit_disableSheet";
        private string LINKAGE_LV_MAX = "_soldierLevelupScroll__unit_lvMax";
        
        public SoldierLevelupScrollUnit (Movie mc) : base (mc)
        {
            _btnMcPrice = this.mc.SearchMovieInstance("btnMcPrice", true);
            _btnP = ButtonSearcher.search(_btnMcPrice, "btn");
            _numPrice = new NumPrice(this.mc.SearchMovieInstance("numPrice", true));
            _numPriceNotEnough = new NumPrice(this.mc.SearchMovieInstance("numPriceNotEnough", true));
            _numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
            _iconTarget = this.mc.SearchMovieInstance("iconTarget", true);
        }
        
        public void init (SoldierLevelupData soldierLevelupData) {
            _name = soldierLevelupData.Name;
            // The icon movie is named "icon." plus the soldier name and is attached as "icon",
            // which finalize detaches by that name.
            _attachLWF(_iconTarget, "icon_big." + _name, "icon");
            _numLv.setNum(soldierLevelupData.NumLv);
            _isUnLock = soldierLevelupData.IsUnLock;
            // A max-level soldier counts as locked, so setDisableSheet leaves the row alone.
            if (soldierLevelupData.IsMaxLevel) {
                _isUnLock = false;
            }
            _numPrice.setIcon(soldierLevelupData.TypePrice);
            _numPrice.setNum(soldierLevelupData.NumPrice);
            _numPriceNotEnough.setIcon(soldierLevelupData.TypePrice);
            _numPriceNotEnough.setNum(soldierLevelupData.NumPrice);
            // Below max level, the price style follows affordability. At max level, both price
            // movies are hidden and the lvMax marker is attached instead of a sheet.
            if (!soldierLevelupData.IsMaxLevel) {
                if (soldierLevelupData.IsEnough == true) {
                    _numPriceNotEnough.setVisible(false);
                    _numPrice.setVisible(true);
                } else {
                    _numPrice.setVisible(false);
                    _numPriceNotEnough.setVisible(true);
                }

                if (!_isUnLock) {
                    // _disableSheet is assigned only inside the attach callback, so
                    // hasDisableSheet reports false until that callback has run.
                    mc.AttachMovie(LINKAGE_DISABLESHEET, "disableSheet", -1, false, null, delegate (Movie a) {
                        _disableSheet = new DisableSheetSoldierLevelup(a);
                        string txtLocked = string.Empty;
                        if (soldierLevelupData.IsMaxLevel) {
                            txtLocked = MasterText.GetText(13000000);
                        } else {
                            txtLocked = MasterText.GetText(13000001).Replace("#{Level}", soldierLevelupData.ConditionLV.ToString());
                        }
                        // The sheet shows the level this row needs before it unlocks.
                        _disableSheet.init(soldierLevelupData.ConditionLV);
                    }, null, null, null);
                }
            } else {
                mc.AttachMovie(LINKAGE_LV_MAX, "lvMax", -1, false, null, null, null, null, null);
                _numPriceNotEnough.setVisible(false);
                _numPrice.setVisible(false);
            }
        }
        
        /// <summary>
        /// Refreshes an existing row. Price visibility follows the new data, showing the price movie
        /// that matches affordability unless the soldier is at max level.
        /// </summary>
        public void updateData (SoldierLevelupData soldierLevelupData) {
            _numPrice.setIcon(soldierLevelupData.TypePrice);
            _numPrice.setNum(soldierLevelupData.NumPrice);
            _numPriceNotEnough.setIcon(soldierLevelupData.TypePrice);
            _numPriceNotEnough.setNum(soldierLevelupData.NumPrice);
            // At max level, this also hides the price that init would have shown: with IsEnough
            // true and max level, both price movies end hidden.
            if (soldierLevelupData.IsEnough == true) {
                _numPriceNotEnough.setVisible(false);
                _numPrice.setVisible(!soldierLevelupData.IsMaxLevel);
            } else {
                _numPrice.setVisible(false);
                _numPriceNotEnough.setVisible(!soldierLevelupData.IsMaxLevel);
            }
            _numLv.setNum(soldierLevelupData.NumLv);
            _isUnLock = soldierLevelupData.IsUnLock;
            if (soldierLevelupData.IsMaxLevel) {
                _isUnLock = false;
            }
            // Attaches a sheet for locked or max-level rows and replaces _disableSheet with the
            // new wrapper once the attach callback runs; the lvMax marker is not touched here.
            if (!soldierLevelupData.IsUnLock || soldierLevelupData.IsMaxLevel) {
                mc.AttachMovie(LINKAGE_DISABLESHEET, "disableSheet", -1, false, null, delegate (Movie a) {
                    _disableSheet = new DisableSheetSoldierLevelup(a);
                    string txtLocked = string.Empty;
                    if (soldierLevelupData.IsMaxLevel) {
                        txtLocked = MasterText.GetText(13000000);
                    } else {
                        txtLocked = MasterText.GetText(13000001).Replace("#{Level}", soldierLevelupData.ConditionLV.ToString());
                    }
                    _disableSheet.init(soldierLevelupData.ConditionLV);
                }, null, null, null);
            }
        }

        public void setDisableSheet (bool isShowDisableSheet) {
            // Locked and max-level rows are left unchanged, so only unlocked rows can be covered
            // or uncovered.
            if (!_isUnLock) return;
            if (isShowDisableSheet) {
                mc.AttachMovie(LINKAGE_DISABLESHEET, "disableSheet", -1, false, null, delegate (Movie a) {
                    _disableSheet = new DisableSheetSoldierLevelup(a);
                    // This is a plain cover: the level is zeroed and the condition number and text
                    // are hidden.
                    _disableSheet.init(0);
                    _disableSheet.setConditionVisible(false);
                }, null, null, null);
            } else {
                // Detaches only when a sheet exists, so repeated false calls do nothing.
                if (_disableSheet != null) {
                    _disableSheet.finalize();
                    mc.DetachMovie("disableSheet");
                    _disableSheet = null;
                }
            }
        }

        public bool hasDisableSheet () {
        	return _disableSheet != null;
        }
        
        /// <summary>
        /// Passes, in order, the button's left edge, right edge, top edge and bottom edge. Each is
        /// this row's offset plus the button movie's offset, and the far edges also add the button
        /// size times the movie's scale. For example, mc.x 10, button x 200, width 80 and scaleX 1
        /// give 210 and 290.
        /// </summary>
        public SizeData getSizeBtnPrice () {
            float x = mc.x + _btnMcPrice.x;
            float y = (mc.x + _btnMcPrice.x + (_btnP.width * _btnMcPrice.scaleX));
            float w = mc.y + _btnMcPrice.y;
            float h = (mc.y + _btnMcPrice.y + (_btnP.height * _btnMcPrice.scaleY));

            SizeData sizeData = new SizeData(x, y, w, h);

            return sizeData;
        }

		public string getName() {
            return _name;
        }
		    
        public override void finalize () {
            _btnP = null;
            _btnMcPrice = null;
            _iconTarget.DetachLWFObject("icon");
            _iconTarget = null;
            _numLv.finalize();
            _numLv = null;
            if (_disableSheet != null) {
                _disableSheet.finalize();
                mc.DetachMovie("disableSheet");
                _disableSheet = null;
            }
            // The lvMax marker exists only for rows that were at max level in init, so it is
            // looked up by name before it is removed.
            if (mc["lvMax"] != null) {
                mc.DetachLWFObject("lvMax");
            }
            base.finalize();
        }
    }
}
