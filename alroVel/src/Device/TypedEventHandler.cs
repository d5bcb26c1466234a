/*
 * Declares a generic event delegate whose sender and argument types are both chosen by the user.
 */
namespace alroVel.Device
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
