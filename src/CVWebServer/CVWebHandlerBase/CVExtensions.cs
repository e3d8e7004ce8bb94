/*
 * Extension helpers used by the web handlers for outbound HTTP calls, case-insensitive string
 * checks and message serialization. The HTTP helpers work on HttpWebRequest and HttpWebResponse.
 * The four CSMessageBase helpers wrap the XmlManagedMsg encoders and decoders so that any encoding
 * or decoding failure reaches callers as a HandlerException carrying HTTP 500 and code 1, with the
 * caught exception's message appended to the text.
 */
using System;
using System.Collections.Concurrent;
using System.Net;

using static XmlManagedMsg.XMLEncoder;
using static XmlManagedMsg.XMLDecoder;
using static XmlManagedMsg.JsonEncoder;
using static XmlManagedMsg.JsonDecoder;
using GALLANIX.WebServer.Handlers;

using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GALLANIX.WebServer.ExtensionMethods {
    public static class CVExtensions {
        public static bool IsSuccessStatusCode(this HttpWebResponse httpWebResponse) {
            // Both bounds are inclusive, so 200 and 299 count as success while 304 or 404 do not.
            return ((int)httpWebResponse.StatusCode >= 200 &&
                    (int)httpWebResponse.StatusCode <= 299);
        }

        public static HttpWebResponse GetWebResponseNoThrow(this HttpWebRequest httpWebRequest) {
            // For status codes such as 404 or 500, GetResponse throws a WebException that still
            // carries the server's response. Returning that response lets callers read the error
            // status and body without catching. Exceptions that carry no HTTP response, such as a
            // failed connection, are rethrown.
            try {
                return httpWebRequest.GetResponse() as HttpWebResponse;
            } catch (WebException e) {
                if (e.Response != null && e.Response is HttpWebResponse) {
                    return e.Response as HttpWebResponse;
                } else {
                    throw e;
                }
            }
        }

        public static void RelaxSSLWarning(this HttpWebRequest httpWebRequest) {
            // ServicePointManager settings are process-wide, so this affects every later request
            // in the process, not only the one it is called on. The callback accepts a certificate
            // only when no SSL policy errors were reported.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((s, certificate, chain, sslPolicyErrors) => {
                return sslPolicyErrors == SslPolicyErrors.None;
            });
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public static bool EqualsIgnoreCase(this string str1, string str2) {
            // Uses current-culture rules, so the result can vary with the thread's culture. str1
            // must not be null.
            return str1.Equals(str2, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string str1, string str2) {
            return str1.Contains(str2, StringComparison.CurrentCultureIgnoreCase);
        }

        public static string ToXML(this CSMessageBase obj) {
            string xmlStr = string.Empty;
            try {
                xmlStr = XmlManagedMsg.XMLEncoder.encode(obj);
            } catch (Exception ex) {
                throw new HandlerException(HttpStatusCode.InternalServerError, 1,
                "XML encoding failed with error " + ex.Message);
            }
            return xmlStr;
        }

        public static void LoadXML(this CSMessageBase obj, string xml) {
            try {
                ReadXml(xml, obj);
            } catch(Exception ex) {
                throw new HandlerException(HttpStatusCode.InternalServerError, 1,
                "XML decoding failed with error " + ex.Message);
            }
        }

        public static string ToJson(this CSMessageBase obj) {
            string jsonStr = string.Empty;
            try {
                jsonStr = XmlManagedMsg.JsonEncoder.encode(obj, false, true);
            } catch (Exception ex) {
                throw new HandlerException(HttpStatusCode.InternalServerError, 1,
                "Json encoding failed with error " + ex.Message);
            }
            return jsonStr;
        }

        public static void LoadJson(this CSMessageBase obj, string json) {
            try {
                ReadJson(json, obj);
            } catch (Exception ex) {
                throw new HandlerException(HttpStatusCode.InternalServerError, 1,
                "Json decoding failed with error " + ex.Message);
            }
        }
    }
}
