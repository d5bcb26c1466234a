/*
 * Declares the AR data manager type, which has no members.
 */
namespace alroVel.AR
{
    public class dravivioARDataManager
    {
    }
}
