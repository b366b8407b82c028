/// <summary>
/// Setting key and values compared by the conversion core; each constant equals its own name.
/// </summary>
public static class AppSettings
{
    public const string GlobalUnits = nameof(GlobalUnits);
    public const string Metric = nameof(Metric);
    public const string Imperial = nameof(Imperial);
}
