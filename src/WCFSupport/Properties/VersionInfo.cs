/// <summary>
/// Holds version, label, year and release-date strings and the company and product names as
/// compile-time constants in two internal static classes.
/// </summary>
internal static class AssemblyVersionInfo
{
    public const string Version = "5.1.0.1772";
    public const string VersionLabel = "2021.1";
    public const string CurrentYear = "2021";
    public const string ReleaseDate = "2021-04-12";
}

internal static class SolutionVersionInfo
{
    public const string CompanyName = "Milarex";
    public const string ProductName = "Milarex Workbench";
}
