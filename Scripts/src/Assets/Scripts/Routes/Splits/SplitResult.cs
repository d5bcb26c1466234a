namespace Assets.Scripts.Routes.Splits
{
    /// <summary>
    /// The riders' results at one split, distance metres from the start.
    /// </summary>
    public class SplitResult
    {
        public float distance;
        public UserSplitResult[] results;
    }
}
