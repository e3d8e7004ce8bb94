// Stand-in for the web server's session (IWebSessionInfoService): holds the logged-in user and locale it is given.
using GALLANIX.WebServer.Services;

namespace Stubs {
    public class WebSession : IWebSessionInfoService {
        private readonly string _sessionId;
        private readonly int _userId;
        private readonly string _userName;

        public WebSession(string sessionId, int userId, string userName, string sessionGuid, string passwordShareToken, int localeId, string localeString) {
            _sessionId = sessionId;
            _userId = userId;
            _userName = userName;
            SessionGuid = sessionGuid;
            PasswordShareToken = passwordShareToken;
            LocaleId = localeId;
            LocaleString = localeString;
        }

        public void GetLoggedInUserInfo(out string sessionId, out int userId, out string userName) {
            sessionId = _sessionId;
            userId = _userId;
            userName = _userName;
        }

        public string PasswordShareToken { get; }
        public string SessionGuid { get; }
        public int LocaleId { get; }
        public string LocaleString { get; }
    }
}
