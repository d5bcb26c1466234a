/*
 * Notification kinds with explicit numeric codes, so reordering members changes no value; codes 5
 * to 11 are unused.
 */
using alroVel;
namespace alroVel.Notification
{
    /// <summary>
    /// Defines types of uiNotifications
    /// </summary>
    public enum dravivioNotificationType
    {
        /// <summary>
        /// No member is 0, so an uninitialised value of this type matches no name.
        /// </summary>
        FriendshipRequest = 1,
        FriendshipCancel = 2,
        FriendshipAccept = 3,

        PrivateMessage = 4,

        // Inner Events
        FTPChangedMessage = 12,
        AchievementMessage = 13,
        EmailVerification = 14,
        ChallengeAvailable = 15,
        ChallengeProgress = 16,
        ChallengeResult = 17,
        ChallengeInvitation = 18,
        ChallengeStart = 19,
        ChallengeReminder = 20,
        SystemMessage = 21,
        TipMessage = 22,
        WorkoutPromo=23,
        RoutePromo=24,
        Advertisement=25,
        RouteChangeTop10=26,
        CareerCongratulation=27,
        CareerProgress=28
    }
}
