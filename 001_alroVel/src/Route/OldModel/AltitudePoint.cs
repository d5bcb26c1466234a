using System;
using alroVel;
namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Delegate for AltitudePoint
    /// </summary>
    /// <param name="p">Rised object</param>
    public delegate void AltitudePointAction(AltitudePoint p);
}
