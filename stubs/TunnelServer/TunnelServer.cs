// Stand-in for the maker's tunnel and discovery service (not the real one): relays BlindClient messages in memory.
namespace Zenvafen.Tunnel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Obvino.BlindApi.Models.BlindSession;
    using Obvino.Models.Http;
    using Obvino.Proto;
    using Obvino.Proto.Discovery;

    public static class TunnelServer
    {
        private record Msg(string Message, int Number);

        public static void Main(string[] args)
        {
            var app = Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine($"Tunnel server stand-in on http://127.0.0.1:{args[0]}/ (Ctrl+C stops it)");
            app.WaitForShutdown();
        }

        public static WebApplication Start(int port, params string[] domains)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.IncludeFields = true);
            var app = builder.Build();
            var queues = new Dictionary<string, List<Msg>>();
            var uris = domains.Select(d => d.Split('=', 2)).ToDictionary(d => d[0], d => d[1]);

            app.MapPost("api/ZenvafenTunnel/MessageSendPoll", async ([FromBody] MessageSendPollRequest r) =>
            {
                if (r.Message != null)
                {
                    lock (queues)
                    {
                        Queue(queues, r.PubKey + r.Direction).Add(new Msg(r.Message, r.MessageNumber));
                    }
                }

                if (!r.ExpectResponse)
                {
                    return Results.Ok(new MessageSendPollResponse());
                }

                var m = await TakeAsync(queues, r.PubKey + (r.Direction == "CA2MA" ? "MA2CA" : "CA2MA"), r.ExpectedResponseNumber, r.PollingTimeout);
                return m == null ? Error(408, $"No message numbered {r.ExpectedResponseNumber} or later arrived in the tunnel within {r.PollingTimeout} ms") : Results.Ok(new MessageSendPollResponse { Message = m.Message, MessageNumber = m.Number });
            });
            app.MapPost("api/ZenvafenTunnel/MessagePoll", async ([FromBody] MessagePollRequest r) =>
            {
                var m = await TakeAsync(queues, r.PubKey + "MA2CA", r.ExpectedNumber, 30000);
                return m == null ? Error(408, "No message arrived in the tunnel in time") : Results.Ok(new MessagePollResponse { Message = m.Message, MessageNumber = m.Number });
            });
            app.MapGet("api/ZenvafenTunnel/Test", () => Results.Ok(StringObject.CreateWithString("OK")));
            app.MapGet("api/Discovery/ZenvafenConfiguration/{domain}", (string domain) => uris.TryGetValue(domain, out var uri)
                ? Results.Ok(new ObvinoConfiguration { ZenvafenConfiguration = new ZenvafenConfiguration { BlindServiceUri = uri } })
                : Error(404, $"Domain '{domain}' is not known to the discovery service"));
            app.Start();
            return app;
        }

        private static IResult Error(int status, string message) => Results.Json(new HttpResponseModel { Message = message }, statusCode: status);

        private static List<Msg> Queue(Dictionary<string, List<Msg>> queues, string key) => queues.TryGetValue(key, out var q) ? q : queues[key] = new List<Msg>();

        private static async Task<Msg> TakeAsync(Dictionary<string, List<Msg>> queues, string key, int minNumber, int timeoutMs)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                lock (queues)
                {
                    var q = Queue(queues, key);
                    var m = q.Find(x => x.Number >= minNumber);
                    if (m != null)
                    {
                        q.Remove(m);
                        return m;
                    }
                }

                if (DateTime.UtcNow >= end)
                {
                    return null;
                }

                await Task.Delay(50);
            }
        }
    }
}
