// Stand-in for the UnityHTTP ("HTTP.Request") plug-in: a real HTTP request with System.Net.Http, sent on a worker
// so that isDone turns true later, as the plug-in does.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
    public class Response
    {
        public string Text { get; internal set; }
    }

    public class Request
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        private volatile bool done;

        private readonly string method;
        private readonly Uri uri;
        public bool isDone { get { return done; } }
        public Exception exception { get; private set; }
        public Response response { get; private set; }

        public Request(string method, string url)
        {
            this.method = method;
            uri = new Uri(url);
        }

        public void Send()
        {
            done = false;
            Task.Run(async () =>
            {
                try
                {
                    using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), uri))
                    using (HttpResponseMessage resp = await Http.SendAsync(req))
                    {
                        response = new Response { Text = await resp.Content.ReadAsStringAsync() };
                    }
                }
                catch (Exception e)
                {
                    exception = e;
                }
                finally
                {
                    done = true;
                }
            });
        }
    }
}
