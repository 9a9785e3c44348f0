/*
 * Version result that extends IVCdmResult with version and date bytes, plus conversions of them to
 * a long, a double and a string.
 */
namespace VelvoVex{
    public interface IGetVersionResult : IVCdmResult {
        byte VersionNumber { get; }
        byte VersionRelease { get; }
        byte VersionDay { get; }
        byte VersionMonth { get; }
        byte VersionYear { get; }
        long GetDateAsLong();
        double GetVersion();

        string GetVersionString();
    }
}
