/*
 * Shows a message dialog with close, OK and go-to-list buttons. The constructor centres it and
 * hides it at alpha 0 with a starting scale; init sets the text, wires the buttons and tweens it
 * in. Each button only dispatches one RuneLimitDialogEvent name, so the owner decides what happens
 * and must call finalize.
 */
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
using LWF;

internal class RuneLimitDialog : ViewBase
{
	
	private SubButton _btnClose;
	private SubButton _btnOK;
	private SubButton _btnGoRuneList;
	
	private float _mcScale;
	private float _width ;
	private float _height;
	
	public RuneLimitDialog(Movie mc , float width, float height, bool isTablet) : base(mc)
	{
		_btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseRuneLimitDialog"));
		_btnGoRuneList = new SubButton(this.mc.SearchMovieInstance("btnGoRuneListRuneLimitDialog"));
		_btnOK = new SubButton(this.mc.SearchMovieInstance("btnOKRuneLimitDialog"));
		
		// ScreenParameters.GuiScaleがたぶん2/3で固定なので仕方ないのでコードで。
		if (isTablet) 
		{
			// On tablets the movie is drawn 1.5 times larger while the stored size is cut to about
			// two thirds.
			_mcScale 	= 1.5f;
			_width 		= width*0.666666f;
			_height 		= height*0.666666f;
		}
		else
		{
			_mcScale	= 1.0f;
			_width 		= width;
			_height 		= height;
		}
		
		// Position uses the width and height as passed, not the adjusted copies.
		setX( width/2 );
		setY( height/2);
		
		this.mc.alpha = 0;
		// Starts at _mcScale divided by BLACK_FRONT_ALPHA; the tween in init brings it to
		// _mcScale.
		this.mc.scaleX = this.mc.scaleY = _mcScale/BLACK_FRONT_ALPHA;
		
		this.mc.Visible = false;
	}
	
	public void init(bool isRuneLimit, string message)
	{
		string mes = message;
		setTxt("txt1", mes);
		
		RuneLimitDialog self = this;
		_btnClose.AddEH(SubButton.PRESS, () =>
		                {
			self._close();
		});
		
		_btnClose.init();
		
		_btnGoRuneList.AddEH(SubButton.PRESS, () =>
		                     {
			self._goRuneList();
		});
		
		_btnGoRuneList.init();
		
		_btnOK.AddEH(SubButton.PRESS, () =>
		             {
			self._ok();
		});
		
		_btnOK.init();
		
		mc.Visible = true;
		// Fades and scales in over a duration of 6 after a delay of 1, with back-out easing, so it
		// briefly overshoots before settling.
		LWFTween.AddTween(mc).Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6).Delay(1).SetEasing(Tween.Easing.Back.Out).Start();
	}
	
	
	
	private void _close()
	{
		DispatchE(RuneLimitDialogEvent.CLOSE);
	}
	
	private void _goRuneList()
	{
		DispatchE(RuneLimitDialogEvent.GO_RUNE_LIST);
	}
	
	
	private void _ok()
	{
		DispatchE(RuneLimitDialogEvent.OK);
	}

	public override void finalize()
	{
		// Each PRESS handler is removed before its button is finalized.
		_btnClose.ClearEH(SubButton.PRESS);
		_btnClose.finalize();
		_btnClose = null;
		
		_btnGoRuneList.ClearEH(SubButton.PRESS);
		_btnGoRuneList.finalize();
		_btnGoRuneList = null;
		
		_btnOK.ClearEH(SubButton.PRESS);
		_btnOK.finalize();
		_btnOK = null;

		base.finalize();
	}
	
}

/// <summary>
/// Event names dispatched by RuneLimitDialog, for listeners to match against.
/// </summary>
internal class RuneLimitDialogEvent
{
	public const string CLOSE = "CLOSE_RuneLimitDialogEvent";
	public const string GO_RUNE_LIST = "GO_RUNE_LIST_RuneLimitDialogEvent";
	public const string OK = "OK_RuneLimitDialogEvent";
	
}
}
