// Stand-in for the CommServe backend (IBackendProcessorService): answers each request with the message as the wire
// carries it (XML and back), error code 0; global parameters come from the dictionary it is given.
using System;
using System.Collections.Generic;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;

namespace Stubs {
    public class CommServeBackend : IBackendProcessorService {
        private readonly IDictionary<string, string> _globalParams;

        public CommServeBackend(IDictionary<string, string> globalParams) {
            _globalParams = globalParams;
        }

        public Tuple<int, ProcessingInfoBase> HandleMessage(ProcessingInfoBase request, bool throwOnError, int userId, int localeId, string callerMember, int callerLine) {
            return Tuple.Create(0, (ProcessingInfoBase)XMLDecoder.ReadXml(XMLEncoder.encode(request), null));
        }

        public Tuple<int, ProcessingInfoBase> HandleMessage(ProcessingInfoBase request, Type[] expectedResponses, bool throwOnError, int userId, int localeId, string callerMember, int callerLine) {
            return HandleMessage(request, throwOnError, userId, localeId, callerMember, callerLine);
        }

        public Tuple<int, ProcessingInfoBase> HandleMessageAppManager(ProcessingInfoBase request, string xmlFeature, bool throwOnError, int userId, int localeId, string callerMember, int callerLine) {
            return HandleMessage(request, throwOnError, userId, localeId, callerMember, callerLine);
        }

        public string GetGlobalParam(string paramName, string callerMember, int callerLine) {
            return _globalParams.TryGetValue(paramName, out string value) ? value : string.Empty;
        }

        public T GetGlobalParam<T>(string paramName, T @default, string callerMember, int callerLine) {
            return _globalParams.TryGetValue(paramName, out string value) ? (T)Convert.ChangeType(value, typeof(T)) : @default;
        }
    }
}
