/*
 * A log4net appender that renders each logging event to text and hands it to a replaceable
 * delegate.
 */
using log4net.Appender;
using log4net.Core;

namespace TaldeFen.utils
{
    public delegate void LogTextAppend(string text);

    public class DelegateAppender : AppenderSkeleton
    {
        private LogTextAppend _logTextAppend;

        public LogTextAppend LogTextMethod { get { return _logTextAppend; }
            set { _logTextAppend = value; }
        }

        public DelegateAppender()
        {
            // A no-op target is in place from the start, so events logged before LogTextMethod is
            // assigned are dropped without error.
            _logTextAppend = new LogTextAppend(EmptyAppend);
        }

        private void EmptyAppend(string text)
        {
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // The null check covers the case where LogTextMethod is set to null.
            _logTextAppend?.Invoke(RenderLoggingEvent(loggingEvent));
        }
    }
}
