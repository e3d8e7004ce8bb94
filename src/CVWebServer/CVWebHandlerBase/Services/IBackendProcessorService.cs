/*
 * Contract for sending a message to the backend and for reading global parameters. Each reply
 * comes as a pair of an int code and the response message. Callers also pass the user id, the
 * locale id and their own member name and line.
 */
using System;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Services {
    public interface IBackendProcessorService {
        Tuple<int, ProcessingInfoBase> HandleMessage(ProcessingInfoBase request, bool throwOnError, int userId, int localeId, string callerMember, int callerLine);
        Tuple<int, ProcessingInfoBase> HandleMessage(ProcessingInfoBase request, Type[] expectedResponses, bool throwOnError, int userId, int localeId, string callerMember, int callerLine);
        Tuple<int, ProcessingInfoBase> HandleMessageAppManager(ProcessingInfoBase request, string xmlFeature, bool throwOnError, int userId, int localeId, string callerMember, int callerLine);
        string GetGlobalParam(string paramName, string callerMember, int callerLine);
        T GetGlobalParam<T>(string paramName, T @default, string callerMember, int callerLine);
    }
}
