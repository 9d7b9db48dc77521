/// <summary>
/// Holds the assembly file version as a compile-time string constant.
/// </summary>
internal struct VersionInfo
{
    public const string FileVersion = "20180.1210.201";
}
