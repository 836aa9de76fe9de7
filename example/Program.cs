// A console stand-in for the Command Palette, Olive's Windows-only host. Like the palette, it speaks
// to Olive only through the SDK's interfaces. It reads lines from standard input:
//   any text         typed into the Olive page's search box
//   copy N           invokes the command of result N
//   settings         prints the settings form
//   settings {json}  submits the settings form, e.g. settings {"Olive.KlipyApiKey": "demo-key"}
using Microsoft.CommandPalette.Extensions;
using Olive;

var provider = (ICommandProvider)new OliveExtension().GetProvider(ProviderType.Commands)!;
var host = new ConsoleHost();
provider.InitializeWithHost(host);
Console.WriteLine($"{provider.DisplayName} ({provider.Id})");
foreach (var command in provider.TopLevelCommands())
{
    Console.WriteLine($"  {command.Title}: {command.Command?.Name}");
}

var page = (IDynamicListPage)provider.TopLevelCommands()[0].Command!;
var form = (IFormContent)provider.Settings!.SettingsPage.GetContent()[0];
var settled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
// The page raises ItemsChanged when a search has settled, and at once when the box is cleared.
page.ItemsChanged += (_, _) => settled.TrySetResult();

while (Console.ReadLine() is { } line)
{
    if (line == "settings")
    {
        Console.WriteLine(form.TemplateJson);
    }
    else if (line.StartsWith("settings ", StringComparison.Ordinal))
    {
        Console.WriteLine(form.SubmitForm(line["settings ".Length..], string.Empty).Kind);
    }
    else if (line.StartsWith("copy ", StringComparison.Ordinal) && int.TryParse(line["copy ".Length..], out var number))
    {
        var copy = (IInvokableCommand)page.GetItems()[number - 1].Command!;
        Console.WriteLine(copy.Invoke(page).Kind);

        // The copy goes on after Invoke returns; it is over once its toasts are hidden.
        while (host.ShownToasts > 0)
        {
            await Task.Delay(100);
        }
    }
    else
    {
        settled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        page.SearchText = line;
        await Task.WhenAny(settled.Task, Task.Delay(TimeSpan.FromSeconds(15)));
        SpinWait.SpinUntil(() => !page.IsLoading, TimeSpan.FromSeconds(1));
        Console.WriteLine(page.Title);
        var items = page.GetItems();
        for (var i = 0; i < items.Length; i++)
        {
            Console.WriteLine($"  {i + 1}. {items[i].Title}");
        }

        if (items.Length == 0 && page.EmptyContent is { } empty)
        {
            Console.WriteLine($"  {empty.Title}: {empty.Subtitle}");
        }
    }
}

internal sealed class ConsoleHost : IExtensionHost
{
    private int _shownToasts;

    public int ShownToasts => _shownToasts;

    public void ShowStatus(IStatusMessage message)
    {
        Interlocked.Increment(ref _shownToasts);
        Console.WriteLine($"[{message.State}] {message.Message}");
    }

    public void HideStatus(IStatusMessage message) => Interlocked.Decrement(ref _shownToasts);
}
