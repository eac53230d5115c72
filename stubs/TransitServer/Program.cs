// Stand-in for the ticketing server (see README "Stub server"): the api/v1 routes the app calls through 003_ServerClient and the
// /stub routes, state in memory, tariffs from tariffs.json beside it. Loopback only.
using Microsoft.AspNetCore.Builder;

namespace TransitServer;

public class Program
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>The server's app, not started yet: Main runs it, tests start it on a port of their own.</summary>
    public static WebApplication Build(string[] args, string dataFile = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var state = new TransitState(TransitData.Load(dataFile ?? TransitData.DefaultPath));
        ApiRoutes.Map(app, state);
        StubRoutes.Map(app, state);
        return app;
    }
}
