/*
 * Rune effect target table: each row, keyed by id, gives an icon, a numeric description value and
 * a TargetTypes value.
 */
using System;
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordRuneEffectTarget :
    MasterBase<uint, MasterFieldLordRuneEffectTarget, MasterFieldLordRuneEffectTarget.Element>
{
    public enum TargetTypes : byte
    {
        UserLord = 0,
        UserSurroundingAllies = 1,
        UserFacility = 2,
        EnemyUnit = 3,
        SurroundingEnemies = 4,
        EnemyAirAttack = 5,
        EnemyLord = 6,
        EnemyWall = 7,
        EnemyMilitaryFacility = 8,
        EnemyFacility = 9,
        EnemyResourceFacility = 10,
        EnemyAll = 11,
        UserAll = 12,
        UserAllLord = 13,
        Special = 14,
    }

    public class Element
    {
		public uint Id { get; protected set; }
        public string Icon { get; protected set; }
        public uint Description { get; protected set; }
        public TargetTypes Type { get; protected set; }

        public bool IsTargetMyself()
        {
            // Only UserLord counts. UserAllLord and UserAll return false, so effects aimed at them
            // add nothing in the rune effect damage helper.
            return Type == TargetTypes.UserLord;
        }
    }
}

}
