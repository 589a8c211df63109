// Заглушка ядра плагина SailPlay: его логика лояльности работает с сервисом SailPlay.
using System;
using System.Collections.Generic;

namespace SailPlayPlugin {
    public static class PluginContext {
        public static void Initialize() {
        }
    }

    public static class Plugin {
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType, string releaseVersion) {
            subscriptions.Push(new Subscription());
        }

        public static void Stop() {
        }

        class Subscription : IDisposable {
            public void Dispose() {
            }
        }
    }
}
