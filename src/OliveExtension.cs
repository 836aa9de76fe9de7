using Microsoft.CommandPalette.Extensions;

namespace Olive;

/// <summary>
/// The class the palette creates; it asks here for Olive's command provider.
/// </summary>
public sealed class OliveExtension : IExtension
{
    private readonly OliveCommandsProvider _provider = new();

    public object? GetProvider(ProviderType providerType)
    {
        return providerType == ProviderType.Commands ? _provider : null;
    }
}
