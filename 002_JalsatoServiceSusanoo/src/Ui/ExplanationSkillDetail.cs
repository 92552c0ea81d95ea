/*
 * Shows a skill explanation text above a vertical stack of effect rows. Each row is a movie
 * attached under the targetExplanation child and wrapped in an EffectSkillDetail. init must run
 * before finalize, which finalizes every row and detaches it by the same name it was attached
 * with.
 */
using Jalsato;
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
	internal class ExplanationSkillDetail : ViewBase {

		private LWF.Movie _targetExplanation;
		private ListEx<EffectSkillDetail> _effectSkillDetailArr;

		private string LINKAGE_SKILL_EFFECT = "_skillDetail_skillEffect";
		
		public ExplanationSkillDetail (LWF.Movie mc) : base (mc) {
			
			_targetExplanation = mc.SearchMovieInstance("targetExplanation", true);
		}
		
		/// <summary>
		/// Row i is attached as "effect" + i and placed at y = effectHeight * i; with effectHeight
		/// 40, the third row (i = 2) sits at 80.
		/// </summary>
		public void init(string skillExplanationStr, ListEx<SkillDetailEffectData> skillEffects, float effectHeight) {
			float count = skillEffects.Length;
			setTxt("txtExplanation", skillExplanationStr);
			this._effectSkillDetailArr = new ListEx<EffectSkillDetail>();
			{ var i=0; for (var e=count; i<e; i++) { var skillEffect=skillEffects[i];
				{ var p = this;
				_targetExplanation.AttachMovie(LINKAGE_SKILL_EFFECT, "effect" + i, -1, false, null, (LWF.Movie nextMoveiClip) => {
						EffectSkillDetail effectSkillDetail = new EffectSkillDetail(nextMoveiClip);
						effectSkillDetail.init(skillEffect);
						effectSkillDetail.setY(effectHeight * i);
						p._effectSkillDetailArr.Add(effectSkillDetail);
				});
			} }}
		}
		
		/// <summary>
		/// Shifts the whole view, not single rows, by moveY.
		/// </summary>
		public void setMove(float moveY) {
			this.mc.y += moveY;
		}
		
		public override void finalize() {
			var count = this._effectSkillDetailArr.Length;
			{ var i=0; for (var e=count; i<e; i++) { var effectSkillDetail=this._effectSkillDetailArr[i];
				effectSkillDetail.finalize();
				_targetExplanation.DetachMovie("effect" + i);
				effectSkillDetail = null;
			} }
			this._effectSkillDetailArr = null;
			this._targetExplanation = null;
			
			base.finalize();
		}
	}
}
