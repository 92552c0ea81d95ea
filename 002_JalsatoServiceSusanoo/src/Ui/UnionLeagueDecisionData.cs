/*
 * Declares three private string fields and an empty constructor, with nothing else defined on it.
 */
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui{
    public class UnionLeagueDecisionData
    {

        private string unionName;
        private string leaderName;
        private string flagName;

        public UnionLeagueDecisionData()
        {
        }




    }
}
