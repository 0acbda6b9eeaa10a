// Stand-in for the trainer web service: builds the ASP.NET Core app (default URL https://localhost:5443,
// `--urls` changes it) over the in-memory data of seed.json. Tests start it in-process through Build.
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace AppTrainer.Server
{
    public static class ServerApp
    {
        public const string DefaultUrl = "https://localhost:5443";

        /// <summary>
        /// Builds the app. Config keys (also as `--Key value` arguments): urls, Seed (path of
        /// seed.json), TokenLifetimeSeconds (default 3600), RefreshTokenLifetimeSeconds. The store
        /// is a singleton service (TrainerStore); its lifetimes can also be changed at run time.
        /// </summary>
        public static WebApplication Build(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
                o.SerializerOptions.TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { InternalAttribute.Hide } };
            });

            var store = TrainerStore.Load(seedPath ?? builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            store.TokenLifetimeSeconds = builder.Configuration.GetValue("TokenLifetimeSeconds", store.TokenLifetimeSeconds);
            store.RefreshTokenLifetimeSeconds = builder.Configuration.GetValue("RefreshTokenLifetimeSeconds", store.RefreshTokenLifetimeSeconds);
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            app.MapTrainerApi(store);
            return app;
        }

        public static void Main(string[] args)
        {
            Build(args).Run();
        }
    }
}
