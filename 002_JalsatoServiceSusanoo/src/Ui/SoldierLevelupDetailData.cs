/*
 * Immutable bundle of everything SoldierLevelupDetail needs. It holds the levels, the remaining
 * time, now, next and max values for damage, HP and cost, the price with its type and
 * affordability, and the unlock condition data. All values come in through the constructor and are
 * read through getters. IsMaxLV is the only derived value.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class SoldierLevelupDetailData {
        private string soldierName;
        private int nowLV;
        private int nextLV;
        private int maxLV;
        /// <summary>
        /// Remaining time, passed unchanged to both the before and after panels.
        /// </summary>
        private int restTime;

        /// <summary>
        /// Now, next and max values form one triple per stat, and each triple feeds one upgrade
        /// gauge.
        /// </summary>
        private int numNowDamage;
        private int numNowHP;
        private int numNowCost;

        private int numNextDamage;
        private int numNextHP;
        private int numNextCost;

        private int numMaxDamage;
        private int numMaxHP;
        private int numMaxCost;

        /// <summary>
        /// Price, affordability and currency type, shown by both panels.
        /// </summary>
        private int numPrice;
        private bool isEnough;
        private string typePrice;

        /// <summary>
        /// Unlock state, with the building name and level it depends on, passed only to the before
        /// panel.
        /// </summary>
        private bool unlock;
        private string conditionBuildName;
        private int conditionBuildLv;

        public SoldierLevelupDetailData (
            string soldierName, 
            int nowLV, 
            int nextLV, 
            int maxLV, 
            int restTime,
            int numNowDamage,
            int numNowHP,
            int numNowCost,
            int numNextDamage,
            int numNextHP,
            int numNextCost,
            int numMaxDamage,
            int numMaxHP,
            int numMaxCost,
            int numPrice,
            bool isEnough,
            string typePrice,
            bool unlock,
            string conditionBuildName,
            int conditionBuildLv
        ) {
            this.soldierName = soldierName;
            this.nowLV = nowLV;
            this.nextLV = nextLV;
            this.maxLV = maxLV;
            this.restTime = restTime;

            this.numNowDamage = numNowDamage;
            this.numNowCost = numNowCost;
            this.numNowHP = numNowHP;
            this.numNowCost = numNowCost;

            this.numNextDamage = numNextDamage;
            this.numNextHP = numNextHP;
            this.numNextCost = numNextCost;

            this.numMaxDamage = numMaxDamage;
            this.numMaxHP = numMaxHP;
            this.numMaxCost = numMaxCost;

            this.numPrice = numPrice;
            this.isEnough = isEnough;
            this.typePrice = typePrice;

            this.unlock = unlock;
            this.conditionBuildName = conditionBuildName;
            this.conditionBuildLv = conditionBuildLv;
        }

        public string SoldierName {
            get {
                return soldierName;
            }
        }

        public int NowLV {
            get {
                return nowLV;
            }
        }

        public int NextLV {
            get {
                return nextLV;
            }
        }

        public int MaxLV {
            get {
                return maxLV;
            }
        }

        /// <summary>
        /// True only when the current level equals the cap: nowLV 10 with maxLV 10 gives true,
        /// nowLV 9 gives false, and a nowLV above maxLV also gives false. When true, initBefore
        /// shows the max digits in the limit display.
        /// </summary>
        public bool IsMaxLV {
            get {
                return maxLV == this.NowLV;
            }
        }

        public int RestTime {
            get {
                return restTime;
            }
        }

        public int NumNowDamage {
            get {
                return numNowDamage;
            }
        }

        public int NumNowHP {
            get {
                return numNowHP;
            }
        }

        public int NumNowCost {
            get {
                return numNowCost;
            }
        }

        public int NumNextDamage {
            get {
                return numNextDamage;
            }
        }

        public int NumNextHP {
            get {
                return numNextHP;
            }
        }

        public int NumNextCost {
            get {
                return numNextCost;
            }
        }

        public int NumMaxDamage {
            get {
                return numMaxDamage;
            }
        }

        public int NumMaxHP {
            get {
                return numMaxHP;
            }
        }

        public int NumMaxCost {
            get {
                return numMaxCost;
            }
        }

        public int NumPrice {
            get {
                return numPrice;
            }
        }

        public bool IsEnough {
            get {
                return isEnough;
            }
        }

        public string TypePrice {
            get {
                return typePrice;
            }
        }

        public bool Unlock {
            get {
                return unlock;
            }
        }

        public string ConditionBuildName {
            get {
                return conditionBuildName;
            }
        }

        public int ConditionBuildLv {
            get {
                return conditionBuildLv;
            }
        }
    }
}
