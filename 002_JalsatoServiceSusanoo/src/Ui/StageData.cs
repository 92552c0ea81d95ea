/*
 * Holds the data for one stage inside an area: id, number and name, progress flags, damage values,
 * materia and orb amounts, rune counts and the dark lord's name. The constructor sets every value
 * once and each is exposed through a getter with no setter, so a change in progress needs a new
 * instance.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class StageData
    {
        private uint _stageId;
        private int _stageNum;
        private string _stageName;
        private bool _isYet;
        private bool _isNew;
        private bool _isClear;
        private bool _isDarkLord;
        private bool _isLastStage;
        private int _damageNum;
        private int _damageLv;
        private uint _materiaNum;
        private uint _orbNum;
        private int _numGetRune;
        private int _numAllRune;
        private string _darkLordName;

        /// <summary>
        /// Parameters are taken positionally in field order. Several neighbours share a type, so
        /// swapping isYet and isNew, or materiaNum and orbNum, still compiles.
        /// </summary>
        public StageData(uint stageId, int stageNum, string stageName, bool isYet, bool isNew, bool isClear, bool isDarkLord, bool isLastStage,
                         int damageNum, int damageLv, uint materiaNum, uint orbNum, int numGetRune, int numAllRune, string darkLordName)
        {
            _stageId = stageId;
            _stageNum = stageNum;
            _stageName = stageName;
            _isYet = isYet;
            _isNew = isNew;
            _isClear = isClear;
            _isDarkLord = isDarkLord;
            _isLastStage = isLastStage;
            _damageNum = damageNum;
            _damageLv = damageLv;
            _materiaNum = materiaNum;
            _orbNum = orbNum;
            _numGetRune = numGetRune;
            _numAllRune = numAllRune;
            _darkLordName = darkLordName;
        }

        public uint StageId {
            get { return _stageId; }
        }

        public int StageNum {
            get { return _stageNum; }
        }

        public string StageName {
            get { return _stageName; }
        }

        public bool IsYet {
            get { return _isYet; }
        }

        public bool IsNew {
            get { return _isNew; }
        }

        public bool IsClear {
            get { return _isClear; }
        }

        public bool IsDarkLord {
            get { return _isDarkLord; }
        }

        public bool IsLastStage {
            get { return _isLastStage; }
        }
        public int DamageNum {
            get { return _damageNum; }
        }

        public int DamageLv {
            get { return _damageLv; }
        }
        public uint MateriaNum {
            get { return _materiaNum; }
        }
        public uint OrbNum {
            get { return _orbNum; }
        }

        /// <summary>
        /// The obtained and total rune counts are stored separately and never compared, so nothing
        /// here keeps NumGetRune at or below NumAllRune.
        /// </summary>
        public int NumGetRune {
            get { return _numGetRune; }
        }

        public int NumAllRune {
            get { return _numAllRune; }
        }

        /// <summary>
        /// The name is kept whatever IsDarkLord says, and nothing ties the two together.
        /// </summary>
        public string DarkLordName {
            get { return _darkLordName; }
        }
    }
}
