/*
 * Wraps a button movie that switches between its def, disable, press and release frames and
 * reports a hit box for touch tests. setIsEnable only records the flag and shows the matching
 * frame; it does not block presses itself.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
using LWF;
using UnityEngine;
	
internal class BtnCancelRuneScroll : ViewBase
{
	private Movie _btnMc;
	private Button _btn;
	
	private bool _isEnable;
	
	public BtnCancelRuneScroll(Movie mc) : base(mc)
	{
		_btnMc = this.mc.SearchMovieInstance("btnMc");
		_btn = ButtonSearcher.search(_btnMc, "btn");
	}
	
	public void init()
	{
		mc.GotoAndStop("def");
	}
	
	/**
	 * 押せないのかどうか
	 * ここではグレーになるかどうを返しているはず
	 **/
	public void setIsEnable(bool boo)
	{
		_isEnable = boo;
		
		if(_isEnable)
		{
			mc.GotoAndStop("def");
		}
		else
		{
			mc.GotoAndStop("disable");
		}
		
	}
	
	/**
	 * 押せないのかどうか
	 * ここではグレーになるかどうを返しているはず
	 **/
	public bool getIsEnable()
	{
		return _isEnable;
	}
	
	/**
	 * サイズが返ってくる
	 **/
	public SizeData getSize()
	{
		float minX = mc.x;
		// The box starts at the outer movie's position and spans the inner button's size times the
		// inner clip's scale only; for example, width 100 at scaleX 1.5 gives maxX = x + 150.
		float maxX = mc.x + (_btn.width * _btnMc.scaleX);
		float minY = mc.y;
		float maxY = mc.y + (_btn.height * _btnMc.scaleY);
		SizeData sizeData = new SizeData(minX, maxX, minY, maxY);
		return sizeData;
	}
	

	// ボタンを押した時のモーション開始
	public void press ()
	{
		mc.GotoAndPlay("press");
	}
	
	/**
	 * Releaseの時の処理
	 **/
	public void release ()
	{
		mc.GotoAndPlay("release");
	}
	
	public override void finalize()
	{
		_btn = null;
		_btnMc = null;
		base.finalize();
	}
}
}
