/*
 * Declares the contract for objects that can report whether they are valid.
 */
namespace alroVel.Device
{
    public interface IValidatable
    {
        bool IsValid { get; }
    }
}
