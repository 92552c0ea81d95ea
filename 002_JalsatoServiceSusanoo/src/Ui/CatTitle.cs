/*
 * Plays a random rock-paper-scissors pose on the title-screen cat movie each time the movie fires
 * ON_JANKEN_TITLE; init registers that handler and finalize clears it.
 */
using System;
using TweenLWF;
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class CatTitle : ViewBase
    {
        private string ON_JANKEN_TITLE = "ON_JANKEN_TITLE";

        public CatTitle(Movie mc) : base(mc) { }

        public void init()
        {
            lwfSetEventHandler(ON_JANKEN_TITLE,
                               (m, b) =>
                               {
                                    _janken();
                               });
        }

        private void _janken()
        {
            var animPatternList = new ListEx<string>() { "paa", "choki", "guu" };
            // Flooring Random() times 3 gives the list index; for example 0.7 gives 2.1, which
            // floors to 2 and plays "guu".
            string animState = animPatternList[MathEx.Floor( MathEx.Random() * 3)];
            mc.GotoAndPlay(animState);
        }

        public override void finalize()
        {
            lwfClearEventHandler(ON_JANKEN_TITLE);
            base.finalize();
        }
    }
}
