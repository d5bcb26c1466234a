/*
 * Subscription state starts at 1, so the default value 0 names nothing, while trial type defaults
 * to None.
 */
namespace alroVel.User.Subscription
{

    public enum dravivioUserSubscriptionType
    {
        Inactive = 1,
        Active = 2
    }

    public enum dravivioUserTrialType {
        None = 0,
        FirstRide = 1,
        VerifyEmail = 2,
        Trial = 3,
        TrialDevice = 4,
    }
}
