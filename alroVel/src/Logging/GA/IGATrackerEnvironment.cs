/*
 * Read-only environment facts for the GA tracker: screen size and colour depth, viewport size,
 * character set, language code, and application name and version.
 */
using alroVel;
namespace alroVel.Logging.GA
{
    /// <summary>
    /// Interface for GATracker enviroment
    /// </summary>
    public interface IGATrackerEnvironment
    {
        uint ScreenWidth { get; }
        uint ScreenHeight { get; }
        uint ScreenColorDepth { get; }
        string CharacterSet { get; }
        string LanguageCode { get; }
        string AppName { get; }
        string AppVersion { get; }
        uint ViewportHeight { get; }
        uint ViewportWidth { get; }
    }
}
