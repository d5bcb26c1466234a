/*
 * Holds a user's result at a split, which is only the position field.
 */
namespace Assets.Scripts.Routes.Splits
{
    public class UserSplitResult
    {
        public int position;
    }
}
