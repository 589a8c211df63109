/*
 * Runs the plugin from a console: one Host object serves as log, operation service, terminal and
 * restaurant. The plugin then runs until Enter is pressed and is disposed.
 */
using System;
using Plugin;
using Resto.Front.Api;

class Host : ILog, IOperationService, ITerminal, IRestaurant {
    readonly string[] args;

    Host(string[] args) {
        this.args = args;
    }

    public Guid Id { get; } = Guid.NewGuid();
    /// <summary>
    /// Arguments are read only when asked for, so with fewer than three the
    /// IndexOutOfRangeException comes when that name or code is first requested, not at startup.
    /// </summary>
    string ITerminal.Name => args[0];
    string IRestaurant.Name => args[1];
    public string DepartmentCode => args[2];

    public ITerminal GetHostTerminal() => this;
    public IRestaurant GetHostRestaurant() => this;

    public void Info(string message) => Console.WriteLine("INFO  " + message);
    public void Warn(string message) => Console.WriteLine("WARN  " + message);
    public void Error(string message) => Console.WriteLine("ERROR " + message);

    public void Error(string message, Exception exception) {
        Error(message);
        Console.WriteLine(exception);
    }

    static void Main(string[] args) {
        var host = new Host(args);
        // Both must be set before EntryPoint is built, because its constructor already logs and
        // asks for the host terminal.
        PluginContext.Log = host;
        PluginContext.Operations = host;
        var plugin = new EntryPoint();
        Console.WriteLine("Plugin is running; press Enter to stop it.");
        Console.ReadLine();
        plugin.Dispose();
    }
}
