/*
 * Holds one area's display state as a snapshot filled entirely by the constructor. It stores the
 * area's id and number, three progress flags, whether a dark lord is present and that lord's name.
 * Only the not-yet flag can change afterwards.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class AreaData
    {
        private uint _areaId;
        private int _areaNum;
        private bool _isYet;
        private bool _isNew;
        private bool _isClear;
        private bool _isDarkLord;
        private string _darkLordName;

        public AreaData(uint areaId, int areaNum, bool isYet, bool isNew, bool isClear, bool isDarkLord, string darkLordName)
        {
            _areaId = areaId;
            _areaNum = areaNum;
            _isYet = isYet;
            _isNew = isNew;
            _isClear = isClear;
            _isDarkLord = isDarkLord;
            _darkLordName = darkLordName;
        }

        public uint AreaId {
            get { return _areaId; }
        }

        public int AreaNum {
            get { return _areaNum; }
        }

        public bool IsYet {
            get { return _isYet; }
        }

        /// <summary>
        /// This is the only setter in the class. The other flags stay as the constructor received
        /// them, so a changed clear or new state needs a new instance.
        /// </summary>
        public void SetIsYet(bool value) {
            _isYet = value;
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

        public string DarkLordName {
            get { return _darkLordName; }
        }
    }
}
