/*
 * Puts a console logger, a backend holding the MaxJobs global parameter and a fixed web session
 * into a service provider as singletons. It hands that provider to CVWebHandlerBase.Initialize and
 * only then creates and runs OrderHandler. Run sends an OrderRequest and an OrderContract through
 * ProcessMessage and prints each reply as an OrderRequest. It then prints the session values,
 * reads MaxJobs as text and as an int, and shows an order as XML and JSON.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GALLANIX.WebServer.ExtensionMethods;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Stubs;
using XmlManagedMsg;

namespace Example {
    public class OrderRequest : ProcessingInfoBase {
        public string item;
        public int quantity;
    }

    /// <summary>
    /// OrderContract is not a ProcessingInfoBase, so XMLDecoder's root-name lookup reads this
    /// class's XML back as OrderRequest, and Print's cast depends on that.
    /// </summary>
    [XmlRoot("OrderRequest")]
    public class OrderContract : CSMessageBase {
        public string item;
        public int quantity;
    }

    public class OrderHandler : CVWebHandlerBase {
        public void Run() {
            Print(ProcessMessage(new OrderRequest { item = "tape", quantity = 2 }));
            Print(ProcessMessage(new OrderContract { item = "disk", quantity = 5 }));
            Console.WriteLine("user: " + WebSessionUser.userName + " (" + WebSessionUser.userId + ", " + WebSessionUser.userGUID + ")");
            Console.WriteLine("locale: " + WebSessionLocale.localeName + " (" + WebSessionLocale.localeId + ")");
            Console.WriteLine("session guid: " + SessionGuid + ", share token: " + PasswordShareToken);
            // With the backend from Main this prints "40", and the int overload gives 40 plus one,
            // which is 41.
            Console.WriteLine("MaxJobs: \"" + GetGlobalParam("MaxJobs") + "\", as int + 1: " + (GetGlobalParam("MaxJobs", 0) + 1));
            OrderRequest order = new OrderRequest { item = "cable", quantity = 3 };
            Console.WriteLine(order.ToXML());
            Console.WriteLine(order.ToJson());
        }

        private static void Print(ProcessingInfoBase reply) {
            OrderRequest order = (OrderRequest)reply;
            Console.WriteLine("reply " + reply.GetType().Name + ": item=" + order.item + ", quantity=" + order.quantity);
        }
    }

    public static class Program {
        public static void Main(string[] args) {
            ServiceCollection services = new ServiceCollection();
            services.AddSingleton<ICVManagedLoggerService>(new ConsoleLogger());
            services.AddSingleton<IBackendProcessorService>(new CommServeBackend(new Dictionary<string, string> { ["MaxJobs"] = "40" }));
            services.AddSingleton<IWebSessionInfoService>(new WebSession("sess-17", 17, "alice", "9f1c", "share-abc", 1033, "en_US"));
            CVWebHandlerBase.Initialize(services.BuildServiceProvider());
            new OrderHandler().Run();
        }
    }
}
