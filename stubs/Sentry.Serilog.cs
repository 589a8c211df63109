// Замена пакета Sentry.Serilog: передаёт события в пакет Sentry.
using System;
using Sentry;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog {
    public class SentrySerilogOptions : SentryOptions {
        /// <summary>
        /// Both minimums default to Verbose in this stub, so unless they are set every event is
        /// captured; Sentry.Serilog defaults them to Error and Information.
        /// </summary>
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }
        public LogEventLevel MinimumEventLevel { get; set; }
    }
}

namespace Serilog {
    public static class SentrySinkExtensions {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration sinkConfiguration, Action<SentrySerilogOptions> configure) {
            var options = new SentrySerilogOptions();
            configure(options);
            return sinkConfiguration.Sink(new SentrySink(options, SentrySdk.Init(options)));
        }
    }

    class SentrySink : ILogEventSink, IDisposable {
        readonly SentrySerilogOptions options;
        readonly IDisposable sdk;

        public SentrySink(SentrySerilogOptions options, IDisposable sdk) {
            this.options = options;
            this.sdk = sdk;
        }

        public void Emit(LogEvent logEvent) {
            var message = logEvent.RenderMessage();
            var level = Math.Max(0, (int)logEvent.Level - 1);
            if (logEvent.Level >= options.MinimumEventLevel)
                SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception) { Message = message, Level = (SentryLevel)level });
            else if (logEvent.Level >= options.MinimumBreadcrumbLevel)
                SentrySdk.AddBreadcrumb(message, level: (BreadcrumbLevel)(level - 1));
        }

        public void Dispose() {
            sdk.Dispose();
        }
    }
}
