/*
 * Drives the shop item detail popup: the name area, the description text, the optional count and
 * build-time block, a price button and a close button. init lays the popup out by item type,
 * attaches the item's own LWF into the target slot, and wires the buttons so that presses are
 * raised as BUY_SHOP or CLOSE_SHOP events through DispatchE. finalize needs init to have run
 * first, since it looks up the attached movie by the stored item's label.
 */
using LWF;
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    class DetailView : ViewBase
    {
        private ButtonPrice _btnBuy = null;
        private SubButton _btnClose = null;
        private Movie _txtInfoMc = null;
        private Movie _nameMc = null;
        private DetailTimeAndBuild _detailOther;
        private Movie _target = null;
        private ItemData _itemData = null;

        public DetailView(Movie mc) : base(mc)
        {
            this._btnBuy = new ButtonPrice(this.mc.SearchMovieInstance("btnBuyDetailView"));
            this._btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseDetailView"));
            this._detailOther = new DetailTimeAndBuild(this.mc.SearchMovieInstance("detailOther"));
            this._txtInfoMc = this.mc.SearchMovieInstance("txtInfoMc");
            this._nameMc = this.mc.SearchMovieInstance("nameMc");

            this._target = this.mc["target"];
        }

        public void init(ItemData itemData, string type, bool isEnable)
        {
			// "LORD" shows the name as a frame of nameMc and hides the count block. Every other
			// type writes the name as text and uses frame "empty". The description moves up to y
			// 89 whenever the count block is hidden and sits at y 149 when it is shown.
			switch (type) {
			case "LORD":
				this._detailOther.setVisible(false);
				this.setTxt("txtName", "");

				this._nameMc.GotoAndStop(itemData.getLabel());
				this._txtInfoMc.y = 89;
				break;
			case "OTHERS":
				// Items for which IsShield or IsRuneLimit is true get the same layout as LORD,
				// except that the name is shown as text.
				if (AnimalMain.Instance.UserData.IsShield(itemData.getId()) || AnimalMain.Instance.UserData.IsRuneLimit(itemData.getId())) {
					this._detailOther.setVisible(false);
					this._nameMc.GotoAndStop("empty");
					this.setTxt("txtName", itemData.getName());
					this._txtInfoMc.y = 89;
				} else {
					this._detailOther.setVisible(true);
					this._detailOther.init(itemData);
					this._nameMc.GotoAndStop("empty");
					this.setTxt("txtName", itemData.getName());
					this._txtInfoMc.y = 149;

				}
				break;
			default:
				this._detailOther.setVisible(true);
				this._detailOther.init(itemData);
				this._nameMc.GotoAndStop("empty");
				this.setTxt("txtName", itemData.getName());
				this._txtInfoMc.y = 149;

				break;
			}

            this._itemData = itemData;

            // The movie is attached under the item's label, which is the key finalize uses to stop
            // and detach it again.
            this._attachLWF(this._target, "shopDetail." + itemData.getLabel(), itemData.getLabel(), null, false);

            DetailView self = this;
            // The handlers capture self, so later presses call back into this instance until
            // ClearEH removes them.
            this._btnClose.AddEH(SubButton.PRESS, () =>
            {
                self._close();
            });
            this._btnClose.init();

            this._btnBuy.AddEH(SubButton.PRESS, () =>
            {
                self._buy();
            });
            //金額
            this._btnBuy.setPrice(itemData.getType(), itemData.getPrice());
            this._btnBuy.init();

            if (!isEnable)
            {
                this._btnBuy.disable();
            }

            // For id 900800 only, the master-data description is used as a template and its
            // "#{Count}" placeholder is replaced by getInfo(); every other item shows getInfo() as
            // it is.
            if (itemData.getId() == 900800)
            {
                var maintext = MasterText.GetText(MasterFieldObject.GetDescriptionById(itemData.getId()));
                maintext = maintext.Replace("#{Count}", itemData.getInfo());
                this._txtInfoMc.SetText("txtInfo", maintext);
            }
            else
            {
                this._txtInfoMc.SetText("txtInfo", itemData.getInfo());
            }
            

        }

        /// <summary>
        /// Setting isDisable also removes the PRESS handler, so a disabled buy button can no longer
        /// dispatch BUY_SHOP even if it receives a press.
        /// </summary>
        public void setBtnBuy(bool isEnough, bool isDisable)
        {
            this._btnBuy.setEnough(isEnough);
            if (isDisable)
            {
                this._btnBuy.disable();
                this._btnBuy.ClearEH(SubButton.PRESS);
            }
        }

        private void _buy()
        {
            DispatchE("BUY_SHOP");
        }

        private void _close()
        {
            // The handler is removed before dispatching, so a second press arriving before
            // teardown cannot raise CLOSE_SHOP again.
            this._btnClose.ClearEH(SubButton.PRESS);
            // イベントデータに何も登録せずに閉じる
            DispatchE("CLOSE_SHOP");
        }

        public override void finalize()
        {
            // Uses the label stored by init to find the LWF that init attached, and only stops and
            // detaches it when that lookup returns a movie.
            if (this._target[this._itemData.getLabel()] != null)
            {
                this._target[this._itemData.getLabel()].Stop();
                this._target.DetachLWFObject(this._itemData.getLabel());
            }
            this._target = null;

            this._btnClose.ClearEH(SubButton.PRESS);
            this._btnClose = null;
            this._btnBuy.ClearEH(SubButton.PRESS);
            this._btnBuy = null;

            this._detailOther.finalize();
            this._detailOther = null;

            this._nameMc.Stop();
            this._nameMc = null;

            base.finalize();
        }

    }
}
