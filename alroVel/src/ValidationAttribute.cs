using System;
using System.Linq;

namespace alroVel
{
    /// <summary>
    /// Old code with Version
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class OldCode : Attribute
    {
        public OldCode(string version)
        {
            // The version must have non-whitespace text.
            Preconditions.CheckArgument(!string.IsNullOrWhiteSpace(version), "version");

            Version = version;
        }

        public string Version { get; private set; }

    }

    /// <summary>
    /// Visible for test only - dravivioException.RiseAsync, Trainer_Chang_Routes...
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class VisibleForTestOnly : Attribute
    { }
}
