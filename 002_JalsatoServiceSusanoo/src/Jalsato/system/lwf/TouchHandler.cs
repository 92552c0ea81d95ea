/*
 * Base touch handler whose virtual callbacks do nothing and return false, except drag and pinch,
 * which issue camera commands through CommandEngine. Subclasses override only the callbacks they
 * need, and CanTouch allows touches by default.
 */
using System.Collections.Generic;
using UnityEngine;
using LWF;

namespace jalsato.system.lwf
{
   public class TouchHandler : Jalsato.Ville.EventHandlerBase
   {
      public TouchHandler() { }

      public virtual bool CanTouch()
      {
         return true;
      }

      public virtual bool OnTap(float pX, float pY, float pZ)
      {
         return false;
      }

      public virtual bool OnTouchDown(float pX, float pY, float pZ)
      {
         return false;
      }

      public virtual bool OnTouchUp(float pX, float pY, float pZ, float pDeltaX, float pDeltaY, float pDeltaZ)
      {
         return false;
      }

      public virtual bool OnDrag(float pX, float pY, float pZ, float pDeltaX, float pDeltaY, float pDeltaZ)
      {
         // The drag deltas go to the CameraDragging command in a dictionary keyed dx, dy and dz;
         // the touch position is not passed on.
         Dictionary<string, float> eventParam = new Dictionary<string, float>();
         eventParam["dx"] = pDeltaX;
         eventParam["dy"] = pDeltaY;
         eventParam["dz"] = pDeltaZ;
         Jalsato.Ville.CommandEngine.GetInstance().Execute("CameraDragging", eventParam);
         return false;
      }

      public virtual bool OnFlick(float pX, float pY, float pZ)
      {
         return false;
      }

      public virtual bool OnPinch(float pScreenX1, float pScreenY1, float pScreenX2, float pScreenY2, float pDeltaX1, float pDeltaY1, float pDeltaX2, float pDeltaY2, float pScaleX, float pScaleY)
      {
         // Only the first touch's screen X reaches the CameraPinching command; the other pinch
         // values are not passed on.
         Jalsato.Ville.CommandEngine.GetInstance().Execute("CameraPinching", pScreenX1);
         return false;
      }

      public virtual bool OnCancel()
      {
         return false;
      }

   }

}
