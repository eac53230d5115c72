using Microsoft.AspNetCore.Builder;

// Stand-in for the ticketing server (see README): state in memory, on loopback only.
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
