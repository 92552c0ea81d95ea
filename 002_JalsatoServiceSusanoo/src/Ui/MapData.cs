/*
 * Groups one map's id, its list of areas in the order given and a map-level clear flag. All three
 * are fixed at construction, and the area list is kept by reference, not copied.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class MapData
    {
        private uint _mapId;
        private ListEx<AreaData> _areaDataArr;
        private bool _isClear;

        public MapData(uint mapId, ListEx<AreaData> areaDataArr, bool isClear)
        {
            _mapId = mapId;
            _areaDataArr = areaDataArr;
            _isClear = isClear;
        }

        public uint MapId {
            get { return _mapId; }
        }

        public ListEx<AreaData> AreaDataArr {
            get { return _areaDataArr; }
        }

        public bool IsClear {
            get { return _isClear; }
        }
    }
}
