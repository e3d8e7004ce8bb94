// Stand-in for the web server's managed logger (ICVManagedLoggerService): writes each line, with its severity, to the console.
using System;
using GALLANIX.WebServer.Services;

namespace Stubs {
    public class ConsoleLogger : ICVManagedLoggerService {
        public void Write(Severity severity, string message) {
            Console.WriteLine(severity + ": " + message);
        }
    }
}
