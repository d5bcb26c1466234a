using System;

namespace alroVel.Synchronization
{
    /// <summary>
    /// Marks a property that synchronization copies (true) or leaves as it is (false).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class dravivioSynchronizationMarkAttribute : Attribute
    {
        public dravivioSynchronizationMarkAttribute(bool synchronized)
        {
            Synchronized = synchronized;
        }

        public bool Synchronized { get; private set; }
    }
}
