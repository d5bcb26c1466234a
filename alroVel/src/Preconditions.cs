using System;

namespace alroVel
{
    /// <summary>
    /// Argument and state checks that throw when the condition does not hold.
    /// </summary>
    public static class Preconditions
    {
        public static void CheckArgument(bool condition, string name)
        {
            if (!condition)
                throw new ArgumentException("Invalid argument", name);
        }

        public static void CheckArgumentNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void CheckNotNull(object value, string name)
        {
            if (value == null)
                throw new InvalidOperationException(name + " is null");
        }
    }
}
