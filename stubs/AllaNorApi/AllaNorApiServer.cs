// Stand-in for the AllaNor loyalty web API, which cannot be had here: an HttpListener server that keeps
// certificates (number and the article of the product each is for) free, held or used, and the tokens
// it has handed out, in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace AllaNorApi
{
    public class AllaNorApiServer
    {
        private enum CertificateState { Free, Held, Used }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _login;
        private readonly string _password;
        private readonly Dictionary<string, string> _articles;
        private readonly Dictionary<string, CertificateState> _states;
        private readonly HashSet<string> _tokens = new HashSet<string>();

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: AllaNorApi.exe <prefix, e.g. http://localhost:5080/> <login> <password> <certificates file>");
                return;
            }
            var server = new AllaNorApiServer(args[0], args[1], args[2], args[3]);
            Console.WriteLine($"Listening on {args[0]}");
            server.Run();
        }

        /// <summary>Reads the certificates file (a line each: certificate number and article) and starts listening.</summary>
        public AllaNorApiServer(string prefix, string login, string password, string certificatesFile)
        {
            _login = login;
            _password = password;
            _articles = File.ReadAllLines(certificatesFile)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 2)
                .ToDictionary(fields => fields[0], fields => fields[1]);
            _states = _articles.Keys.ToDictionary(number => number, number => CertificateState.Free);
            _listener.Prefixes.Add(prefix);
            _listener.Start();
        }

        /// <summary>Answers requests one at a time until the listener is stopped.</summary>
        public void Run()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                Answer(context);
            }
        }

        public void Stop() => _listener.Close();

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var number = query["orderId"];
            object body;
            if (path == "api/auth")
            {
                if (query["login"] == _login && query["pass"] == _password)
                {
                    var token = Guid.NewGuid().ToString("N");
                    _tokens.Add(token);
                    body = new { status = "ok", token };
                }
                else body = Error("wrong login or password");
            }
            else if (!_tokens.Contains(query["token"] ?? ""))
            {
                Console.WriteLine($"{path}: unknown token, 401");
                context.Response.StatusCode = 401;
                context.Response.Close();
                return;
            }
            else if (path == "api/logout")
            {
                _tokens.Remove(query["token"]);
                body = new { status = "ok" };
            }
            else if (path == "api/hold")
                body = Change(number, CertificateState.Free, CertificateState.Held) ?? new { status = "ok", OfferId = _articles[number] };
            else if (path == "api/confirm")
                body = Change(number, CertificateState.Held, CertificateState.Used) ?? new { status = "ok" };
            else if (path == "api/cancel")
                body = Change(number, CertificateState.Held, CertificateState.Free) ?? new { status = "ok" };
            else body = Error("unknown call " + path);

            var state = number != null && _states.ContainsKey(number) ? $" certificate {number}: {_states[number]}" : "";
            Console.WriteLine($"{path}:{state}");
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Moves a certificate from one state to another; answers the error, or null when it moved.</summary>
        private object Change(string number, CertificateState from, CertificateState to)
        {
            if (number == null || !_states.ContainsKey(number)) return Error($"certificate {number} is unknown");
            if (_states[number] != from) return Error($"certificate {number} is {_states[number].ToString().ToLower()}");
            _states[number] = to;
            return null;
        }

        private static object Error(string text) => new { status = "error", error_text = text };
    }
}
