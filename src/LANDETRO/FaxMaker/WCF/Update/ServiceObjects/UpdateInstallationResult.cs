/*
 * Outcome of an install attempt: installed, no newer version, or the installer failed.
 */
namespace LANDETRO.FaxMaker.WCF.Update.ServiceObjects
{
    public enum UpdateInstallationResult
    {
        Succeeded,
        NothingToInstall,
        Failed
    }
}
