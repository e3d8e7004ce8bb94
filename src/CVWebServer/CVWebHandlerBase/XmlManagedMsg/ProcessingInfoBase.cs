/*
 * Empty base for backend messages; XMLDecoder searches its subclasses by XML root name.
 */
using GALLANIX.WebServer.Handlers;

namespace XmlManagedMsg {
    public class ProcessingInfoBase : CSMessageBase {
    }
}
