/*
 * Makes two horizontal strips of six edge pieces, "top" and "under", scroll endlessly. Each piece
 * that leaves the 0..maxX range is moved to the other end of its strip. The constructor caches
 * each piece's width and the largest top width. setMove shifts every piece by the same amount,
 * then repeats the wrap pass enough times to catch up with a move longer than one piece. Pieces
 * form a ring 1→2→…→6→1, and each wrap places a piece flush against its neighbour in that ring.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class PaperEdgeCol : ViewBase
	{
		Movie _top1;
		Movie _top2;
		Movie _top3;
		Movie _top4;
		Movie _top5;
		Movie _top6;
		Movie _under1;
		Movie _under2;
		Movie _under3;
		Movie _under4;
		Movie _under5;
		Movie _under6;
		float _topW1;
		float _topW2;
		float _topW3;
		float _topW4;
		float _topW5;
		float _topW6;
		float _underW1;
		float _underW2;
		float _underW3;
		float _underW4;
		float _underW5;
		float _underW6;
		float _maxX;
		
		int loopMax;
		float sizeMax;
		
		/// <summary>
		/// twArr and uwArr are read at indexes 0 to 5 for pieces 1 to 6, so each needs six entries.
		/// sizeMax is taken from top widths only.
		/// </summary>
		public PaperEdgeCol(Movie mc, ListEx<float> twArr, ListEx<float> uwArr, float maxX) : base(mc)
		{
			this._top1 = this.mc.SearchMovieInstance("top1", true);
			this._top2 = this.mc.SearchMovieInstance("top2", true);
			this._top3 = this.mc.SearchMovieInstance("top3", true);
			this._top4 = this.mc.SearchMovieInstance("top4", true);
			this._top5 = this.mc.SearchMovieInstance("top5", true);
			this._top6 = this.mc.SearchMovieInstance("top6", true);
			this._under1 = this.mc.SearchMovieInstance("under1", true);
			this._under2 = this.mc.SearchMovieInstance("under2", true);
			this._under3 = this.mc.SearchMovieInstance("under3", true);
			this._under4 = this.mc.SearchMovieInstance("under4", true);
			this._under5 = this.mc.SearchMovieInstance("under5", true);
			this._under6 = this.mc.SearchMovieInstance("under6", true);
			
			
			this._topW1 = twArr[0];
			// Running maximum of the top widths. For example, widths 40, 60, 50 give sizeMax 60.
			this.sizeMax = this._topW1;
			this._topW2 = twArr[1];
			if (this.sizeMax < this._topW2)
			{
				this.sizeMax = this._topW2;
			}
			this._topW3 = twArr[2];
			if (this.sizeMax < this._topW3)
			{
				this.sizeMax = this._topW3;
			}
			this._topW4 = twArr[3];
			if (this.sizeMax < this._topW4)
			{
				this.sizeMax = this._topW4;
			}
			this._topW5 = twArr[4];
			if (this.sizeMax < this._topW5)
			{
				this.sizeMax = this._topW5;
			}
			this._topW6 = twArr[5];
			if (this.sizeMax < this._topW6)
			{
				this.sizeMax = this._topW6;
			}
			this._underW1 = uwArr[0];
			this._underW2 = uwArr[1];
			this._underW3 = uwArr[2];
			this._underW4 = uwArr[3];
			this._underW5 = uwArr[4];
			this._underW6 = uwArr[5];
			
			this._maxX = maxX;
			
		}
		
		/// edgeを動かす
		public void setMove(float moveX)
		{
			// Gives one wrap pass per whole sizeMax moved, plus one. For moveX -130 and sizeMax
			// 60, that is 2 + 1 = 3 passes. A move of 0 still runs one pass.
			this.loopMax = (int)(Mathf.Abs(moveX) / this.sizeMax) + 1;
			this._top1.x += moveX; 
			this._top2.x += moveX; 
			this._top3.x += moveX; 
			this._top4.x += moveX; 
			this._top5.x += moveX; 
			this._top6.x += moveX; 
			this._under1.x += moveX; 
			this._under2.x += moveX; 
			this._under3.x += moveX; 
			this._under4.x += moveX; 
			this._under5.x += moveX; 
			this._under6.x += moveX;
			for (var i = 0; i < this.loopMax; i++)
			{
				this.setMoveSub();
			}
		}
		
		/// edgeを動かしている背景が端に行ったときに反対側の端に表示したりする
		/// control側で、moveに引き渡す量が大きい場合は複数回呼ぶ
		public void setMoveSub()
		{
			// A piece fully past the left edge (x below minus its width) goes right after its ring
			// predecessor, at predecessor x plus predecessor width. A piece past maxX minus its
			// width goes just before its successor, at successor x minus its own width. Pieces are
			// checked in order, so a later piece already sees earlier ones placed in this pass.
			if (this._top1.x < -this._topW1)
			{
				this._top1.x = this._top6.x + this._topW6;
			}
			else if (this._top1.x > this._maxX - this._topW1)
			{
				this._top1.x = this._top2.x - this._topW1;
			}
			if (this._top2.x < -this._topW2)
			{
				this._top2.x = this._top1.x + this._topW1;
			}
			else if (this._top2.x > this._maxX - this._topW2)
			{
				this._top2.x = this._top3.x - this._topW2;
			}
			if (this._top3.x < -this._topW3)
			{
				this._top3.x = this._top2.x + this._topW2;
			}
			else if (this._top3.x > this._maxX - this._topW3)
			{
				this._top3.x = this._top4.x - this._topW3;
			}
			if (this._top4.x < -this._topW4)
			{
				this._top4.x = this._top3.x + this._topW3;
			}
			else if (this._top4.x > this._maxX - this._topW4)
			{
				this._top4.x = this._top5.x - this._topW4;
			}
			if (this._top5.x < -this._topW5)
			{
				this._top5.x = this._top4.x + this._topW4;
			}
			else if (this._top5.x > this._maxX - this._topW5)
			{
				this._top5.x = this._top6.x - this._topW5;
			}
			if (this._top6.x < -this._topW6)
			{
				this._top6.x = this._top5.x + this._topW5;
			}
			else if (this._top6.x > this._maxX - this._topW6)
			{
				this._top6.x = this._top1.x - this._topW6;
			}
			// The under strip wraps by the same rules using its own widths.
			if (this._under1.x < -this._underW1)
			{
				this._under1.x = this._under6.x + this._underW6;
			}
			else if (this._under1.x > this._maxX - this._underW1)
			{
				this._under1.x = this._under2.x - this._underW1;
			}
			if (this._under2.x < -this._underW2)
			{
				this._under2.x = this._under1.x + this._underW1;
			}
			else if (this._under2.x > this._maxX - this._underW2)
			{
				this._under2.x = this._under3.x - this._underW2;
			}
			if (this._under3.x < -this._underW3)
			{
				this._under3.x = this._under2.x + this._underW2;
			}
			else if (this._under3.x > this._maxX - this._underW3)
			{
				this._under3.x = this._under4.x - this._underW3;
			}
			if (this._under4.x < -this._underW4)
			{
				this._under4.x = this._under3.x + this._underW3;
			}
			else if (this._under4.x > this._maxX - this._underW4)
			{
				this._under4.x = this._under5.x - this._underW4;
			}
			if (this._under5.x < -this._underW5)
			{
				this._under5.x = this._under4.x + this._underW4;
			}
			else if (this._under5.x > this._maxX - this._underW5)
			{
				this._under5.x = this._under6.x - this._underW5;
			}
			if (this._under6.x < -this._underW6)
			{
				this._under6.x = this._under5.x + this._underW5;
			}
			else if (this._under6.x > this._maxX - this._underW6)
			{
				this._under6.x = this._under1.x - this._underW6;
			}
		}
		
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		public override void finalize()
		{
			// Only the piece references are released here. The container is stopped and released
			// by the base finalize.
			this._top1 = null;
			this._top2 = null;
			this._top3 = null;
			this._top4 = null;
			this._top5 = null;
			this._top6 = null;
			this._under1 = null;
			this._under2 = null;
			this._under3 = null;
			this._under4 = null;
			this._under5 = null;
			this._under6 = null;
			
			base.finalize();
		}
	}
}
