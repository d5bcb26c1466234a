using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;

namespace Assets.Scripts.Riders {
  /// <summary>
  /// A rider of the computer that rides the whole route at a set power.
  /// </summary>
  public class VirtualRider : GhostRider {
    public VirtualRider(Sex sex, float power) {
      Sex = sex;
      SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
    }
  }
}
