/*
 * Provides a lazily created singleton component on a "MapRoot" GameObject. It holds map-wide flags
 * (battle, replay, soldier placement lock) and the game speed ratio, and runs the lord
 * active-skill cut-in. ActiveSkillPrologueStart shows the cut-in UI and, outside replays, hides
 * the battle selector and cost gauge and locks soldier placement. The cut-in's end event removes
 * the UI, and ActiveSkillPrologueEnd restores the UI and lifts the lock.
 */
using System;
using UnityEngine;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Map
{
    public class MapRootObject : MonoBehaviour
    {
        public static MapRootObject Instance
        {
            get
            {
                // The first access creates the GameObject. Destroy clears sInst, so the next
                // access builds a fresh one.
                if (sInst == null)
                {
                    GameObject obj = new GameObject("MapRoot");
                    sInst = (MapRootObject)obj.AddComponent<MapRootObject>();
                }
                return sInst;
            }
        }

        private bool isActive = true;
        private bool isCutInDisplaying;
        private float ratio;  // 1=100%スピード、2=200%スピード
        private BattleCutIn cutin;
        private string cutInUIName;

        public bool IsReplay;
		public bool IsReplayOfDefense;
        public bool CannotPutSoldier;
        public bool IsBattle;

        private void Awake()
        {
            // Starts at normal speed. The setter ignores zero and negative values, so the ratio
            // always stays positive.
            GameFrameRateRatio = 1;
            cutin = null;
        }
        public bool Active
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

        public bool IsCutInDisplaying
        {
            get { return isCutInDisplaying; }
        }

        public float GameFrameRateRatio
        {
            get
            {
                return ratio;
            }
            set
            {
                if (value > 0)
                {
                    ratio = value;

                    // cutin is only set inside the AddUI callback, and that callback applies the
                    // current ratio itself, so a change made before then is not lost.
                    if (cutin != null)
                    {
                        cutin.SetFrameRateRatio(ratio);
                    }
                }
            }
        }

        public void Destroy()
        {
            // sInst is cleared first so that Instance never hands out the component being
            // destroyed.
            sInst = null;
            Destroy(this.gameObject);
        }
        public void ActiveSkillPrologueStart(bool isDarkLord, String lordName)
        {
            // force remove cutin
            if (isCutInDisplaying)
            {
                // Clearing the old end handler keeps it from later resetting cutin,
                // isCutInDisplaying and cutInUIName, which by then belong to the new cut-in.
                if (cutin != null)
                {
                    cutin.ClearEH(BattleCutInEvent.ON_END_CUT_IN);
                }
                ViewEngine.GetInstance().RemoveUI(cutInUIName);

                isCutInDisplaying = false;
                cutin = null;
            }

            if (isDarkLord)
            {
                cutInUIName = "BattleCutIn.darkLord";
            }
            else
            {
                cutInUIName = "BattleCutIn.lord";
            }

            // Set before AddUI because cutin is only assigned inside the callback; the end handler
            // resets both.
            isCutInDisplaying = true;
            ViewEngine.GetInstance().AddUI(cutInUIName,
                (object c) =>
                {
                    cutin = c as BattleCutIn;
                    cutin.SetFrameRateRatio(GameFrameRateRatio);

                    if (isDarkLord)
                    {
                        cutin.showDarkLordCutIn();
                    }
                    else
                    {
                        cutin.showLordCutIn(lordName);
                    }

                    cutin.AddEH(BattleCutInEvent.ON_END_CUT_IN, delegate()
                    {
                        cutin.ClearEH(BattleCutInEvent.ON_END_CUT_IN);
                        ViewEngine.GetInstance().RemoveUI(cutInUIName);

                        isCutInDisplaying = false;
                        cutin = null;
                    });
                }, null, ViewEngine.DepthParams[ViewEngine.Depth.CUTIN]);

            // Replays skip the player UI changes and the soldier placement lock.
            if (!IsReplay)
            {
                if (ViewEngine.GetInstance().GetUIController<BattleCharaSelector>("battleCharaSelector") != null)
                {
                    ViewEngine.GetInstance().GetUIController<BattleCharaSelector>("battleCharaSelector").IsCutInActive = true;
                    ViewEngine.GetInstance().GetUIController<BattleCharaSelector>("battleCharaSelector").HideByActiveSkill();
                }

				if(ViewEngine.GetInstance().GetUIController<BattleAfter>("battleAfter") != null)
                {
                    ViewEngine.GetInstance().GetUIController<BattleAfter>("battleAfter").HideCharaCostGauge();
                }

                CannotPutSoldier = true;
            }
        }

        public void ActiveSkillPrologueEnd(bool isDarkLord)
        {
            // Mirrors the start: it shows the cost gauge and selector again, unfreezes the
            // selector and lifts the placement lock, again only outside replays.
            if (!IsReplay)
            {
				if(ViewEngine.GetInstance().GetUIController<BattleAfter>("battleAfter") != null)
                {
                    ViewEngine.GetInstance().GetUIController<BattleAfter>("battleAfter").ShowCharaCostGauge();
                }
				
                if (ViewEngine.GetInstance().GetUIController<BattleCharaSelector>("battleCharaSelector") != null)
                {
                    ViewEngine.GetInstance().GetUIController<BattleCharaSelector>("battleCharaSelector").ShowByActiveSkill();
                    ViewEngine.GetInstance().GetUIController<BattleCharaSelector>("battleCharaSelector").Unfreeze();
                }
				
                CannotPutSoldier = false;
            }
        }
        private static MapRootObject sInst = null;
    }
}
