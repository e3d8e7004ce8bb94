/*
 * Service contract with no members; the tests use it as an unregistered service.
 */
namespace GALLANIX.WebServer.Services {
    public interface IXMLMessageHelperService {
    }
}
