/*
 * Gives Unity behaviours a logger that is created on first use and then reused.
 */
using UnityEngine;

namespace Assets.Scripts.Utils.Log
{
    public abstract class MonoBehaviourWithLog : MonoBehaviour
    {
        private Logger log;

        protected Logger logger
        {
            get { return log ?? (log = new Logger(this)); }
        }
    }
}
