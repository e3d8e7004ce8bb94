/*
 * Empty base type; ProcessingInfoBase and other message classes derive from it.
 */
namespace GALLANIX.WebServer.Handlers {
    public class CSMessageBase {
    }
}
