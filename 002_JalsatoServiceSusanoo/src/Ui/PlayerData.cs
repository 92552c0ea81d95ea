/*
 * Parses a response dictionary into two lists of SoldierData: every entry under the soldier key,
 * and at most the first six entries under the lord key. Lord entries are therefore read with the
 * soldier fields name, lv, num and cost.
 */
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Ui
{
    class PlayerData
    {
        private ListEx<SoldierData> _soldierArr;
        private ListEx<SoldierData> _lordArr;

        ///<summary>
        ///response
        ///</summary>
        public PlayerData(object obj)
        {
            Dictionary<string, object> dic = (Dictionary<string, object>)obj;

            _soldierArr = new ListEx<SoldierData>();
            ListEx<object> soldier = (ListEx<object>)dic["soldier"];
            int soldierLength = soldier.Length;
            for(int i = 0; i < soldierLength; ++i){
                SoldierData soldierData = new SoldierData(soldier[i]);
                _soldierArr.Add(soldierData);
            }

            _lordArr = new ListEx<SoldierData>();
            ListEx<object> lord = (ListEx<object>)dic["lord"];
            int lordLength = lord.Length;
            // Caps the lord count: a response with eight lord entries yields a list of six, and
            // fewer than six are kept as they are.
            if(lordLength > 6) lordLength = 6;
            for(int i = 0; i < lordLength; ++i){
                SoldierData soldierData = new SoldierData(lord[i]);
                _lordArr.Add(soldierData);
            }

        }

        public ListEx<SoldierData> getSoldierArr(){ return _soldierArr; }
        public void setSoldierArr(ListEx<SoldierData> value) { _soldierArr = value; }

        public ListEx<SoldierData> getLordArr(){ return _lordArr; }
        public void setLordArr(ListEx<SoldierData> value) { _lordArr = value; }
    }

}
