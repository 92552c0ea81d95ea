/*
 * Shows one player row in the multi-player record: a name, a three-digit percentage and an info
 * button whose press dispatches ON_INFO with the player's id as the second array element.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using System;
	using UnityEngine;
	using LWF;

	//戦績に出るユーザー	
	internal class UserUnitBattleResultMulti: ViewBase
	{
		private SubButton _btnInfo;
		private NumDigit3 _numPercent;
		
		private int _id;
		
		private ulong playerId;
		
		private string TXT_nameSelf = "txtNameSelf";
		private string TXT_name = "txtName";
		
		public static string ON_INFO = "ON_INFO_UserUnitBattleResultMulti";
		
		public UserUnitBattleResultMulti(Movie mc): base(mc)
		{
			this._btnInfo = new SubButton((Movie)this.mc.SearchMovieInstance("btnInfoBattleResultMulti", true));
			
			this._numPercent = new NumDigit3((Movie)this.mc.SearchMovieInstance("numPercent", true) );
		}

		/// <summary>
		/// The name goes to txtNameSelf for the local player and to txtName otherwise, and the
		/// other field is cleared. The press handler is registered before _btnInfo.init, and
		/// finalize clears it.
		/// </summary>
		public void init(int id, ulong playerId, string userName, bool isSelf, int percentNum) {
			
			
			this._id = id;
			this.playerId = playerId;
			
			if (isSelf) {
				this.setTxt(TXT_name, String.Empty);
				this.setTxt(TXT_nameSelf, userName);
			}else {
				this.setTxt(TXT_name, userName);
				this.setTxt(TXT_nameSelf, String.Empty);
			}
			this._numPercent.setNum(percentNum);
			
			UserUnitBattleResultMulti self = this;
			
			this._btnInfo.AddEH(SubButton.PRESS, () => {
				self._btnInfo.enable();
				
				self.DispatchEventE(new object[] {ON_INFO, self.playerId});
				
			});
			this._btnInfo.init();
		}
		
		public override void finalize()
		{
			this._btnInfo.ClearEH(SubButton.PRESS);
			this._btnInfo.finalize();
			this._btnInfo = null;
			
			this._numPercent.finalize();
			this._numPercent = null;
			
			base.finalize();
		}
		
	}
}
