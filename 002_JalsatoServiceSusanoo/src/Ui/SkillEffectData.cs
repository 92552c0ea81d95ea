/*
 * Describes one scroll row in SkillEdit: its level, disabled and new flags, and one EffectData per
 * button in the row. Disabled rows are skipped in touch hit-tests.
 */
using Jalsato;
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
	public class SkillEffectData {

		private int numLv;
		private bool isDisable;
		private bool isNew;
		private ListEx<EffectData> effectDataArr;
		
		public SkillEffectData (int numLv, bool isDisable, bool isNew, ListEx<EffectData> effectDataArr) {
			this.numLv = numLv;
			this.isDisable = isDisable;
			this.isNew = isNew;
			this.effectDataArr = effectDataArr;
		}
		
		public int NumLv {get { return numLv ;}}
		public bool IsDisable {get { return isDisable ;}}
		public bool IsNew {get { return isNew ;}}
		public ListEx<EffectData> EffectDataArr {get { return effectDataArr ;}}
	}
}
