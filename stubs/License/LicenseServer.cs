/// <summary>
/// Stand-in for the licence server, which can't be reached here: it refuses every registration
/// and every unregistration.
/// </summary>
public static class LicenseServer
{
    public static bool register(string key)
    {
        return false;
    }

    public static bool unregister()
    {
        return false;
    }
}
