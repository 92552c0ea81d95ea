/*
 * Asset table loaded through MasterBase: each row, keyed by its id, records an asset's version,
 * path, hash, platform type and locale.
 */
using System;
namespace Jalsato.Service.Susanoo
{
public class MasterAsset :
	MasterBase<uint, MasterAsset, MasterAsset.Element>
{
	public enum Locales
	{
		ja_JP,
		en_US,
	}

	public enum Types
	{
		DEFAULT,
		ANDROID_ADRENO,
		ANDROID_OTHER,
		IOS,
	}

	public class Element
	{
		public uint Id { get; protected set; }
		public string Version { get; protected set; }
		public string Path { get; protected set; }
		public string Hash { get; protected set; }
		public Types Type { get; protected set; }
		public Locales Locale { get; protected set; }
	}
}

}
