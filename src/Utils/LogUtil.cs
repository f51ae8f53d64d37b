/*
 * Wraps one log4net logger named after App. Errors are always written, while info and debug
 * messages are written only when UserConfig's LOGGING value is exactly YES.
 */
using log4net;

namespace FlexiDesktop.Utils
{
    public class LogUtil
    {
        private LogUtil()
        {
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(App));

        public static void error(string s)
        {
            logger.Error(s);
        }

        public static void log(string s)
        {
            if (SystemConfiguration.UserConfig["LOGGING"].Equals("YES"))
            {
                logger.Info(s);
            }
        }

        public static void debug(string s)
        {
            if (SystemConfiguration.UserConfig["LOGGING"].Equals("YES"))
            {
                logger.Debug(s);
            }
        }

        ~LogUtil()
        {
        }
    }
}
