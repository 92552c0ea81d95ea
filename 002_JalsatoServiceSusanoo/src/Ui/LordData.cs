/*
 * Holds one lord's profile parsed from a response dictionary, including three equipped-rune slots
 * that callers address by index 0 to 2 through getEquipRune and setEquipRune. The id and display
 * order have getters only, while the other fields can be replaced after parsing.
 */
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Ui
{
    public class LordData
    {
        private uint _fieldObjectId;
        private string _name;
        private string _jName;
        private int _numLv;
        private bool _isNew;
        private int _numEnableRune;
        private ulong _equipRune1;
        private ulong _equipRune2;
        private ulong _equipRune3;
        private int _displayOrder;

        public LordData(object obj)
        {
            // Each key must be present, and its value must be boxed as exactly the type it is
            // unboxed to here (uint, int, bool or ulong), or the unboxing throws.
            Dictionary<string, object> dic = (Dictionary<string, object>)obj;

            _fieldObjectId = (uint)dic["fieldObjectId"];
            _name = (string)dic["name"];
            _jName = (string)dic["jName"];
            _numLv = (int)dic["numLv"];
            _isNew = (bool)dic["isNew"];
            _numEnableRune = (int)dic["numEnableRune"];
            _equipRune1 = (ulong)dic["equipRune1"];
            _equipRune2 = (ulong)dic["equipRune2"];
            _equipRune3 = (ulong)dic["equipRune3"];
            _displayOrder = (int)dic["displayOrder"];
        }

        public uint getFieldObjectId(){ return _fieldObjectId; }

        public string getName(){ return _name; }
        public void setName(string value) { _name = value; }

        public string getJName(){ return _jName; }
        public void setJName(string value) { _jName = value; }

        public int getNumLv(){ return _numLv; }
        public void setNumLv(int value) { _numLv = value; }

        public bool getIsNew(){ return _isNew; }
        public void setIsNew(bool value) { _isNew = value; }

        public int getNumEnableRune(){ return _numEnableRune; }
        public void setNumEnableRune(int value) { _numEnableRune = value; }

        public int getDisplayOrder(){ return _displayOrder; }

        /// <summary>
        /// Any index outside 0 to 2 falls through the switch and returns the first slot, so
        /// getEquipRune(5) gives the same value as getEquipRune(0).
        /// </summary>
        public ulong getEquipRune(int i){
            switch(i){
                case 0: return _equipRune1;
                case 1: return _equipRune2;
                case 2: return _equipRune3;
            }
            return _equipRune1;
        }

        /// <summary>
        /// Copies the values in list order into slots 0, 1 and 2. A two-element list leaves slot 2
        /// as it was.
        /// </summary>
        public void setEquipRune(ListEx<ulong> valueArr){
            for(int i = 0, length = valueArr.Length; i < length; ++i){
                setEquipRune(i, valueArr[i]);
            }
        }

        /// <summary>
        /// An index outside 0 to 2 matches no case and changes nothing, so list elements past the
        /// third are dropped.
        /// </summary>
        public void setEquipRune(int i, ulong value){
            switch(i){
                case 0: _equipRune1 = value; break;
                case 1: _equipRune2 = value; break;
                case 2: _equipRune3 = value; break;
            }
        }
    }

}
