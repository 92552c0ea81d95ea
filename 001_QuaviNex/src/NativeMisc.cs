/// <summary>
/// Stand-in for the device-side helper that marks a path as excluded from the device backup (an iOS
/// file attribute): Android and this build keep no such flag, so there is nothing to do.
/// </summary>
public static class NativeMisc
{
    public static void AddSkipBackupAttribute(string path)
    {
    }
}
