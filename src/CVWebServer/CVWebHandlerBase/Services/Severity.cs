/*
 * Log levels, each carrying its numeric level: 10 and 50.
 */
namespace GALLANIX.WebServer.Services {
    public enum Severity {
        SEV_10_START_EXIT_INFO = 10,
        SEV_50_ERROR = 50
    }
}
