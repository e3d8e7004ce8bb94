/*
 * Contract for the current session: user info through out parameters, plus GUID, share token and
 * locale.
 */
namespace GALLANIX.WebServer.Services {
    public interface IWebSessionInfoService {
        void GetLoggedInUserInfo(out string sessionId, out int userId, out string userName);
        string PasswordShareToken { get; }
        string SessionGuid { get; }
        int LocaleId { get; }
        string LocaleString { get; }
    }
}
