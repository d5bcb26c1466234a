/*
 * Lists the two values a rider's sex field can take.
 */
namespace Assets.Scripts.Riders {
  public enum Sex {
    Male,
    Female
  }
}
