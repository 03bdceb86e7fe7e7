using HarmonyLib;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using SingularStandIn;

namespace WelsaLor.Tests;

/// <summary>
/// The Singular stand-in web app (stubs/SingularStandIn), started once in this process on the
/// address of the program's Singular:ApiDomains:Reports setting.
/// </summary>
public static class SingularStandInHost
{
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static WebApplication app;

    public static async Task<WebApplication> Start(ProgramFixture program)
    {
        await Gate.WaitAsync();
        try
        {
            if (app == null)
            {
                var url = new Uri(program.Get<IConfiguration>()["Singular:ApiDomains:Reports"]).GetLeftPart(UriPartial.Authority);
                var standIn = StandInApp.Build(new[] { "--urls", url });
                await standIn.StartAsync();
                app = standIn;
            }

            return app;
        }
        finally
        {
            Gate.Release();
        }
    }
}

/// <summary>
/// Moves the clock of the calling test's own flow (and of the work it awaits): DateTime.UtcNow,
/// and so Now and DateTimeOffset, read as if the real time were the given one; the time still
/// runs on. The program's other flows (its workers, other requests) keep the real time.
/// </summary>
public static class TestClock
{
    private static readonly AsyncLocal<TimeSpan?> Offset = new();

    private static readonly Lazy<Harmony> Patch = new(() =>
    {
        var harmony = new Harmony("WelsaLor.Tests.TestClock");
        harmony.Patch(AccessTools.PropertyGetter(typeof(DateTime), nameof(DateTime.UtcNow)),
            postfix: new HarmonyMethod(typeof(TestClock), nameof(UtcNowPostfix)));
        return harmony;
    });

    public static void Set(DateTime utc)
    {
        _ = Patch.Value;
        Offset.Value = null;
        Offset.Value = utc - DateTime.UtcNow;
    }

    public static void Reset() => Offset.Value = null;

    private static void UtcNowPostfix(ref DateTime __result)
    {
        if (Offset.Value is TimeSpan offset)
            __result += offset;
    }
}
