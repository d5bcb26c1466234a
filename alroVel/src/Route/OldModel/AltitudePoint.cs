using System;
using alroVel;
namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Altitude point of a track
    /// </summary>
    public class AltitudePoint
    {
    }

    /// <summary>
    /// Delegate for AltitudePoint
    /// </summary>
    /// <param name="p">Rised object</param>
    public delegate void AltitudePointAction(AltitudePoint p);
}
