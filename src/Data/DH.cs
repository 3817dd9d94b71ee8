using UnityEngine;

namespace Data
{
    /// <summary>
    /// DataHandler singleton for global access via DH.I.
    /// DH to avoid mistakingly using DataHandler constructor.
    /// </summary>
    public class DH
    {
        /// <summary>
        /// Always resolves Singleton&lt;JsonDataHandler&gt;.Instance, exposed only as DataHandler.
        /// </summary>
        public static DataHandler I { get { return Singleton<JsonDataHandler>.Instance; } }
    }
}
