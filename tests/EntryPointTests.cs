/*
 * xUnit tests for EntryPoint and the IikoSink logger extension. The test class implements the host
 * interfaces itself and records each log call as a (level, message, exception) tuple. Its
 * constructor installs it in PluginContext, and xUnit runs that constructor anew for each test.
 * Setting terminalError makes GetHostTerminal throw.
 */
using System;
using System.Collections.Generic;
using Plugin;
using Plugin.Extensions;
using Resto.Front.Api;
using Serilog;
using Xunit;

public class EntryPointTests : ILog, IOperationService, ITerminal, IRestaurant {
    const string StartWarning = "Start project:\"iiko-sailplay\", version:\"9.14.21\", env:\"dev\"";
    readonly List<(string, string, Exception)> log = new List<(string, string, Exception)>();
    Exception terminalError;

    public EntryPointTests() {
        PluginContext.Log = this;
        PluginContext.Operations = this;
    }

    public Guid Id { get; } = Guid.NewGuid();
    string ITerminal.Name => "Касса 1";
    string IRestaurant.Name => "Кафе";
    public string DepartmentCode => "D-17";

    public ITerminal GetHostTerminal() => terminalError == null ? this : throw terminalError;
    public IRestaurant GetHostRestaurant() => this;

    void ILog.Info(string message) => log.Add(("INFO", message, null));
    void ILog.Warn(string message) => log.Add(("WARN", message, null));
    void ILog.Error(string message) => log.Add(("ERROR", message, null));
    void ILog.Error(string message, Exception exception) => log.Add(("ERROR", message, exception));

    [Fact]
    public void StartLogsStartWarning() {
        using (new EntryPoint()) {
            // This is an exact match: while the plugin is alive, starting must log this one
            // warning and nothing else.
            Assert.Equal(new[] { ("WARN", StartWarning, (Exception)null) }, log);
        }
    }

    [Fact]
    public void StopLogsPluginStoppedLast() {
        new EntryPoint().Dispose();
        // Only the last entry is checked, so stopping may log other lines before it.
        Assert.Equal(("INFO", "Plugin stopped.", (Exception)null), log[log.Count - 1]);
    }

    [Fact]
    public void StartFailureLogsException() {
        terminalError = new InvalidOperationException("Терминал недоступен");
        new EntryPoint();
        // EntryPoint catches the exception thrown by GetHostTerminal and logs it as a single error
        // carrying its own message, with no start warning before it.
        Assert.Equal(new[] { ("ERROR", terminalError.Message, terminalError) }, log);
    }

    [Fact]
    public void IikoSinkRoutesByLevel() {
        var error = new Exception("Сбой");
        var logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.IikoSink().CreateLogger();
        logger.Error(error, "a");
        logger.Error("b");
        logger.Information("c");
        logger.Warning("d");
        logger.Debug("e");
        // Error and Information go to their own ILog methods, while Warning and Debug both become
        // WARN. The exception is passed on only when the event carries one.
        Assert.Equal(new[] {
            ("ERROR", "a", error),
            ("ERROR", "b", null),
            ("INFO", "c", null),
            ("WARN", "d", null),
            ("WARN", "e", null)
        }, log);
    }
}
