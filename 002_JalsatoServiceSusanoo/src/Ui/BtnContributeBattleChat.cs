/*
 * Phrase button that shows a BattleChatPhraseData's text through setTxt and keeps its id and text,
 * so a press handler can read them back through getTxtId and getTxt.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class BtnContributeBattleChat : SubButton
	{
		public  BtnContributeBattleChat(Movie mc) : base(mc)
		{
		}
		private uint          _txtId;
		private string        _txtContribute;

		public uint getTxtId() {return _txtId;}
		public string getTxt() {return _txtContribute;}

		public void setContributeTxt(BattleChatPhraseData contributeTxt)
		{
			setTxt (contributeTxt.text);
			_txtId                 = contributeTxt.textId;
			_txtContribute         = contributeTxt.text;
		}
	}
}
