/*
 * Base class giving subclasses one shared static log4net logger.
 */
using log4net;

namespace com.Daldezo.Service
{
    public class BaseMgr
    {
        public BaseMgr()
        {
        }

        /// <summary>
        /// Static, so every subclass writes through this one logger.
        /// </summary>
        protected static ILog pubSubLog = LogManager.GetLogger("Log.PubSubErrLog");
    }
}
