/*
 * Holds one dark lord shown on a stage: master ids, names, hit points, remaining time and reward
 * text. Everything is fixed at construction except hit points and remaining time, which change
 * together through one method.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class StageDarkLordData
    {
        private uint _masterFieldObjectId;
        private uint _masterWorldFieldLayoutId;
        private string _name;
        private string _jName;
        private int _hp;
        private int _maxHp;
        private int _restTime;
        private string _reward;

        public StageDarkLordData(uint masterFieldObjectId, uint masterWorldFieldLayoutId, string name, string jName, int hp, int maxHp, int restTime, string reward)
        {
            _masterFieldObjectId = masterFieldObjectId;
            _masterWorldFieldLayoutId = masterWorldFieldLayoutId;
            _name = name;
            _jName = jName;
            _hp = hp;
            _maxHp = maxHp;
            _restTime = restTime;
            _reward = reward;
        }

        /// <summary>
        /// Updates both values in one call. The maximum stays as constructed, and the new hp is not
        /// checked against it or against zero, so the caller must keep hp between 0 and MaxHp if
        /// the display needs that.
        /// </summary>
        public void SetHpAndRestTime(int hp, int restTime){
            _hp = hp;
            _restTime = restTime;
        }

        public uint MasterFieldObjectId {
            get { return _masterFieldObjectId; }
        }

        public uint MasterWorldFieldLayoutId {
            get { return _masterWorldFieldLayoutId; }
        }

        public string Name {
            get { return _name; }
        }

        public string JName {
            get { return _jName; }
        }

        public int Hp {
            get { return _hp; }
        }

        public int MaxHp {
            get { return _maxHp; }
        }

        public int RestTime {
            get { return _restTime; }
        }

        public string Reward {
            get { return _reward; }
        }
    }
}
