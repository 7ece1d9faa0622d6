// Stand-in for the game's web server, on HttpListener. POST validate (form field key) stands in for the
// licence server, which refuses: it answers "invalid" to every key. POST scores (form fields name, score)
// keeps the pair in memory; GET scores answers one "name<TAB>score" line each, highest first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class GameServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<KeyValuePair<string, float>> scores = new List<KeyValuePair<string, float>>();

        public GameServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string answer;
                context.Response.StatusCode = Answer(context.Request, out answer);
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        int Answer(HttpListenerRequest request, out string answer)
        {
            string path = request.Url.AbsolutePath.Trim('/');
            if (path == "validate" && request.HttpMethod == "POST")
            {
                answer = "invalid\n";
                return 200;
            }
            if (path == "scores" && request.HttpMethod == "POST")
            {
                Dictionary<string, string> form = ReadForm(request);
                float score;
                if (!form.ContainsKey("name") || !form.ContainsKey("score") ||
                    !float.TryParse(form["score"], NumberStyles.Float, CultureInfo.InvariantCulture, out score))
                {
                    answer = "name and score are needed\n";
                    return 400;
                }
                lock (scores)
                    scores.Add(new KeyValuePair<string, float>(form["name"], score));
                answer = "ok\n";
                return 200;
            }
            if (path == "scores" && request.HttpMethod == "GET")
            {
                lock (scores)
                    answer = string.Concat(scores.OrderByDescending(s => s.Value)
                        .Select(s => s.Key + "\t" + s.Value.ToString(CultureInfo.InvariantCulture) + "\n"));
                return 200;
            }
            answer = "not found\n";
            return 404;
        }

        static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
            }
            return form;
        }

        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            GameServer server = new GameServer(prefix);
            server.Start();
            Console.WriteLine("Game server stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
