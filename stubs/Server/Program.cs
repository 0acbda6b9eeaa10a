// Stand-in for the trainer web service (placeholder until its endpoints are written).
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.Run();
