/*
 * Carries the data for showing one area: its id, its stages in the order given, and the map and
 * area numbers it sits under. Everything is fixed at construction, though the stage list is held
 * by reference.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class ShowAreaData
    {
        private uint _areaId;
        private ListEx<StageData> _stageDataArr;
        private int _mapNum;
        private int _areaNum;

        public ShowAreaData(uint areaId, ListEx<StageData> stageDataArr, int mapNum, int areaNum)
        {
            _areaId = areaId;
            _stageDataArr = stageDataArr;
            _mapNum = mapNum;
            _areaNum = areaNum;
        }

        public uint AreaId {
            get { return _areaId; }
        }

        public ListEx<StageData> StageDataArr {
            get { return _stageDataArr; }
        }

        public int MapNum {
            get { return _mapNum; }
        }

        public int AreaNum {
            get { return _areaNum; }
        }
    }
}
