using System;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Services {
    public interface IBackendProcessorService {
        Tuple<int, ProcessingInfoBase> HandleMessage(ProcessingInfoBase request, bool throwOnError, int userId, int localeId, string __lM, int __lN);
        Tuple<int, ProcessingInfoBase> HandleMessage(ProcessingInfoBase request, Type[] expectedResponses, bool throwOnError, int userId, int localeId, string __lM, int __lN);
        Tuple<int, ProcessingInfoBase> HandleMessageAppManager(ProcessingInfoBase request, string xmlFeature, bool throwOnError, int userId, int localeId, string __lM, int __lN);
        string GetGlobalParam(string paramName, string __lM, int __lN);
        T GetGlobalParam<T>(string paramName, T @default, string __lM, int __lN);
    }
}
