// Stand-in for the Unity engine's WWW: an HTTP GET through .NET's HttpClient, which honours the
// http_proxy setting. A coroutine that yields it goes on when it is done; the frame that checks it
// waits for the answer (up to Timeout), so runs are the same whatever the network's speed.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        public static TimeSpan Timeout = TimeSpan.FromSeconds(10);
        readonly Task<(string text, string error)> request;

        public WWW(string url) { request = Get(url); }

        static async Task<(string, string)> Get(string url)
        {
            try
            {
                using (var client = new HttpClient { Timeout = Timeout })
                using (HttpResponseMessage answer = await client.GetAsync(url))
                {
                    string body = await answer.Content.ReadAsStringAsync();
                    if (!answer.IsSuccessStatusCode) return (body, (int)answer.StatusCode + " " + answer.ReasonPhrase);
                    return (body, null);
                }
            }
            catch (Exception e)
            {
                return ("", e.Message);
            }
        }

        public string text { get { return Wait() ? request.Result.text : ""; } }
        public string error { get { return Wait() ? request.Result.error : null; } }

        internal bool Wait() { request.Wait(Timeout + TimeSpan.FromSeconds(1)); return request.IsCompleted; }
    }
}
