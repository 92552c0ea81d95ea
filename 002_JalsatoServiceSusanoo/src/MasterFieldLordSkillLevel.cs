/*
 * Lord skill level table keyed by each row's id: numeric name and description values, a charge
 * value, three byte values and seven numeric parameters. Element has no Id property, so the id
 * column only sets the key.
 */
using System;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordSkillLevel :
    MasterBase<uint, MasterFieldLordSkillLevel, MasterFieldLordSkillLevel.Element>
{
    public class Element
    {
		public uint MasterFieldObjectLevelId { get; protected set; }
        public uint Name { get; protected set; }
        public uint Description { get; protected set; }
        public uint Charge { get; protected set; }

        public byte Prologue { get; protected set; }
        public byte Action { get; protected set; }
        public byte Epilogue { get; protected set; }

        public uint Parameter1 { get; protected set; }
        public uint Parameter2 { get; protected set; }
        public uint Parameter3 { get; protected set; }
        public uint Parameter4 { get; protected set; }
        public uint Parameter5 { get; protected set; }
        public uint Parameter6 { get; protected set; }
        public uint Parameter7 { get; protected set; }
    }
}

}
