/*
 * Base class for web request handlers, giving them backend message processing, logging, an XML
 * helper, per-request session data and global parameters. Initialize must run before a handler
 * uses any of these. It stores the request's service provider in an AsyncLocal so that it follows
 * the current async flow, captures the logger, backend and XML helper into statics from the first
 * provider that supplies them, and fills a fallback dictionary of services once. GetService
 * resolves from the flowing provider and falls back to that dictionary when the provider has been
 * disposed. The session properties call GetService lazily and cache the results per handler
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.WebServer.Handlers {
    public class CVWebHandlerBase {
        /// <summary>
        /// Set by the first Initialize so that the fallback dictionary is filled only once, from
        /// that first provider.
        /// </summary>
        private static bool HasServiceDictionaryInitialized = false;
        /// <summary>
        /// Services keyed by interface type and captured from the first provider. GetService reads
        /// this only when resolving through the current flow's provider throws
        /// ObjectDisposedException.
        /// </summary>
        private static ConcurrentDictionary<Type, object> ServiceDictionaryForAsyncMethods = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// Per-instance caches for PasswordShareToken and SessionGuid. An empty or whitespace value
        /// means the value is not yet known, so the next read looks it up.
        /// </summary>
        string _shareToken = string.Empty;
        string _sessionGuid = string.Empty;

        public CVWebHandlerBase()
        {
        }

        private static ICVManagedLoggerService _sta_logger;
        private static IBackendProcessorService _sta_backend;
        private static IXMLMessageHelperService _sta_xmlhelper;
        /// <summary>
        /// AsyncLocal keeps a separate provider for each async flow. Concurrent requests that call
        /// Initialize don't overwrite each other, and code awaited from the same flow sees the
        /// value set here.
        /// </summary>
        private static AsyncLocal<IServiceProvider> _sta_services = new AsyncLocal<IServiceProvider>();

        public static void Initialize(IServiceProvider provider)
        {
            // Set on every call, unlike the statics below, so each request flow resolves from its
            // own provider.
            _sta_services.Value = provider;
            // Each static is filled only while it is still null, so the first provider that
            // resolves it wins and later providers are ignored. A null result is retried on the
            // next Initialize.
            if (_sta_logger == null) {
                _sta_logger = provider.GetService<ICVManagedLoggerService>();
            }
            if (_sta_backend == null) {
                _sta_backend = provider.GetService<IBackendProcessorService>();
            }
            if (_sta_xmlhelper == null) {
                _sta_xmlhelper = provider.GetService<IXMLMessageHelperService>();
            }
            // Only the first call fills the fallback dictionary; later providers never replace its
            // entries.
            if (!HasServiceDictionaryInitialized) {
                HasServiceDictionaryInitialized = true;
                InitializeServiceProvidersDictionary(provider);
            }
        }

        private static void InitializeServiceProvidersDictionary(IServiceProvider provider) {
            // TryAdd keeps the first value for each key. Because GetService returns null for an
            // unregistered service, an entry can hold null, and the fallback in GetService would
            // then return that null.
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IAuthenticationCacheService), provider.GetService<IAuthenticationCacheService>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IApplicationCacheService), provider.GetService<IApplicationCacheService>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVManagedLoggerService), provider.GetService<ICVManagedLoggerService>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVEntityCacheLoggerService), provider.GetService<ICVEntityCacheLoggerService>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVRequestResponseLogger), provider.GetService<ICVRequestResponseLogger>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IXMLMessageHelperService), provider.GetService<IXMLMessageHelperService>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IBackendProcessorService), provider.GetService<IBackendProcessorService>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ISyncUploadDownloadDbContext), provider.GetService<ISyncUploadDownloadDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVEdgePlanDbContext), provider.GetService<ICVEdgePlanDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IAppFolderConfigDbContext), provider.GetService<IAppFolderConfigDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVRegionDbContext), provider.GetService<ICVRegionDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVClientDbContext), provider.GetService<ICVClientDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVMongoDBContext), provider.GetService<ICVMongoDBContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVTMTaskDbContext), provider.GetService<ICVTMTaskDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVTMDataContext), provider.GetService<ICVTMDataContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVTaskMgrUtilDBContext), provider.GetService<ICVTaskMgrUtilDBContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IDM2DbContext), provider.GetService<IDM2DbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVAuthDbContext), provider.GetService<ICVAuthDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVIDAEntityDbContext), provider.GetService<ICVIDAEntityDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVUsersDbContext), provider.GetService<ICVUsersDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICommServeRESTApiDBContext), provider.GetService<ICommServeRESTApiDBContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IJobManagerDbContext), provider.GetService<IJobManagerDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IWorkflowDbContext), provider.GetService<IWorkflowDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVMediaManagementDbContext), provider.GetService<ICVMediaManagementDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IIntelliSnapDbContext), provider.GetService<IIntelliSnapDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IEmailTemplateDbContext), provider.GetService<IEmailTemplateDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVCloudDRbackupDbContext), provider.GetService<ICVCloudDRbackupDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVCompanyDbContext), provider.GetService<ICVCompanyDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVAlertDbContext), provider.GetService<ICVAlertDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ILogMonitoringDbContext), provider.GetService<ILogMonitoringDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IExchangeDbContext), provider.GetService<IExchangeDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IBrowseDBContext), provider.GetService<IBrowseDBContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVCloudConnectorDbContext), provider.GetService<ICVCloudConnectorDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IShareDBContext), provider.GetService<IShareDBContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IOffice365DbContext), provider.GetService<IOffice365DbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IDM2GenericDbContext), provider.GetService<IDM2GenericDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVThirdPartyAppsDbContext), provider.GetService<ICVThirdPartyAppsDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IVirtualizationDbContext), provider.GetService<IVirtualizationDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVReportsDbContext), provider.GetService<ICVReportsDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVReportsCVCloudDbContext), provider.GetService<ICVReportsCVCloudDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IUserLookUpService), provider.GetService<IUserLookUpService>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ILaptopClientDbContext), provider.GetService<ILaptopClientDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IDiscussionDbContext), provider.GetService<IDiscussionDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVArchiverDbContext), provider.GetService<ICVArchiverDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVReportsLGDbContext), provider.GetService<ICVReportsLGDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICViDASqlDBContext), provider.GetService<ICViDASqlDBContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IStorageProvRESTApiDBContext), provider.GetService<IStorageProvRESTApiDBContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVReplicationDbContext), provider.GetService<ICVReplicationDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(ICVMCCDbContext), provider.GetService<ICVMCCDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IBillingCVCloudDbContext), provider.GetService<IBillingCVCloudDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IFirewallDbContext), provider.GetService<IFirewallDbContext>());
            ServiceDictionaryForAsyncMethods.TryAdd(typeof(IDistributedSystemDbContext), provider.GetService<IDistributedSystemDbContext>());
        }

        /// <summary>
        /// These expose the statics captured by Initialize and stay null until a provider has
        /// supplied them.
        /// </summary>
        protected ICVManagedLoggerService Logger => _sta_logger;
        protected IBackendProcessorService CommServRef => _sta_backend;
        protected IXMLMessageHelperService XMLHelper => _sta_xmlhelper;

        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase request, bool throwOnError = true,
                                                        int userId = -1, int localeId = -1,
                                                    [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            // HandleMessage returns a tuple whose second item is the response. The caller name and
            // line are forwarded explicitly so the backend sees the handler that made the call,
            // not this overload.
            return CommServRef.HandleMessage(request, throwOnError, userId, localeId, callerMember, callerLine).Item2;
        }

        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase request, Type expectedResponse, bool throwOnError = true,
                                                        int userId = -1, int localeId = -1,
                                                     [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            // Wraps the single expected type in an array and routes through the array overload,
            // passing the caller info on unchanged.
            return ProcessMessage(request, new Type[] { expectedResponse }, throwOnError, userId, localeId, callerMember, callerLine);
        }

        protected ProcessingInfoBase ProcessMessage(CSMessageBase request, bool throwOnError = true, int userId = -1, int localeId = -1,
                                                    [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            // A message that is not already a ProcessingInfoBase is converted first, then goes
            // through the untyped overload.
            return ProcessMessage(ConvertDataContractToManaged(request), throwOnError, userId, localeId, callerMember, callerLine);
        }

        private ProcessingInfoBase ConvertDataContractToManaged(CSMessageBase source)
        {
            // An instance that already is a ProcessingInfoBase is returned as is, without a copy.
            if (source is ProcessingInfoBase) {
                return source as ProcessingInfoBase;
            }
            // Any other message is encoded to XML, decoded back with a null target, and cast to
            // ProcessingInfoBase. The cast throws if the decoder returns another type.
            return (ProcessingInfoBase)XMLDecoder.ReadXml(XMLEncoder.encode(source), null);
        }

        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase request, Type expectedResponse1, Type expectedResponse2, bool throwOnError = true,
                                                        int userId = -1, int localeId = -1,
                                                     [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            return ProcessMessage(request, new Type[] { expectedResponse1, expectedResponse2 }, throwOnError, userId, localeId, callerMember, callerLine);
        }

        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase request, Type[] expectedResponses, bool throwOnError = true,
                                                        int userId = -1, int localeId = -1,
                                                     [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            return CommServRef.HandleMessage(request, expectedResponses, throwOnError, userId, localeId, callerMember, callerLine).Item2;
        }

        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase request, Type[] expectedResponses, string xmlFeature, bool throwOnError = true,
                                                        int userId = -1, int localeId = -1,
                                                     [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            // Routes to the backend's HandleMessageAppManager together with xmlFeature and unwraps
            // the tuple like the other overloads.
            return CommServRef.HandleMessageAppManager(request, xmlFeature, throwOnError, userId, localeId, callerMember, callerLine).Item2;
        }

        /// <summary>
        /// The platform's separator: a backslash on Windows, '/' on Linux and macOS.
        /// </summary>
        public char directorySeparator { get; } = Path.DirectorySeparatorChar;

        protected UserEntity WebSessionUser {
            get {
                // Reads the logged-in user's id, GUID and name from the session service and caches
                // them as a UserEntity. If no session service resolves, it returns the cache,
                // which is still null.
                UserEntity Fetch()
                {
                    IWebSessionInfoService curSession = this.GetService<IWebSessionInfoService>();
                    if (curSession != null) {
                        string sessionId;
                        int sessionUid;
                        string sessionUsername;
                        curSession.GetLoggedInUserInfo(out sessionId, out sessionUid, out sessionUsername);
                        _userInfo = new UserEntity() { userGUID = sessionId, userId = sessionUid, userName = sessionUsername };
                    }
                    return _userInfo;
                }
                // Once cached, the user is never refreshed for the life of this instance. A null
                // result leaves the cache empty, so the next read tries again.
                return _userInfo ?? Fetch();
            }
        }

        protected string PasswordShareToken {
            get {
                string Fetch()
                {
                    IWebSessionInfoService curSession = this.GetService<IWebSessionInfoService>();
                    if (curSession != null) {
                        _shareToken = curSession.PasswordShareToken;
                    }
                    return _shareToken;
                }

                // Unlike the user and the locale, only a non-blank value counts as cached. If the
                // session yields "" or null, every read calls GetService again.
                if (!string.IsNullOrWhiteSpace(_shareToken)) {
                    return _shareToken;
                }
                return Fetch();
            }
        }

        protected string SessionGuid {
            get {
                string Fetch()
                {
                    IWebSessionInfoService curSession = GetService<IWebSessionInfoService>();
                    if (curSession != null) {
                        _sessionGuid = curSession.SessionGuid;
                    }
                    return _sessionGuid;
                }
                // Same rule as PasswordShareToken: a blank value is not treated as cached.
                if (!string.IsNullOrWhiteSpace(_sessionGuid)) {
                    return _sessionGuid;
                }
                return Fetch();
            }
        }

        protected LocaleEntity WebSessionLocale {
            get {
                LocaleEntity Fetch()
                {
                    IWebSessionInfoService curSession = this.GetService<IWebSessionInfoService>();
                    if (curSession != null) {
                        _localeInfo = new LocaleEntity() { localeId = curSession.LocaleId, localeName = curSession.LocaleString };
                    }
                    return _localeInfo;
                }
                // Cached on the first successful read, as with WebSessionUser. The locale id and
                // name come from the same session service instance.
                return _localeInfo ?? Fetch();
            }
        }

        /// <summary>
        /// Lazy caches backing WebSessionUser and WebSessionLocale; null means not fetched yet.
        /// </summary>
        private UserEntity _userInfo;
        private LocaleEntity _localeInfo;

        protected T GetService<T>() {
            T service = default(T);
            try {
                // This is the Microsoft.Extensions.DependencyInjection extension, which returns
                // null for an unregistered service instead of throwing. Both outcomes are logged,
                // a missing service at error severity.
                service = _sta_services.Value.GetService<T>();
                if (service == null) {
                    Logger.Write(Severity.SEV_50_ERROR, "requested service interface " + typeof(T).Name + " not found among registered services or cannot be instantiated.");
                } else {
                    Logger.Write(Severity.SEV_10_START_EXIT_INFO, "lookup for requested interface " + typeof(T).Name + " among registered services succeeded.");
                }
            }
            catch (Exception ex) {
                // Only ObjectDisposedException triggers the fallback. The type is looked up in the
                // dictionary filled by the first Initialize, and if it isn't there the disposal
                // exception is rethrown. Any other exception propagates unchanged, including the
                // one raised when no provider was set for this flow.
                if (ex is ObjectDisposedException) {
                    if (ServiceDictionaryForAsyncMethods.TryGetValue(typeof(T), out object val) == true) {
                        // For example, ICVClientDbContext requested after the flow's provider has
                        // been disposed yields the instance captured at the first Initialize.
                        service = (T)val;
                    } else {
                        throw ex;
                    }
                } else {
                    throw;
                }
            }
            return service;
        }

        protected string GetGlobalParam(string paramName, [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0) {
            // Returns string.Empty both when no backend has been captured and when the backend
            // returns null.
            return _sta_backend?.GetGlobalParam(paramName, callerMember, callerLine) ?? string.Empty;
        }

        public T GetGlobalParam<T>(string paramName, T @default, [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0) {
            // Forwards the caller name and line for the backend's use. Without a captured backend
            // the result is default(T), such as 0 for int or null for string.
            if (_sta_backend != null)
                return _sta_backend.GetGlobalParam<T>(paramName, @default, callerMember, callerLine);
            return default(T);
        }

        private ProcessingInfoBase GenericHandler(ProcessingInfoBase request) {
            // Uses all of ProcessMessage's defaults, so errors throw and the backend records
            // GenericHandler as the caller.
            return ProcessMessage(request);
        }
    }
}
