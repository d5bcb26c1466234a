/*
 * Message severities from Info to Fatal; Info is the default value.
 */
namespace alroVel.Message
{
    public enum alroVelMessageLevel
    {
        Info,
        Warn,
        Error,
        Fatal
    }
}
