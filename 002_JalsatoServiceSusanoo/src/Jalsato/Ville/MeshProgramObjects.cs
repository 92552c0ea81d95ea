/*
 * Value type pairing an enable flag with a string-keyed dictionary of MeshProgramObject entries; a
 * default instance leaves the dictionary null.
 */
namespace Jalsato.Ville
{
	public struct MeshProgramObjects
	{
		public bool enable;

		public System.Collections.Generic.Dictionary<string, MeshProgramObject> programObjects;
	}
}
