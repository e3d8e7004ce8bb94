/*
 * Shared error text for when the entity cache returns no results.
 */
namespace GALLANIX.WebServer.Handlers {
    public class ErrorConstants {
        public ErrorConstants() {
        }

        public static readonly string ENTITY_CACHE_UNRESPONSIVE = "Unresponsive MongoDB. No results returned.";
    }
}
