/*
 * Carries one pedaling change, which holds only its type, fixed at construction.
 */
namespace Assets.Scripts.Riders {
  public class PedalingChange {
    public PedalingChangeType ChangeType { get; private set; }

    public PedalingChange(PedalingChangeType changeType) {
      ChangeType = changeType;
    }
  }
}
