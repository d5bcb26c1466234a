namespace Assets.Scripts.Routes.Splits
{
    public class UserSplitResult
    {
        public int userId;
        public int position;
        public double time;
    }
}
