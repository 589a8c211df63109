// Заглушка библиотеки Awesome.Iiko.ViewSession.
namespace Awesome.Iiko.ViewSession {
    public static class ViewSession {
        public static void Initialize() {
        }

        public static void Shutdown() {
        }
    }
}
