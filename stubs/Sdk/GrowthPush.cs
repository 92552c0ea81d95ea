// Stand-in for the GrowthPush SDK (GrowthPush): push registration, events and tags are kept on the device only.
using System.Collections.Generic;

public static class GrowthPush
{
	public enum Environment { Production }

	static readonly Dictionary<string, string> tags = new Dictionary<string, string>();
	static readonly List<string> events = new List<string>();

	public static void Initialize(int applicationId, string secret, Environment environment, bool debug, string senderId)
	{
	}

	public static void ClearBadge()
	{
	}

	public static void TrackEvent(string name)
	{
		events.Add(name);
	}

	public static void SetTag(string name, string value)
	{
		tags[name] = value;
	}
}
