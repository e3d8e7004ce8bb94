/*
 * Tests CVWebHandlerBase through JobHandler, which makes its protected members public. Each test
 * builds a provider with the shared logger and backend as singletons and a WebSession as a scoped
 * service, calls Initialize and then creates a handler. The backend stub sends every message out
 * as XML and reads it back, so replies are new objects whose fields can be compared. The last test
 * also captures console output to check that an unregistered service is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CvEntitiesMsg;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Stubs;
using XmlManagedMsg;
using Xunit;

namespace CVWebHandlerBase.Tests {
    public class JobRequest : ProcessingInfoBase {
        public string client;
        public int jobId;
    }

    /// <summary>
    /// The root name makes XMLDecoder read this class's XML back as JobRequest, which is why
    /// sending it returns a JobRequest.
    /// </summary>
    [XmlRoot("JobRequest")]
    public class JobContract : CSMessageBase {
        public string client;
        public int jobId;
    }

    public class JobHandler : GALLANIX.WebServer.Handlers.CVWebHandlerBase {
        public ProcessingInfoBase Send(ProcessingInfoBase request) => ProcessMessage(request);
        public ProcessingInfoBase Send(CSMessageBase request) => ProcessMessage(request);
        public ProcessingInfoBase SendExpecting(ProcessingInfoBase request) => ProcessMessage(request, typeof(JobRequest));
        public ProcessingInfoBase SendFeature(ProcessingInfoBase request) => ProcessMessage(request, new[] { typeof(JobRequest) }, "feature");
        public UserEntity User => WebSessionUser;
        public LocaleEntity Locale => WebSessionLocale;
        public string Guid => SessionGuid;
        public string ShareToken => PasswordShareToken;
        public string Param(string name) => GetGlobalParam(name);
        public T Service<T>() => GetService<T>();
    }

    // Initialize keeps the first logger, backend and services for good, so every test hands in these same ones.
    public class CVWebHandlerBaseTests {
        private static readonly ICVManagedLoggerService SharedLogger = new ConsoleLogger();
        /// <summary>
        /// Seeded with MaxJobs set to 40, which the global-parameter test reads back both as text
        /// and as an int.
        /// </summary>
        private static readonly IBackendProcessorService SharedBackend = new CommServeBackend(new Dictionary<string, string> { ["MaxJobs"] = "40" });

        private static ServiceProvider Services() {
            ServiceCollection services = new ServiceCollection();
            services.AddSingleton(SharedLogger);
            services.AddSingleton(SharedBackend);
            // Registered as scoped, so each scope built from this provider gets its own WebSession
            // with these same values.
            services.AddScoped<IWebSessionInfoService>(_ => new WebSession("sess-7", 7, "bob", "guid-7", "token-7", 1033, "en_US"));
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Initialize runs before the handler is created, so the handler sees this provider.
        /// </summary>
        private static JobHandler Start(IServiceProvider provider) {
            GALLANIX.WebServer.Handlers.CVWebHandlerBase.Initialize(provider);
            return new JobHandler();
        }

        [Fact]
        public void ProcessMessageReturnsTheBackendReply() {
            JobHandler handler = Start(Services());
            JobRequest request = new JobRequest { client = "c1", jobId = 12 };
            // The stub ignores the expected types and the feature name, so all three calls are
            // expected to return the same echoed fields.
            foreach (ProcessingInfoBase reply in new[] { handler.Send(request), handler.SendExpecting(request), handler.SendFeature(request) }) {
                JobRequest job = Assert.IsType<JobRequest>(reply);
                // The reply is rebuilt from XML, so it equals the request field by field but is a
                // different object.
                Assert.NotSame(request, job);
                Assert.Equal(("c1", 12), (job.client, job.jobId));
            }
            JobRequest converted = Assert.IsType<JobRequest>(handler.Send(new JobContract { client = "c2", jobId = 13 }));
            Assert.Equal(("c2", 13), (converted.client, converted.jobId));
        }

        [Fact]
        public void SessionValuesComeFromTheWebSession() {
            JobHandler handler = Start(Services());
            // The session id passed to WebSession ("sess-7") is expected to come back as the
            // user's GUID, not as SessionGuid.
            Assert.Equal(("sess-7", 7, "bob"), (handler.User.userGUID, handler.User.userId, handler.User.userName));
            Assert.Equal((1033, "en_US"), (handler.Locale.localeId, handler.Locale.localeName));
            Assert.Equal("guid-7", handler.Guid);
            Assert.Equal("token-7", handler.ShareToken);
        }

        [Fact]
        public void GlobalParamsGiveTheValueOrTheDefault() {
            JobHandler handler = Start(Services());
            Assert.Equal("40", handler.Param("MaxJobs"));
            // The stored text "40" is converted to int; when the name is missing, the string
            // overload gives "" and the typed overload gives the default, 5.
            Assert.Equal(40, handler.GetGlobalParam("MaxJobs", 5));
            Assert.Equal("", handler.Param("Missing"));
            Assert.Equal(5, handler.GetGlobalParam("Missing", 5));
        }

        [Fact]
        public async Task GetServiceLogsMissingServicesFallsBackOnceTheScopeIsDisposedAndThrowsWithoutAProvider() {
            ServiceProvider root = Services();
            IServiceScope scope = root.CreateScope();
            JobHandler handler = Start(scope.ServiceProvider);
            // The scope's provider still resolves the singleton registered on the root, so the
            // same backend instance comes back.
            Assert.Same(SharedBackend, handler.Service<IBackendProcessorService>());
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Console output is redirected so that the ConsoleLogger's error line can be checked,
            // and the finally block restores it even if the assertion fails.
            Console.SetOut(log);
            try {
                // An unregistered service is expected to return null and to write a SEV_50_ERROR
                // line that names the interface.
                Assert.Null(handler.Service<IXMLMessageHelperService>());
            } finally {
                Console.SetOut(console);
            }
            Assert.Contains("SEV_50_ERROR: requested service interface IXMLMessageHelperService", log.ToString());
            Task<IWebSessionInfoService> withoutProvider;
            // With the execution-context flow suppressed, the task runs without the provider given
            // to Initialize in this flow, and the test expects ArgumentNullException.
            using (ExecutionContext.SuppressFlow()) {
                withoutProvider = Task.Run(() => handler.Service<IWebSessionInfoService>());
            }
            await Assert.ThrowsAsync<ArgumentNullException>(() => withoutProvider);
            // After the scope is disposed, the backend is still expected to resolve to the shared
            // instance.
            scope.Dispose();
            Assert.Same(SharedBackend, handler.Service<IBackendProcessorService>());
        }
    }
}
