/*
 * Vertical counterpart of the edge scroller: left and right columns of four or five pieces wrap
 * between 0 and maxY so each column looks endless. The fifth piece of each column is optional;
 * without it, the ring closes from piece 4 back to piece 1. setMove shifts every present piece,
 * then runs the wrap pass once for each whole sizeMax moved, plus one.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class PaperEdgeRow : ViewBase
	{
		Movie _left1;
		Movie _left2;
		Movie _left3;
		Movie _left4;
		Movie _left5;
		Movie _right1;
		Movie _right2;
		Movie _right3;
		Movie _right4;
		Movie _right5;
		float _leftH1;
		float _leftH2;
		float _leftH3;
		float _leftH4;
		float _leftH5;
		float _rightH1;
		float _rightH2;
		float _rightH3;
		float _rightH4;
		float _rightH5;
		float _maxY;
		
		int loopMax;
		float sizeMax;
		
		/// <summary>
		/// lhArr and rhArr need at least four heights, and a fifth is read only when present.
		/// sizeMax comes from the left heights only.
		/// </summary>
		public PaperEdgeRow(Movie mc, ListEx<float> lhArr, ListEx<float> rhArr, float maxY) : base(mc)
		{
			this._left1 = this.mc.SearchMovieInstance("left1", true);
			this._left2 = this.mc.SearchMovieInstance("left2", true);
			this._left3 = this.mc.SearchMovieInstance("left3", true);
			this._left4 = this.mc.SearchMovieInstance("left4", true);
			// left5 and right5 stay null when those child movies are not found, and every later
			// use checks for that.
			if (this.mc.SearchMovieInstance("left5", true) != null)
			{
				this._left5 = this.mc.SearchMovieInstance("left5", true);
			}
			this._right1 = this.mc.SearchMovieInstance("right1", true);
			this._right2 = this.mc.SearchMovieInstance("right2", true);
			this._right3 = this.mc.SearchMovieInstance("right3", true);
			this._right4 = this.mc.SearchMovieInstance("right4", true);
			if (this.mc.SearchMovieInstance("right5", true) != null)
			{
				this._right5 = this.mc.SearchMovieInstance("right5", true);
			}
			this._leftH1 = lhArr[0];
			this.sizeMax = this._leftH1;
			
			this._leftH2 = lhArr[1];
			if (this.sizeMax < this._leftH2)
			{
				this.sizeMax = this._leftH2;
			}
			this._leftH3 = lhArr[2];
			if (this.sizeMax < this._leftH3)
			{
				this.sizeMax = this._leftH3;
			}
			this._leftH4 = lhArr[3];
			if (this.sizeMax < this._leftH4)
			{
				this.sizeMax = this._leftH4;
			}
			if (lhArr.Length >= 5)
			{
				this._leftH5 = lhArr[4];
				if (this.sizeMax < this._leftH5)
				{
					this.sizeMax = this._leftH5;
				}
			}
			this._rightH1 = rhArr[0];
			this._rightH2 = rhArr[1];
			this._rightH3 = rhArr[2];
			this._rightH4 = rhArr[3];
			if (rhArr.Length >= 5)
			{
				this._rightH5 = rhArr[4];
			}
			this._maxY = maxY;
		}
		
		public void setMove(float moveY)
		{
			// For moveY 250 and sizeMax 100, this gives 2 + 1 = 3 wrap passes.
			this.loopMax = (int)(Mathf.Abs(moveY) / this.sizeMax) + 1;
			
			this._left1.y += moveY;
			this._left2.y += moveY;
			this._left3.y += moveY;
			this._left4.y += moveY;
			if (this._left5 != null)
			{
				this._left5.y += moveY;
			}
			
			this._right1.y += moveY;
			this._right2.y += moveY;
			this._right3.y += moveY;
			this._right4.y += moveY;
			if (this._right5 != null)
			{
				this._right5.y += moveY;
			}
			
			for (var i = 0; i < this.loopMax; i++)
			{
				this.setMoveSub();
			}
		}
		
		private void setMoveSub()
		{
			// A piece above the top edge (y below minus its height) is placed under the last piece
			// of its ring: piece 5 if present, otherwise piece 4.
			if (this._left1.y < -this._leftH1)
			{
				if (this._left5 == null)
				{
					this._left1.y = this._left4.y + this._leftH4;
				}
				else
				{
					this._left1.y = this._left5.y + this._leftH5;
				}
			}
			else if (this._left1.y > this._maxY - this._leftH1)
			{
				// A piece past maxY minus its height is placed directly above its successor, at
				// the successor's y minus its own height.
				this._left1.y = this._left2.y - this._leftH1;
			}
			if (this._left2.y < -this._leftH2)
			{
				this._left2.y = this._left1.y + this._leftH1;
			}
			else if (this._left2.y > this._maxY - this._leftH2)
			{
				this._left2.y = this._left3.y - this._leftH2;
			}
			
			if (this._left3.y < -this._leftH3)
			{
				this._left3.y = this._left2.y + this._leftH2;
			}
			else if (this._left3.y > this._maxY - this._leftH3)
			{
				this._left3.y = this._left4.y - this._leftH3;
			}
			
			if (this._left4.y < -this._leftH4)
			{
				
				this._left4.y = this._left3.y + this._leftH3;
			}
			else if (this._left4.y > this._maxY - this._leftH4)
			{
				// Moving down, piece 4 goes above piece 5 when that piece exists. Otherwise it
				// wraps above piece 1.
				if (this._left5 == null)
				{
					this._left4.y = this._left1.y - this._leftH4;
				}
				else
				{
					this._left4.y = this._left5.y - this._leftH4;
				}
				
			}
			
			// Piece 5 closes the ring: it follows piece 4 and precedes piece 1.
			if (this._left5 != null)
			{
				
				if (this._left5.y < -this._leftH5)
				{
					
					this._left5.y = this._left4.y + this._leftH4;
				}
				else if (this._left5.y > this._maxY - this._leftH5)
				{
					this._left5.y = this._left1.y - this._leftH5;
				}
			}
			
			
			// The right column wraps the same way with its own heights and optional fifth piece.
			if (this._right1.y < -this._rightH1)
			{
				if (this._right5 == null)
				{
					this._right1.y = this._right4.y + this._rightH4;
				}
				else
				{
					this._right1.y = this._right5.y + this._rightH5;
				}
			}
			else if (this._right1.y > this._maxY - this._rightH1)
			{
				this._right1.y = this._right2.y - this._rightH1;
			}
			if (this._right2.y < -this._rightH2)
			{
				this._right2.y = this._right1.y + this._rightH1;
			}
			else if (this._right2.y > this._maxY - this._rightH2)
			{
				this._right2.y = this._right3.y - this._rightH2;
			}
			if (this._right3.y < -this._rightH3)
			{
				this._right3.y = this._right2.y + this._rightH2;
			}
			else if (this._right3.y > this._maxY - this._rightH3)
			{
				this._right3.y = this._right4.y - this._rightH3;
			}
			if (this._right4.y < -this._rightH4)
			{
				this._right4.y = this._right3.y + this._rightH3;
			}
			else if (this._right4.y > this._maxY - this._rightH4)
			{
				if (this._right5 == null)
				{
					this._right4.y = this._right1.y - this._rightH4;
				}
				else
				{
					this._right4.y = this._right5.y - this._rightH4;
				}
			}
			
			if (this._right5 != null)
			{
				if (this._right5.y < -this._rightH5)
				{
					this._right5.y = this._right4.y + this._rightH4;
				}
				else if (this._right5.y > this._maxY - this._rightH5)
				{
					this._right5.y = this._right1.y - this._rightH5;
				}
			}
			
		}
		
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		public override void finalize()
		{
			// Piece references are cleared. The container itself is stopped by the base finalize.
			this._left1 = null;
			this._left2 = null;
			this._left3 = null;
			this._left4 = null;
			if (this._left5 != null)
			{
				this._left5 = null;
			}
			this._right1 = null;
			this._right2 = null;
			this._right3 = null;
			this._right4 = null;
			if (this._right5 != null)
			{
				this._right5 = null;
			}
			
			base.finalize();
		}
	}
}
