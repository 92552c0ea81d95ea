/*
 * Binds a button's row and column in a grid to up to three callbacks, for focus, unfocus and
 * select. Each Exec method turns the grid position into a flat item index and passes it, with the
 * button, to the matching callback.
 */
using System;
using UnityEngine;
using LWF;

namespace jalsato.system.handler
{
   public class ButtonEventHandler
   {
     
      /// <summary>
      /// The enum values double as indexes into Events, and COUNT sets the array's size.
      /// </summary>
      private enum Event:int {
         FOCUS=0, UNFOCUS, SELECT, COUNT
      }
		public int RowIndex;
		public int ColumnIndex;
		public System.Action<int, LWF.Button> [] Events;

     public ButtonEventHandler(int pRowIndex, int pColumnIndex, System.Action<int, LWF.Button> pFocusEvent,  System.Action<int, LWF.Button> pUnfocusEvent,  System.Action<int, LWF.Button> pSelectEvent)
      {
         this.RowIndex = pRowIndex;
         this.ColumnIndex = pColumnIndex;
         this.Events = new System.Action<int, LWF.Button> [(int)Event.COUNT];
         this.Events [(int)Event.FOCUS] = pFocusEvent;
         this.Events [(int)Event.UNFOCUS] = pUnfocusEvent;
         this.Events [(int)Event.SELECT] = pSelectEvent;
      }
      
      private void execEvent(Event type, int pItemOffset, int pNumberOfColumnsInRow, LWF.Button pButton)
      {
         // A callback passed as null is skipped, so a button can react to only some of the events.
         if (this.Events [(int)type] == null)
         {
            return;
         }
			// The index is row-major: with item offset 10, 4 columns per row, row 2 and column 1,
			// the callback gets 10 + 4*2 + 1 = 19.
			int offset = pItemOffset + (pNumberOfColumnsInRow * this.RowIndex) + this.ColumnIndex;
         // イベントは XY 座標計算済みのものを受け取る
         this.Events [(int)type](offset, pButton);
      }

      public void ExecFocusEvent(int pItemOffset, int pNumberOfColumnsInRow, LWF.Button pButton)
      {
         execEvent(Event.FOCUS, pItemOffset, pNumberOfColumnsInRow, pButton);
      }

      public void ExecUnfocusEvent(int pItemOffset, int pNumberOfColumnsInRow, LWF.Button pButton)
      {
         execEvent(Event.UNFOCUS, pItemOffset, pNumberOfColumnsInRow, pButton);
      }

      public void ExecSelectEvent(int pItemOffset, int pNumberOfColumnsInRow, LWF.Button pButton)
      {
         execEvent(Event.SELECT, pItemOffset, pNumberOfColumnsInRow, pButton);
      }
   }

}
