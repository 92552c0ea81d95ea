/*
 * Drives two LWF-backed view units for a rune list. The checkbox unit picks a movie frame from the
 * rune's equipped-lord name and favorite flag, and shows either a lord icon, a check state or the
 * "def" frame. The effect row attaches target and effect icons and shows one value on either a
 * percent or a plain number display. Each unit attaches child LWF objects while it is used and
 * detaches them in finalize before releasing its fields.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui{
	////===========================================================
	//// Check Box
	////===========================================================

	internal class CheckBoxRuneUnit: ViewBase{
		private LWF.Movie _iconTarget;
		private RuneData _runeData;

		public CheckBoxRuneUnit(LWF.Movie mc):base(mc){
			_iconTarget=this.mc.SearchMovieInstance("iconTarget",true);
		}

		/// <summary>
		/// init must run before the mode and check methods, because they all read _runeData.
		/// </summary>
		public void init(RuneData runeData){
			_runeData=runeData;
			changeNormalMode();
		}

		public void changeNormalMode(){
			// With no lord name the unit sits on "def" and is hidden; otherwise the lord's small
			// icon is attached under the name "icon".
			if(_runeData.getEquipLordName()==string.Empty){
				mc.GotoAndStop("def");
				setVisible(false);
			}else{
				_attachLWF(_iconTarget,"icon_s."+_runeData.getEquipLordName(),"icon");
				setVisible(true);
				mc.GotoAndStop("lord");
			}
		}

		public void changeCheckMode(){
			setVisible(true);
			// Runes with a lord name keep their current frame; only the others switch to "no" when
			// favorite or to "def".
			if(_runeData.getEquipLordName()==string.Empty){
				if(_runeData.getIsFavorite()){
					mc.GotoAndStop("no");
				}else{
					mc.GotoAndStop("def");
				}
			}
		}

		public void setCheck(bool boo){
			// Runes with a lord name or the favorite flag ignore check changes, so the frame
			// changeCheckMode chose stays.
			if(_runeData.getEquipLordName()!=string.Empty){
				return;
			}
			if(_runeData.getIsFavorite()){
				return;
			}
			if(boo){
				mc.GotoAndStop("check");
			}else{
				mc.GotoAndStop("def");
			}
		}

		public override void finalize(){
			// The icon is attached only when a lord name was present, so its existence is checked
			// before detaching.
			if(_iconTarget["icon"]!=null){
				_iconTarget.DetachLWFObject("icon");
			}
			_iconTarget=null;
			_runeData=null;
			base.finalize();
		}
	}


	internal class RuneEffectUnitRuneList: ViewBase{
		private LWF.Movie _targetIcon1;
		private LWF.Movie _targetIcon2;
		private NumDigit8 _numValue;
		private NumDigit3 _numPercent;


		public RuneEffectUnitRuneList (LWF.Movie mc):base(mc){
			_numValue=new NumDigit8(this.mc.SearchMovieInstance("numValue",true));
			_numPercent=new NumDigit3(this.mc.SearchMovieInstance("numPercent",true));
			_targetIcon1=this.mc.SearchMovieInstance("targetIcon1",true);
			_targetIcon2=this.mc.SearchMovieInstance("targetIcon2",true);
		}

		public void init(string target,string effect,bool isPercent,int value){
			_attachLWF(_targetIcon1,"icon_rune."+target,"icon1");
			_attachLWF(_targetIcon2,"icon_rune."+effect,"icon2");
			// Only one number display shows the value, and the other is hidden.
			if(isPercent){
				_numPercent.setNum(value);
				_numValue.setVisible(false);
			}else{
				_numValue.setNum(value);
				_numPercent.setVisible(false);
			}
		}

		public override void finalize(){
			if(_targetIcon1["icon1"]!=null){
				_targetIcon1.DetachLWFObject("icon1");
			}
			if(_targetIcon2["icon2"]!=null){
				_targetIcon2.DetachLWFObject("icon2");
			}
			_targetIcon1=null;
			_targetIcon2=null;
			_numPercent.finalize();
			_numPercent=null;
			_numValue.finalize();
			_numValue=null;
			base.finalize();
		}
	}


}
