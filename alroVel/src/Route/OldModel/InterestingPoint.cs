using System;
using alroVel;
namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Interesting point of a track
    /// </summary>
    public class InterestingPoint
    {
    }

    /// <summary>
    /// Delegate for InterestingPoint
    /// </summary>
    /// <param name="p">Rised object</param>
    public delegate void InterestingPointAction( InterestingPoint p);
}
