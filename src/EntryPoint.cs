/*
 * Starts and stops the plugin inside the iiko front host. The constructor builds a Serilog logger,
 * starts the view session and passes a shared subscription stack to SailPlayPlugin.Plugin.Run, and
 * Dispose undoes these steps in reverse. The logger sends events to an HTTP endpoint, to Sentry
 * and to the host's own log through IikoSink. Errors raised during startup are caught and written
 * to the host log instead of leaving the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;

namespace Plugin {
    /// <summary>
    /// Класс точки входа.
    /// </summary>
	[PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin {
        /// <summary>
        /// Записывает подписки для дальнейшего Unsubscribe().
        /// </summary>
        readonly Stack<IDisposable> subscriptions;

        /// <summary>
        /// Конструктор с подпиской на события. 
        /// Должен содержать минимум кода, т.к. плагин может быть зарегистрирован, но не включен.
        /// </summary>
        public EntryPoint() {
            // Created before the try block so that Dispose can always drain it, even when startup
            // failed partway.
            subscriptions = new Stack<IDisposable>();
            try {
                // The logger is configured first so that everything after it, including the
                // startup message, reaches the sinks; if this step throws, ViewSession and
                // Plugin.Run are skipped.
                InitializeComponents();
                ViewSession.Initialize();
                
                // Dispose later pops and disposes whatever this stack holds.
                SailPlayPlugin.Plugin.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
                // Logged at Warning so that it meets the Sentry MinimumEventLevel and is sent as a
                // Sentry event; IikoSink writes it to the host log with Warn.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}", Consts.ProjectName, Consts.ReleaseVersion, Consts.ReleaseType);
            } catch (Exception e) {
                // The Serilog logger may not be configured at this point, so the host's own log is
                // used.
                PluginContext.Log.Error(e.Message, e);
            }
        }
        
        private void InitializeComponents() {
            InitializeLogger();
            SailPlayPlugin.PluginContext.Initialize();
        }

        private static void InitializeLogger() {
            // Log.Logger is replaced only after CreateLogger returns; if configuration throws, the
            // previous static logger stays in place.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Http(
                    Consts.ElkUrl)
                .WriteTo.Sentry(
                    item => {
                        item.Dsn = Consts.SentryDsn;  
                        item.SendDefaultPii = true;  
                        item.StackTraceMode = Sentry.StackTraceMode.Enhanced; 
                        item.MaxBreadcrumbs = 100;  
                        item.Environment = Consts.ReleaseType;  
                        item.Release = Consts.ReleaseVersion; 
                        item.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;  
                        // Information and above are kept as breadcrumbs, up to 100 of them, while
                        // only Warning and above become Sentry events.
                        item.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning; 
                        item.DefaultTags.Add("ProjectName", Consts.ProjectName);
                        item.DefaultTags.Add("SourceName", Consts.SourceName);
                        item.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                        item.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                        // Runs inside the Sentry configuration callback, so the host terminal and
                        // restaurant must be readable when the logger is built.
                        AddIikoTags(item);
                    })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions item)
        {
            // These tags are read once, when the logger is built, so later changes to terminal or
            // restaurant names do not show up in events.
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }

        /// <inheritdoc />
        public void Dispose() {
            try {
                SailPlayPlugin.Plugin.Stop();
            } catch (System.Runtime.InteropServices.InvalidComObjectException) {
                // Это может быть при закрытии фронта. Ничего не делаем.
            } catch (Exception e) {
                PluginContext.Log.Error(e.Message, e);
            }
            // Pops subscriptions in the reverse of their push order, each in its own try block so
            // that one failure does not stop the rest.
            while (subscriptions.Any()) {
                try {
                    subscriptions.Pop().Dispose();
                } catch (System.Runtime.InteropServices.InvalidComObjectException) {
                    // Это может быть при закрытии фронта. Ничего не делаем.
                } catch (Exception e) {
                    PluginContext.Log.Error(e.Message, e);
                }
            }

            try {
                ViewSession.Shutdown();
            } catch (Exception e) {
                PluginContext.Log.Error(e.Message, e);
            }

            // Flushes pending events to the HTTP and Sentry sinks and releases the static logger.
            Log.CloseAndFlush();
            // Written to the host log directly, because the Serilog logger has just been closed.
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
