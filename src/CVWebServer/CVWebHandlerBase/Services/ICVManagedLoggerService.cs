/*
 * Contract for writing one message at a given severity.
 */
namespace GALLANIX.WebServer.Services {
    public interface ICVManagedLoggerService {
        void Write(Severity severity, string message);
    }
}
