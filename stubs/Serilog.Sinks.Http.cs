// Замена пакета Serilog.Sinks.Http: шлёт пачки событий JSON-массивом.
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Serilog {
    public static class HttpSinkExtensions {
        public static LoggerConfiguration Http(this LoggerSinkConfiguration sinkConfiguration, string requestUri) {
            return sinkConfiguration.Sink(new HttpSink(requestUri), new BatchingOptions());
        }
    }

    class HttpSink : IBatchedLogEventSink {
        static readonly HttpClient Client = new HttpClient();
        static readonly JsonFormatter Formatter = new JsonFormatter(",");
        readonly string requestUri;

        public HttpSink(string requestUri) {
            this.requestUri = requestUri;
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch) {
            var json = new StringWriter();
            foreach (var logEvent in batch)
                Formatter.Format(logEvent, json);
            var content = new StringContent("[" + json.ToString().TrimEnd(',') + "]", Encoding.UTF8, "application/json");
            (await Client.PostAsync(requestUri, content)).EnsureSuccessStatusCode();
        }

        public Task OnEmptyBatchAsync() {
            return Task.CompletedTask;
        }
    }
}
