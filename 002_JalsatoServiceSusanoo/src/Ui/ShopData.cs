/*
 * Parses a shop response dictionary into nine category lists of ItemData, one per key, keeping
 * each category's entries in response order. After parsing, two methods rewrite prices in place.
 * One covers every alchemist item plus matching entries in the others list, and the other covers
 * every rune-case item plus matching others entries, where the info text is also replaced. The
 * getters return the lists held here, so changes a caller makes to them are seen by later price
 * rewrites and by other callers.
 */
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Ui
{
    public class ShopData
    {
        private ListEx<ItemData> _treasureArr;
        private ListEx<ItemData> _resourceArr;
        private ListEx<ItemData> _armyArr;
        private ListEx<ItemData> _defenseArr;
        private ListEx<ItemData> _lordArr;
        private ListEx<ItemData> _othersArr;
        private ListEx<ItemData> _alchemistArr;
        private ListEx<ItemData> _shieldArr;
        private ListEx<ItemData> _runeCaseArr;

        public ShopData(object obj)
        {
            // The argument must be a Dictionary<string, object> containing all nine keys read
            // below, each holding a ListEx<object>. A missing key or a different value type throws
            // before the object is complete.
            Dictionary<string, object> dic = (Dictionary<string, object>)obj;
            int length;

            // Each entry is converted by ItemData's constructor, and an empty response list yields
            // an empty category rather than null.
            _treasureArr = new ListEx<ItemData>();
            ListEx<object> treasure = (ListEx<object>)dic["treasure"];
            length = treasure.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(treasure[i]);
                _treasureArr.Add(itemData);
            }

            _resourceArr = new ListEx<ItemData>();
            ListEx<object> resource = (ListEx<object>)dic["resource"];
            length = resource.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(resource[i]);
                _resourceArr.Add(itemData);
            }

            _armyArr = new ListEx<ItemData>();
            ListEx<object> army = (ListEx<object>)dic["army"];
            length = army.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(army[i]);
                _armyArr.Add(itemData);
            }

            _defenseArr = new ListEx<ItemData>();
            // The key read here is the plural defenses, while the field and getter use the
            // singular name.
            ListEx<object> defense = (ListEx<object>)dic["defenses"];
            length = defense.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(defense[i]);
                _defenseArr.Add(itemData);
            }

            _lordArr = new ListEx<ItemData>();
            ListEx<object> lord = (ListEx<object>)dic["lord"];
            length = lord.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(lord[i]);
                _lordArr.Add(itemData);
            }

            _othersArr = new ListEx<ItemData>();
            ListEx<object> others = (ListEx<object>)dic["others"];
            length = others.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(others[i]);
                _othersArr.Add(itemData);
            }

            _alchemistArr = new ListEx<ItemData>();
            ListEx<object> alchemist = (ListEx<object>)dic["alchemist"];
            length = alchemist.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(alchemist[i]);
                _alchemistArr.Add(itemData);
            }

            _shieldArr = new ListEx<ItemData>();
            ListEx<object> shield = (ListEx<object>)dic["shield"];
            length = shield.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(shield[i]);
                _shieldArr.Add(itemData);
            }

            _runeCaseArr = new ListEx<ItemData>();
            ListEx<object> runecase = (ListEx<object>)dic["runecase"];
            length = runecase.Length;
            for (int i = 0; i < length; ++i) {
                ItemData itemData = new ItemData(runecase[i]);
                _runeCaseArr.Add(itemData);
            }
        }
        public ListEx<ItemData> getTreasureArr(){ return _treasureArr; }
        public ListEx<ItemData> getResourceArr(){ return _resourceArr; }
        public ListEx<ItemData> getArmyArr(){ return _armyArr; }
        public ListEx<ItemData> getDefenseArr(){ return _defenseArr; }
        public ListEx<ItemData> getLordArr(){ return _lordArr; }
        public ListEx<ItemData> getOthersArr(){ return _othersArr; }
        public ListEx<ItemData> getAlchemistArr(){ return _alchemistArr; }
        public ListEx<ItemData> getShieldArr(){ return _shieldArr; }
        public ListEx<ItemData> getRuneCaseArr(){ return _runeCaseArr; }

        /// <summary>
        /// Counts the alchemist list as it is now, including any items a caller added through the
        /// returned list.
        /// </summary>
        public int CountAlchemistArr(){
            return _alchemistArr.Count;
        }

        /// <summary>
        /// Sets the same price on every alchemist item, so with newPrice 300 and four alchemist
        /// items all four report 300. It then scans the others list and applies that price to each
        /// item whose id equals 109000, which may match zero, one or several items.
        /// </summary>
        public void SetAlchemistPrice(int newPrice) {
            foreach(ItemData data in _alchemistArr) {
                data.setPrice(newPrice);						// アイテム情報を書き換え

            }
            foreach(ItemData data in _othersArr) {
                if(data.getId() == 109000) {
                    data.setPrice(newPrice);					// 賢者の究極の石も書き換え
                }
            }
        }

        /// <summary>
        /// Both loops convert newNum to its decimal text and store it as the item info alongside
        /// the new price, so newNum 12 becomes "12". Every rune-case item is rewritten, but in the
        /// others list only items with id 900800 are.
        /// </summary>
        public void SetRuneCasePriceAndInfo(int newNum, int newPrice) {
            foreach (ItemData data in _runeCaseArr) {
                string newNumString = newNum.ToString();

                data.setPrice(newPrice);					// アイテム情報を書き換え
                data.setInfo(newNumString);

            }
            foreach (ItemData data in _othersArr) {
                if (data.getId() == 900800) {
                    string newNumString = newNum.ToString();

                    data.setPrice(newPrice);					// ルーンケース情報も書き換え
                    data.setInfo(newNumString);
                }
            }
        }
    }
}
