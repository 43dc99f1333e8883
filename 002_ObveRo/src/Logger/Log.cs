/*
 * Gives static logging calls that forward lines and fragments to an optional shared ILogger and
 * drop them when none is set, plus a LogObject that pairs a severity with a message.
 */
using System.Windows.Forms;


namespace ObveRo.Logger
{
    public static class Log
    {
        public enum LogLevelEnum
        {
            Info, Warn, Error
        }

        public interface ILogger
        {
            void addLine(object obj);
            void add(object obj);
        }

        public class LogObject
        {
            public LogLevelEnum level;
            public object obj;

            public LogObject(LogLevelEnum level, object obj)
            {
                this.level = level;
                this.obj = obj;
            }

            public override string ToString()
            {
                // Produces the level name, a colon and the text, for example "Warn : message",
                // with the object passed through Utility.safeStr.
                return string.Format("{0} : {1}", level, Utility.safeStr(obj));
            }
        }

        public static ILogger SharedLogger { get; set; }

        public static void addLine(object obj)
		{
			if( SharedLogger != null ) SharedLogger.addLine(obj);
		}

        public static void add(object obj)
        {
            if (SharedLogger != null) SharedLogger.add(obj);
        }
    }
}
