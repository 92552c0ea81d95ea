/*
 * Carries everything shown for one stage: its ids, number and name, destroy values, orb and
 * materia amounts, a dark-lord flag, and the dark-lord and rune entries. There are no setters, but
 * the two lists are held by reference. Their elements can therefore still change through
 * StageDarkLordData.SetHpAndRestTime and StageRuneData.SetIsObtained.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class ShowStageData
    {
        private uint _areaId;
        private uint _stageId;
        private int _stageNum;
        private string _stageName;
        private int _destroy;
        private int _destroyLv;
        private uint _orb;
        private uint _materia;
        private bool _isDarklord;
        private ListEx<StageDarkLordData> _darklordDataArr;
        private ListEx<StageRuneData> _runeDataArr;

        public ShowStageData(uint areaId, uint stageId, int stageNum, string stageName, int destroy, int destroyLv,
                             uint orb, uint materia, bool isDarklord, ListEx<StageDarkLordData> darklordDataArr, ListEx<StageRuneData> runeDataArr)
        {
            _areaId = areaId;
            _stageId = stageId;
            _stageNum = stageNum;
            _stageName = stageName;
            _destroy = destroy;
            _destroyLv = destroyLv;
            // Orb and materia are unsigned here, so negative amounts cannot be carried.
            _orb = orb;
            _materia = materia;
            // The dark-lord flag and the dark-lord list are stored independently, and nothing here
            // checks that a true flag comes with a non-empty list.
            _isDarklord = isDarklord;
            _darklordDataArr = darklordDataArr;
            _runeDataArr = runeDataArr;
        }

        public uint AreaId {
            get { return _areaId; }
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

        public int Destroy {
            get { return _destroy; }
        }

        public int DestroyLv {
            get { return _destroyLv; }
        }

        public uint Orb {
            get { return _orb; }
        }

        public uint Materia {
            get { return _materia; }
        }

        public bool IsDarklord {
            get { return _isDarklord; }
        }

        public ListEx<StageDarkLordData> DarklordDataArr {
            get { return _darklordDataArr; }
        }

        public ListEx<StageRuneData> RuneDataArr {
            get { return _runeDataArr; }
        }
    }
}
