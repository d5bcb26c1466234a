using System.Collections.Generic;

namespace Assets.Scripts.Utils
{
    public static class IdGenerator
    {
        /// <summary>
        /// The smallest id from start on that is not in used.
        /// </summary>
        public static int GenerateId(List<int> used, int start)
        {
            var id = start;
            while (used.Contains(id))
                id++;
            return id;
        }
    }
}
