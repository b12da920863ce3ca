// Stand-in for the game's server: HttpListener on a loopback port over a content folder.
//   .../script/{type}/{id}.bytes, .../sound/{name}, .../movie/{name}: that file of the folder, else 404
//   .../cgi-bin/appli/appli_user_play_check.cgi: play_check/{scenario_id}_{choice_answer}.json,
//       else play_check/{scenario_id}.json, else 404
//   .../cgi-bin/appli/appli_get_follow_scenario.cgi: follow/{scenario_id}.json, else {}
//   .../cgi-bin/appli/appli_errorreport_handler.cgi: prints and keeps the report, answers OK
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StoryServer
{
    public class Server
    {
        private static readonly Regex FilePath = new Regex(@"(script/[^/]+/[^/]+\.bytes|sound/[^/]+|movie/[^/]+)$");

        private readonly string _Content;
        private readonly HttpListener _Listener = new HttpListener();

        /// <summary>The error reports received, one line of parameters each.</summary>
        public readonly List<string> Reports = new List<string>();

        public Server(string content, int port)
        {
            _Content = content;
            _Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _Listener.Close();
        }

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            var query = context.Request.QueryString;
            byte[] body = null;
            Match file = FilePath.Match(path);

            if (file.Success)
            {
                body = Read(file.Value);
            }
            else if (path.EndsWith("cgi-bin/appli/appli_user_play_check.cgi"))
            {
                body = Read("play_check/" + query["scenario_id"] + "_" + query["choice_answer"] + ".json") ??
                    Read("play_check/" + query["scenario_id"] + ".json");
            }
            else if (path.EndsWith("cgi-bin/appli/appli_get_follow_scenario.cgi"))
            {
                body = Read("follow/" + query["scenario_id"] + ".json") ?? Encoding.UTF8.GetBytes("{}");
            }
            else if (path.EndsWith("cgi-bin/appli/appli_errorreport_handler.cgi"))
            {
                List<string> pairs = new List<string>();
                foreach (string key in query.AllKeys)
                    pairs.Add(key + "=" + query[key]);
                string report = string.Join(" ", pairs);
                lock (Reports)
                    Reports.Add(report);
                Console.WriteLine("[server] error report: " + report);
                body = Encoding.UTF8.GetBytes("OK");
            }

            context.Response.StatusCode = body != null ? 200 : 404;
            Console.WriteLine("[server] " + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Response.StatusCode);
            if (body != null)
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private byte[] Read(string name)
        {
            string file = Path.Combine(_Content, name);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string content = args.Length > 1 ? args[1] : "content";
            Server server = new Server(content, port);
            server.Start();
            Console.WriteLine("[server] serving " + Path.GetFullPath(content) + " on 127.0.0.1:" + port + "; Enter ends it");
            Console.ReadLine();
            server.Stop();
        }
    }
}
