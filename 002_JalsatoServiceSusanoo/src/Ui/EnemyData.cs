/*
 * Holds one opponent's profile, built either from a response dictionary or directly from a
 * materia, orb, name and league tuple. Each value has a get/set pair except the league, which has
 * only a getter.
 */
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Ui
{
    class EnemyData
    {
        private int _id;
        private string _name;
        private int _lv;
        private int _materia;
        private int _orb;
        private int _win;
        private int _lose;
        private string _league;

        ///<summary>
        ///response
        ///</summary>
        public EnemyData(object obj, int id)
        {
            // The argument must be a Dictionary<string, object>, or the cast throws. Each of the
            // six keys read below must be present and hold a string for name and a boxed int for
            // the rest, or the lookup or unboxing throws. The league is not read here, so it stays
            // null.
            Dictionary<string, object> dic = (Dictionary<string, object>)obj;

            _id = id;
            _name = (string)dic["name"];
            _lv = (int)dic["lv"];
            _materia = (int)dic["materia"];
            _orb = (int)dic["orb"];
            _win = (int)dic["win"];
            _lose = (int)dic["lose"];

        }
        // 自分の情報で作りたい
        public EnemyData(int materia, int orb, string name, string league)
        {
            // This path leaves the id, level, wins and losses at 0.
            _materia = materia;
            _orb = orb;
            _name = name;
            _league = league;
        }

        public int getId() { return _id; }
        public void setId(int value) { _id = value; }
        public string getName() { return _name; }
        public void setName(string value) { _name = value; }
        public int getLv() { return _lv; }
        public void setLv(int value) { _lv = value; }
        public int getMateria() { return _materia; }
        public void setMateria(int value) { _materia = value; }
        public int getOrb() { return _orb; }
        public void setOrb(int value) { _orb = value; }
        public int getWin() { return _win; }
        public void setWin(int value) { _win = value; }
        public int getLose() { return _lose; }
        public void setLose(int value) { _lose = value; }
        public string getLeague() { return _league; }
    }
}
