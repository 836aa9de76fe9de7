using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.CommandPalette.Extensions;
using Xunit;

namespace Olive.Tests;

[CollectionDefinition(nameof(KlipyServer))]
public sealed class KlipyServerCollection : ICollectionFixture<KlipyServer>;

/// <summary>
/// The Klipy stand-in, started once on a free loopback port, with KlipyClient pointed at it.
/// </summary>
public sealed class KlipyServer : IDisposable
{
    public const string ApiKey = "test-key";
    public const string KeySettings = $$"""{"Olive.KlipyApiKey": "{{ApiKey}}"}""";

    private readonly Process _process;

    public KlipyServer()
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "KlipyServer.dll");
        // Port 0 lets the system choose a free port, and the chosen address is read back from the
        // server's own "Now listening on" line.
        _process = Process.Start(new ProcessStartInfo("dotnet", [dll, "--urls", "http://127.0.0.1:0", "--ApiKey", ApiKey])
        {
            RedirectStandardOutput = true,
        })!;
        var listening = new TaskCompletionSource<string>();
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data?.Split("Now listening on: ") is [_, var url])
            {
                listening.TrySetResult(url);
            }
        };
        _process.BeginOutputReadLine();
        // The base URL goes into a process-wide environment variable. The constructor blocks for
        // up to 30 seconds, and .Result throws if no address was printed by then.
        Environment.SetEnvironmentVariable("KLIPY_BASE_URL", listening.Task.WaitAsync(TimeSpan.FromSeconds(30)).Result);
    }

    public void Dispose() => _process.Kill();
}

/// <summary>
/// Plays the palette's part through the SDK's interfaces, with Olive's settings in a new folder.
/// </summary>
public sealed class Palette : IExtensionHost
{
    public Palette()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Provider = (ICommandProvider)new OliveExtension().GetProvider(ProviderType.Commands)!;
        Provider.InitializeWithHost(this);
        Page = (IDynamicListPage)Provider.TopLevelCommands()[0].Command!;
        Form = (IFormContent)Provider.Settings!.SettingsPage.GetContent()[0];
    }

    public ICommandProvider Provider { get; }

    public IDynamicListPage Page { get; }

    public IFormContent Form { get; }

    public ConcurrentQueue<string> Statuses { get; } = [];

    public string[] Titles => Page.GetItems().Select(item => item.Title).ToArray();

    public void ShowStatus(IStatusMessage message) => Statuses.Enqueue(message.Message);

    public void HideStatus(IStatusMessage message)
    {
    }

    public void Submit(string json) => Form.SubmitForm(json, string.Empty);

    /// <summary>
    /// Types into the search box and waits until the page has shown what the search found.
    /// </summary>
    public async Task TypeAsync(string text)
    {
        // The handler is attached before SearchText is set, so an immediate ItemsChanged is not
        // missed. Continuations run asynchronously, so the test does not resume on the thread that
        // raised the event.
        var settled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Page.ItemsChanged += (_, _) => settled.TrySetResult();
        Page.SearchText = text;
        await settled.Task.WaitAsync(TimeSpan.FromSeconds(15));
        Assert.True(SpinWait.SpinUntil(() => !Page.IsLoading, TimeSpan.FromSeconds(1)));
    }

    public ICommandResult Invoke(int index) => ((IInvokableCommand)Page.GetItems()[index].Command!).Invoke(Page);

    public static async Task WaitUntil(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            // At 50 ms a poll, the condition gets about 300 checks before 15 seconds have passed
            // and the test fails.
            Assert.True(waited < 15000, "Timed out.");
            await Task.Delay(50);
        }
    }
}
