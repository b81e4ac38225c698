/*
 * Static client for the remote loyalty API. Every call is an HTTP GET with its parameters in the
 * query string, and one shared token, fetched lazily by Auth, is attached to hold, cancel and
 * confirm requests. A call made while the token is null authenticates first. A 401 reply clears
 * the token so the next call authenticates again, but the failing call still throws to its caller.
 * Logout sends the token and clears it only when the request succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LormeDor.Front.Plugins.AllaNor.WebApiClient.Dto;
using Newtonsoft.Json;
using Resto.Front.Api.V6;

namespace LormeDor.Front.Plugins.AllaNor.WebApiClient
{
    public class AllaNorApiClient
    {
        /// <summary>
        /// These static fields read Settings.Default once, when the class is first used; later
        /// changes to the settings do not reach them.
        /// </summary>
        private static readonly string Login = Properties.Settings.Default.ApiLogin;

        private static readonly string Password = Properties.Settings.Default.ApiPassword;

        private static readonly Uri Host = new Uri(Properties.Settings.Default.ApiEndpoint);

        /// <summary>
        /// Settings store seconds while HttpWebRequest.Timeout takes milliseconds, so the default
        /// of 60 becomes 60000.
        /// </summary>
        private static readonly int RequestTimeoutMilliseconds = Properties.Settings.Default.TimeoutSeconds * 1000;

        /// <summary>
        /// Null means there is no session. Hold, Cancel and Confirm call Auth first in that case,
        /// and a 401 or a successful Logout sets it back to null.
        /// </summary>
        private static String _token;

        private static void Auth()
        {
            var reqParams = new Dictionary<string, object>()
            {
                { "login", Login },
                { "pass", Password }
            };

            HttpWebRequest req = GetRequest(reqParams, "api/auth");

            try
            {
                HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
                var responseStr = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                resp.Close();

                var respDeserialized = JsonConvert.DeserializeObject<ApiLoginResponse>(responseStr);
                
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info("Status " + respDeserialized?.Status);
                PluginContext.Log.Info("---------------------");
                
                // An empty body deserializes to null and, like any status other than ok, throws a
                // plain Exception. The WebException handler below does not catch it, so it reaches
                // the caller with the token still null.
                if (respDeserialized?.Status == "ok")
                {
                    _token = respDeserialized.Token;
                }
                else throw new Exception("Status " + respDeserialized?.Status);
            }
            catch (WebException ex)
            {
                // Network failures and non-success HTTP statuses arrive as WebException; they are
                // logged and passed on to the caller.
                PluginContext.Log.Error("Could not get token: ", ex);
                throw ex;
            }
		}

        public static void Logout()
        {
            // Without a token there is no session to close, so no request is sent.
            if (_token == null)
            {
                PluginContext.Log.Info("Logout is not required");
                return;
            }
            var reqParams = new Dictionary<string, object>()
            {
                { "token", _token }
            };
            
            HttpWebRequest req = GetRequest(reqParams, "api/logout");

            try
            {
                HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
                // The reply body is not read, and any successful response clears the token. A
                // WebException is only logged, so the token is kept and disposal can go on.
                resp.Close();
                _token = null;
                PluginContext.Log.Info("Logout Success");
            }
            catch (WebException ex)
            {
                PluginContext.Log.Error("Could not logout: ", ex);
            }
        }

        public static ApiHoldResponse Hold(string orderId)
        {
			if (_token == null)
            {
                Auth();
            }
			
            var reqParams = new Dictionary<string, object>()
            {
                { "token", _token },
                {"orderId", orderId }
            };

            HttpWebRequest req = GetRequest(reqParams, "api/hold");
            
            try
            {
                HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
                var responseStr = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                resp.Close();
                
                // An empty body becomes an error response instead of an exception, so callers see
                // a Status other than ok.
                if (String.IsNullOrEmpty(responseStr)) return new ApiHoldResponse() { Status = "error", Error = "Response had no Body" };

                var respDeserialized = JsonConvert.DeserializeObject<ApiHoldResponse>(responseStr);
                
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseStr);
                PluginContext.Log.Info("---------------------");
                
                return respDeserialized;
            }
            catch (WebException ex)
            {
                // Only a 401 clears the token; other failures keep it. In both cases the exception
                // is rethrown without a retry.
                if ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _token = null;
                }
                PluginContext.Log.Error("Could not hold: ", ex);
                throw ex;
            }
        }

        public static ApiResponse Cancel(string orderId)
        {
            if (_token == null)
            {
                Auth();
            }
            var reqParams = new Dictionary<string, object>()
            {
                { "token", _token },
                { "orderId", orderId }
            };

            HttpWebRequest req = GetRequest(reqParams, "api/cancel");

            try
            {
                HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
                
                var responseStr = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                resp.Close();

                // The empty-body rule is the same as in Hold. An exception other than
                // WebException, such as malformed JSON, passes through without touching the token.
                if (string.IsNullOrEmpty(responseStr)) return new ApiResponse { Status = "error", ErrorMessage = "Что - то пошло не так ..."};

                var respDeserialized = JsonConvert.DeserializeObject<ApiResponse>(responseStr);
                
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseStr);
                PluginContext.Log.Info("---------------------");
                
                return respDeserialized;
            }
            catch (WebException ex)
            {
                if ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _token = null;
                }
                PluginContext.Log.Error("Could not cancel: ", ex);
                throw ex;
            }
        }
        
        public static ApiResponse Confirm(string orderId)
        {
            if (_token == null)
            {
                Auth();
            }
            var reqParams = new Dictionary<string, object>()
                         {
                             { "token", _token },
                             { "orderId", orderId }
                         };

            HttpWebRequest req = GetRequest(reqParams, "api/confirm");
            try
            {
                HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
                
                var responseStr = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                resp.Close();

                if (string.IsNullOrEmpty(responseStr)) return new ApiResponse { Status = "error", ErrorMessage = "Response had no Body"};

                var respDeserialized = JsonConvert.DeserializeObject<ApiResponse>(responseStr);
                
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseStr);
                PluginContext.Log.Info("---------------------");
                
                return respDeserialized;
            }
            catch (WebException ex)
            {
                if ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _token = null;
                }
				
                PluginContext.Log.Error("Could not confirm: ", ex);
                throw ex;
            }
        }
        
        private static HttpWebRequest GetRequest(IDictionary<string, object> parameters, string requestPath)
        {  
            // Each value is converted to text and percent-escaped, so a value a b&c is sent as
            // a%20b%26c. An empty dictionary yields no question mark at all.
            string callParameters = parameters.Count > 0 ? "?" + string.Join("&", parameters.Select(prm => prm.Key + "=" + Uri.EscapeDataString(Convert.ToString(prm.Value)))) : "";

            // The path is resolved against Host as a relative URI, so Host needs a trailing slash
            // for its last segment to be kept. With a host path ending in /base/, api/hold becomes
            // /base/api/hold.
            Uri uri = new Uri(Host, requestPath + callParameters);

            HttpWebRequest req = (HttpWebRequest) WebRequest.Create(uri);

            PluginContext.Log.Info("-----GET REQUEST-----");
            // Only the path is logged, not the query, so the token and the other parameters stay
            // out of this entry.
            PluginContext.Log.Info($"Uri: {new Uri(Host, requestPath)}");

            req.Method = "GET";
            req.Timeout = RequestTimeoutMilliseconds;

            PluginContext.Log.Info("---------------------");
            
            return req;
        }
    }
}
