using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using WelsaLor.Data;

namespace WelsaLor.Tests;

/// <summary>
/// Starts the real program once for all tests, against the PostgreSQL, Redis and RabbitMQ servers
/// of this machine.
/// </summary>
public class ProgramFixture : WebApplicationFactory<Program>
{
    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>
    /// Runs the action with a scoped service provider of the program.
    /// </summary>
    public async Task<TResult> InScope<TResult>(Func<IServiceProvider, Task<TResult>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    public Task<TResult> WithGame<TResult>(Func<GameContext, Task<TResult>> action) =>
        InScope(sp => action(sp.GetRequiredService<GameContext>()));

    /// <summary>
    /// Polls until the condition holds, for work that the program's background services do.
    /// </summary>
    public static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done, int seconds = 15)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var value = await read();
            if (done(value) || DateTime.UtcNow > until)
                return value;
            await Task.Delay(100);
        }
    }
}

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}
