/*
 * Drives one soldier cell: its icon, make count, level, price, required-level lock, and the look
 * of its make and info buttons. It takes no input itself. The scroll hit-tests the rectangles from
 * getMakeBtnSize and getInfoBtnSize, then calls pressMake, releaseMake, pressInfo and releaseInfo
 * to play the matching frames. Lock, capacity and materia state decide what is shown and whether
 * canPushButton allows a make.
 */
namespace Jalsato.Service.Susanoo.Ui {
	using UnityEngine;
	
	internal class BarrackMenuSelectUnit : ViewBase {
		
		private NumDigit3 _num;
		
		private SubButton _btnMake;
		
		private SubButton _btnInfo;
		
		private LWF.Movie _black;
		
		private NumDigit2 _level;
		
		private LWF.Movie _target;
		
		private NumPrice _price;
		
		private LWF.Movie _txtBtn;
		
		private LWF.Movie _requiredLevel;
		
		private NumDigit2 _requiredLevelNum;
		
		private bool _isEnoughMaterial;
		
		private bool _isOverCapacity;
		
		/// <summary>
		/// Starts true, so the setters that initialize calls before storing the real value still
		/// update the visuals.
		/// </summary>
		private bool _isUnlock = true;
		
		public int numMake;
		
		public string name;
		
		public BarrackMenuSelectUnit(LWF.Movie mc) : 
				base(mc) {
			this._num = new NumDigit3(this.mc.SearchMovieInstance("num", true));
			this._btnMake = new SubButton(this.mc.SearchMovieInstance("btnMake", true));
			this._btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfo", true));
			this._black = this.mc.SearchMovieInstance("black", true);
			this._level = new NumDigit2(this.mc.SearchMovieInstance("level", true));
			this._target = this.mc.SearchMovieInstance("target", true);
			this._price = new NumPrice(this._btnMake.mc.SearchMovieInstance("numPrice", true));
			this._txtBtn = this._btnMake.mc.SearchMovieInstance("txt", true);
			this._requiredLevel = this.mc.SearchMovieInstance("requiredLevel", true);
			this._requiredLevelNum = new NumDigit2(this._requiredLevel.SearchMovieInstance("num", true));
		}
		
		/// <summary>
		/// Order matters. setIsEnoughMaterial runs before _isUnlock is stored, so on a new unit it
		/// always updates the price and text. setIsOverCapacity runs after and is skipped for a
		/// locked unit. Locked units keep the required-level label and black cover visible.
		/// </summary>
		public void initialize(string name, int numMake, int level, int numMateria, int requiredLevel, bool isUnlock, bool isEnoughMaterial, bool isOverCapacity) {
			this._btnInfo.init();
			this._btnMake.init();
			this.setLwf(name);
			this.setNum(numMake);
			this.setLevel(level);
			this.setRequiredLevel(requiredLevel);
			this.setMateria(numMateria);
			this.setIsEnoughMaterial(isEnoughMaterial);
			this._isUnlock = isUnlock;
			this.setIsOverCapacity(isOverCapacity);
			if (isUnlock) {
				this._requiredLevel.Visible = false;
				this._black.Visible = false;
			}
		}
		
		/// <summary>
		/// Materia is not checked here, so a make can be pressed without enough of it.
		/// </summary>
		public bool canPushButton() {
			return (!this._isOverCapacity && this._isUnlock);
		}
		
		/// <summary>
		/// Shows the text label instead of the price when materia is short; a locked unit keeps its
		/// current display.
		/// </summary>
		public void setIsEnoughMaterial(bool isEnoughMaterial) {
			this._isEnoughMaterial = isEnoughMaterial;
			if (!this._isUnlock)
				return;
			this._txtBtn.Visible = !this._isEnoughMaterial;
			this._price.setVisible(this._isEnoughMaterial);
		}
		
		public void setLwf(string name) {
			this.name = name;
			_attachLWF(this._target, "icon_big." + name, "icon_big." + name, null, false);
		}
		
		/// <summary>
		/// Over capacity dims the whole cell to half alpha; a locked unit's alpha is left as is.
		/// </summary>
		public void setIsOverCapacity(bool boo) {
			this._isOverCapacity = boo;
			if (!this._isUnlock)
				return;
			if (!this._isOverCapacity) {
				this.setAlpha(1f);
			}
			else {
				this.setAlpha(0.5f);
			}
		}
		
		/// <summary>
		/// A count of zero hides the number; decrementNum does not stop at zero.
		/// </summary>
		public void setNum(int value) {
			this.numMake = value;
			if ((value == 0)) {
				this._num.setVisible(false);
			}
			else {
				this._num.setVisible(true);
				this._num.setNum(value);
			}
		}
		
		public void incrementNum() {
			this.setNum((this.numMake + 1));
		}
		
		public void decrementNum() {
			this.setNum((this.numMake - 1));
		}
		
		public void setLevel(int value) {
			this._level.setNum(value);
		}
		
		public void setMateria(int value) {
			this._price.setIcon("materia");
			this._price.setNum(value);
		}
		
		public void setRequiredLevel(int value) {
			this._requiredLevelNum.setNum(value);
		}
		
		/// <summary>
		/// Rectangle in the parent grid's space: cell position plus button offset, with a fixed 54
		/// by 55 size. The make button uses 193 by 54.
		/// </summary>
		public SizeData getInfoBtnSize() {
			float minX = (this.mc.x + this._btnInfo.mc.x);
			float maxX = ((this.mc.x + this._btnInfo.mc.x) 
						+ 54f);
			float minY = (this.mc.y + this._btnInfo.mc.y);
			float maxY = ((this.mc.y + this._btnInfo.mc.y) 
						+ 55f);
			SizeData size = new SizeData(minX, maxX, minY, maxY);
			return size;
		}
		
		public SizeData getMakeBtnSize() {
			float minX = (this.mc.x + this._btnMake.mc.x);
			float maxX = ((this.mc.x + this._btnMake.mc.x) 
						+ 193f);
			float minY = (this.mc.y + this._btnMake.mc.y);
			float maxY = ((this.mc.y + this._btnMake.mc.y) 
						+ 54f);
			SizeData size = new SizeData(minX, maxX, minY, maxY);
			return size;
		}
		
		public void pressInfo() {
			this._btnInfo.mc.GotoAndPlay("press");
		}
		
		public void releaseInfo() {
			this._btnInfo.mc.GotoAndPlay("release");
		}
		
		public void pressMake() {
			this._btnMake.mc.GotoAndPlay("press");
		}
		
		public void releaseMake() {
			this._btnMake.mc.GotoAndPlay("release");
		}

		public override void finalize() {
			this._num.finalize();
			this._num = null;
			this._btnMake.finalize();
			this._btnMake = null;
			this._btnInfo.finalize();
			this._btnInfo = null;
			this._black = null;
			this._level.finalize();
			this._level = null;
			// Detaches the icon by the name given to setLwf, so name must not change after setLwf.
			this._target.DetachLWFObject(("icon_big." + this.name));
			this._target = null;
			this._price.finalize();
			this._price = null;
			this._txtBtn = null;
			this._requiredLevel = null;
			this._requiredLevelNum.finalize();
			this._requiredLevelNum = null;
		}
	}
}
