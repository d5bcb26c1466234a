using System;
using alroVel;
namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Delegate for InterestingPoint
    /// </summary>
    /// <param name="p">Rised object</param>
    public delegate void InterestingPointAction( InterestingPoint p);
}
