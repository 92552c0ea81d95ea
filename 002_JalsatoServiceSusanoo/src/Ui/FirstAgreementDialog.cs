/*
 * Builds the first-start terms dialog from an LWF movie and pops it in with a tween. Its three
 * buttons dispatch AGREEMENT, PRIVACY or START. The constructor only finds the buttons and leaves
 * the movie centred, transparent, shrunk and hidden. init must follow to attach the handlers and
 * show the dialog.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Terms dialog of the first start: the terms and privacy buttons open the pages, the start
	/// button accepts them.
	/// </summary>
	public class FirstAgreementDialog : ViewBase
	{
		SubButton _btnAgreement;
		SubButton _btnPrivacy;
		SubButton _btnStart;
		float _mcScale;

		public FirstAgreementDialog(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnAgreement = new SubButton(this.mc.SearchMovieInstance("btnAgreementFirstAgreementDialog"));
			_btnPrivacy = new SubButton(this.mc.SearchMovieInstance("btnPrivacyFirstAgreementDialog"));
			_btnStart = new SubButton(this.mc.SearchMovieInstance("btnStartFirstAgreementDialog"));

			// Tablets show the dialog at 1.5 times the size; the tween in init ends at this scale.
			_mcScale = isTablet ? 1.5f : 1.0f;
			setX(width / 2.0f);
			setY(height / 2.0f);
			this.mc.alpha = 0.0f;
			// Starts at _mcScale times BLACK_FRONT_ALPHA from ViewBase, so the tween in init
			// scales from this value up to _mcScale.
			this.mc.scaleX = this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;
			this.mc.Visible = false;
		}

		public void init()
		{
			_btnAgreement.AddEH(SubButton.PRESS, () => { DispatchE(FirstAgreementDialogEvent.AGREEMENT); });
			_btnAgreement.init();
			_btnPrivacy.AddEH(SubButton.PRESS, () => { DispatchE(FirstAgreementDialogEvent.PRIVACY); });
			_btnPrivacy.init();
			_btnStart.AddEH(SubButton.PRESS, () => { DispatchE(FirstAgreementDialogEvent.START); });
			_btnStart.init();

			mc.Visible = true;
			// Fades to full alpha and scales to _mcScale over 6 units after a delay of 1; Back.Out
			// overshoots the target slightly before it settles.
			LWFTween.AddTween(mc).Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6).Delay(1).SetEasing(TweenLWF.Tween.Easing.Back.Out).Start();
		}
	}
}
