using alroVel.Training.Member;
using System;


namespace alroVel.Training.Profile
{
    /// <summary>
    /// A session rider placed on a route profile, with position, distance and finish state.
    /// </summary>
    public interface dravivioITrainingProfileMember : dravivioITrainingMember
    {
        

        /// <summary>
        /// Current distance
        /// </summary>
        double Distance { get; }
        /// <summary>
        /// Elapsed distance since last skip to distance call
        /// </summary>
        double ElapsedDistance { get; }

        /// <summary>
        /// Altitude, longitude and latitude give the rider's current point on the route.
        /// </summary>
        double Altitude { get; }

        double Longitude { get; }

        double Latitude { get; }

        /// <summary>
        /// Start position of the training
        /// </summary>
        int RaceNumber { get; set; }

        /// <summary>
        /// Finish time of the training
        /// </summary>
        TimeSpan FinishTime { get; }


        /// <summary>
        /// Request for skipping distance during training
        /// </summary>
        /// <param name="distToSkip">Skipped distance</param>
        /// <returns>Whether distance was skipped according to request</returns>
        bool SkipToDistance(double distToSkip);

        /// <summary>
        /// If skipping to distance is Allowed
        /// </summary>
        bool IsSkipToDistanceAllowed();


        /// <summary>
        /// Raised once the member reaches the finish; FinishTime is meaningful only after this.
        /// </summary>
        event dravivioTrainingMemberAction onFinish;
    }

}
