using alroVel;
using alroVel.Route;

namespace alroVel.User
{
    /// <summary>
    /// Career task types enumerate different types of career
    /// </summary>
    public enum dravivioUserCareerTaskType
    {
        /// <summary>
        /// Values 5 and 8 are unused; keep existing numbers as they are matched by value.
        /// </summary>
        FTP_Test = 1,
        Route = 2,
        Workout = 3,
        Challenge = 4,
        Ascended = 6,
        Points = 7,
        MultiChallenge = 9
    }
}
