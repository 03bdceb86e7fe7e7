using Common;
using Common.Abstraction.Services;
using Common.Data;
using Common.Dto.GameData.GameDataVersioning;
using Common.Repositories;
using Common.Services;
using Common.Services.Singular;
using Microsoft.EntityFrameworkCore;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;
using VerkoSdk;
using WelsaLor.Data;
using WelsaLor.Services;
using WelsaLor_ControlPanel_Backend.Services;

namespace WelsaLor_ControlPanel_Backend;

/// <summary>
/// The control panel back end: the admin scripts (ScriptsService) on the game database, with the
/// store that carries out their grants. Its Program sits in this namespace, apart from the game
/// API's Program.
/// </summary>
public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var services = builder.Services;
        var configuration = builder.Configuration;

        services.AddDbContext<GameContext>(o => o.UseNpgsql(configuration.GetConnectionString("Game")));
        services.AddDbContext<GameDataContext>(o => o.UseNpgsql(configuration.GetConnectionString("GameData")));

        var redis = ConnectionMultiplexer.Connect(configuration.GetConnectionString("Redis"));
        services.AddSingleton<IConnectionMultiplexer>(redis);
        services.AddSingleton(RedLockFactory.Create(new List<RedLockMultiplexer> { new(redis) }));
        services.AddMemoryCache();

        // Game data at the versions of the control panel's worker state.
        services.AddSingleton<GameDataRepository>();
        services.AddScoped<IGameDataService>(sp => ActivatorUtilities.CreateInstance<DefaultServiceGameData>(sp, EnumWorkerName.ControlPanelApi));

        // The store and what its constructor takes.
        services.AddSingleton<VerkoClient>();
        services.AddScoped<StoreService>();
        services.AddScoped<CurrExchangeService>();
        services.AddScoped<GameInventoryService>();
        services.AddScoped<CharacterService>();
        services.AddScoped<MissionService>();
        services.AddScoped<IAPValidator>();
        services.AddSingleton<SingularApiService>();

        services.AddScoped<ScriptsService>();

        var app = builder.Build();

        // The schemas are made from the model when the game API has not made them yet.
        using (var scope = app.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<GameContext>().Database.EnsureCreated();
            scope.ServiceProvider.GetRequiredService<GameDataContext>().Database.EnsureCreated();
        }

        app.Run();
    }
}
