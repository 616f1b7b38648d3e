using Host;
using LanvoLixApi;
using Microsoft.AspNetCore.Builder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvoLix.Tests;

/// <summary>
/// Starts the replacement backend once on a free loopback port; each test starts the app on the
/// headless device as examples/Host does and drives it with the host's commands.
/// </summary>
public sealed class Backend : IDisposable
{
    public WebApplication Server { get; } = BackendServer.Start();

    public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<Backend>
{
}

[Collection("App")]
public abstract class AppTest
{
    protected readonly Driver App;

    protected AppTest(Backend backend) => App = Driver.Start(backend.Server.Url());

    /// <summary>Runs the commands one by one and answers the screen after the last.</summary>
    protected async Task<string> Run(params string[] commands)
    {
        var screen = "";
        foreach (var command in commands)
            screen = await App.Run(command);
        return screen;
    }

    /// <summary>Runs the commands while the user's approval of the period from 45 to 35 days back stands.</summary>
    protected async Task<string> RunInApprovedPeriod(Store store, string user, params string[] commands)
    {
        var period = new ApprovalPeriod { Id = Guid.NewGuid(), StartDate = DateTime.Today.AddDays(-45), EndDate = DateTime.Today.AddDays(-35) };
        lock (store)
        {
            store.ApprovalPeriods.Add(period);
            store.PeriodApprovals.Add(new PeriodMark { PeriodId = period.Id, UserId = Guid.Parse(user) });
        }
        try
        {
            return await Run(commands);
        }
        finally
        {
            lock (store)
            {
                store.ApprovalPeriods.Remove(period);
                store.PeriodApprovals.RemoveAll(m => m.PeriodId == period.Id);
            }
        }
    }

    protected Task<string> SignIn(string email, string password) =>
        Run("menu Login", $"type Email = {email}", $"type Password = {password}", "tap Login");
}
