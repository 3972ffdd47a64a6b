// Replacement for the location (ip-api.com) and weather (api.openweathermap.org) services, for this machine:
// an HTTP proxy on 127.0.0.1 that answers the game's requests from the places in places.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WeatherServer
{
    public class Server : IDisposable
    {
        private record Place(string Address, double Lat, double Lon, string Icon, string Name);

        private readonly List<Place> places = new List<Place>();
        private TcpListener listener;

        public Server(string dataPath)
        {
            string[] lines = File.ReadAllLines(dataPath);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int hash = line.IndexOf('#');
                if (hash >= 0)
                    line = line.Substring(0, hash);
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                if (f.Length < 5 || !TryParseNumber(f[1], out double lat) || !TryParseNumber(f[2], out double lon)
                    || f[3].Length < 2 || Condition(f[3]).Main == null)
                    throw new FormatException($"{dataPath}:{i + 1}: expected 'address lat lon icon name', got '{lines[i]}'");
                places.Add(new Place(f[0], lat, lon, f[3], string.Join(" ", f, 4, f.Length - 4)));
            }
            if (places.Count == 0)
                throw new FormatException($"{dataPath}: no places");
        }

        public int Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AcceptLoop(listener);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            listener?.Stop();
        }

        private async Task AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await l.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return; // the listener was stopped
                }
                _ = Task.Run(() => Handle(client));
            }
        }

        private void Handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.Latin1);
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    string host = null;
                    for (string h = reader.ReadLine(); !string.IsNullOrEmpty(h); h = reader.ReadLine())
                        if (h.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                            host = h.Substring(5).Trim();
                    string from = ((IPEndPoint)client.Client.RemoteEndPoint).Address.MapToIPv4().ToString();
                    var (code, body) = Route(request, host, from);
                    Respond(stream, code, body);
                }
                catch (IOException)
                {
                    // the client went away or sent nothing in time
                }
            }
        }

        private (int, object) Route(string[] request, string host, string from)
        {
            if (request.Length != 3)
                return (400, new { message = "bad request" });
            if (request[0] != "GET")
                return (405, new { message = "method not allowed" });
            string target = request[1];
            if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                target = "http://" + host + target;
            if (!Uri.TryCreate(target, UriKind.Absolute, out Uri uri))
                return (400, new { message = "bad request" });

            string path = uri.AbsolutePath;
            // Unlike ip-api.com, which locates any public address, this stub only knows the
            // addresses listed in the places file, matched as exact text against the caller's IPv4
            // form; its success reply carries only lat, lon, city and query, not the country,
            // region, timezone and other fields the real service sends.
            if (HostIs(uri.Host, "ip-api.com") && (path == "/json" || path == "/json/"))
            {
                Place p = places.Find(x => x.Address == from);
                if (p == null)
                    return (200, new { status = "fail", message = "unknown address", query = from });
                return (200, new { status = "success", lat = p.Lat, lon = p.Lon, city = p.Name, query = from });
            }
            // Unlike OpenWeatherMap, which answers 401 without a valid appid, this stub never
            // reads appid and answers with the nearest listed place by squared degree distance;
            // the reply has only coord, weather and name, with no temperatures or wind.
            if (HostIs(uri.Host, "api.openweathermap.org") && path == "/data/2.5/weather")
            {
                Dictionary<string, string> query = ParseQuery(uri.Query);
                if (!query.TryGetValue("lat", out string s) || !TryParseNumber(s, out double lat))
                    return (400, new { cod = "400", message = "wrong latitude" });
                if (!query.TryGetValue("lon", out s) || !TryParseNumber(s, out double lon))
                    return (400, new { cod = "400", message = "wrong longitude" });
                Place best = places[0];
                foreach (Place p in places)
                    best = Distance(p, lat, lon) < Distance(best, lat, lon) ? p : best;
                var (id, main, description) = Condition(best.Icon);
                return (200, new
                {
                    coord = new { lat = best.Lat, lon = best.Lon },
                    weather = new[] { new { id, main, description, icon = best.Icon } },
                    name = best.Name,
                });
            }
            return (404, new { message = "not found" });
        }

        private static void Respond(Stream stream, int code, object body)
        {
            string reason = code switch { 200 => "OK", 400 => "Bad Request", 404 => "Not Found", _ => "Method Not Allowed" };
            byte[] content = JsonSerializer.SerializeToUtf8Bytes(body);
            string head = $"HTTP/1.1 {code} {reason}\r\nContent-Type: application/json\r\n"
                + $"Content-Length: {content.Length}\r\nConnection: close\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head));
            stream.Write(content);
            stream.Flush();
        }

        // The weather condition an icon stands for, by its first two digits.
        private static (int Id, string Main, string Description) Condition(string icon)
        {
            // The real service has several condition ids per icon; here the icon's first two
            // characters pick one fixed id and text, and its day or night letter is ignored.
            return icon.Substring(0, 2) switch
            {
                "01" => (800, "Clear", "clear sky"),
                "02" => (801, "Clouds", "few clouds"),
                "03" => (802, "Clouds", "scattered clouds"),
                "04" => (803, "Clouds", "broken clouds"),
                "09" => (521, "Rain", "shower rain"),
                "10" => (500, "Rain", "light rain"),
                "11" => (211, "Thunderstorm", "thunderstorm"),
                "13" => (600, "Snow", "light snow"),
                "50" => (701, "Mist", "mist"),
                _ => (0, null, null),
            };
        }

        private static bool HostIs(string host, string domain)
        {
            return host.Equals(domain, StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    result.TryAdd(pair.Substring(0, eq), Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')));
            }
            return result;
        }

        private static bool TryParseNumber(string s, out double value)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && double.IsFinite(value);
        }

        private static double Distance(Place p, double lat, double lon)
        {
            return (p.Lat - lat) * (p.Lat - lat) + (p.Lon - lon) * (p.Lon - lon);
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 8089;
            string data = Path.Combine(AppContext.BaseDirectory, "places.txt");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
                    i++;
                else if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: WeatherServer [--port N] [--data PATH]");
                    return 2;
                }
            }

            using var server = new Server(data);
            port = server.Start(port);
            Console.WriteLine($"weather server: listening on http://127.0.0.1:{port} (use http_proxy=http://127.0.0.1:{port})");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            return 0;
        }
    }
}
