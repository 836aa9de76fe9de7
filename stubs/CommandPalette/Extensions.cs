// Stand-in for the Command Palette SDK's interfaces (NuGet Microsoft.CommandPalette.Extensions),
// which is not served here. Real type and member names; only the members that Olive and the
// example palette call.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Microsoft.CommandPalette.Extensions
{
    using Windows.Foundation;

    public enum ProviderType
    {
        Commands,
    }

    public enum MessageState
    {
        Info,
        Success,
        Warning,
        Error,
    }

    /// <summary>
    /// The SDK's CommandResultKind also has GoHome, GoBack, Hide, GoToPage, ShowToast and Confirm;
    /// this stub keeps only Dismiss and KeepOpen.
    /// </summary>
    public enum CommandResultKind
    {
        Dismiss,
        KeepOpen,
    }

    /// <summary>
    /// The SDK's OptionalColor carries HasValue and Color; this stub's struct is empty.
    /// </summary>
    public struct OptionalColor
    {
    }

    public interface IExtension
    {
        object? GetProvider(ProviderType providerType);
    }

    public interface IExtensionHost
    {
        void ShowStatus(IStatusMessage message);

        void HideStatus(IStatusMessage message);
    }

    public interface IStatusMessage
    {
        string Message { get; }

        MessageState State { get; }
    }

    public interface ICommandProvider
    {
        string Id { get; }

        string DisplayName { get; }

        IIconInfo? Icon { get; }

        ICommandSettings? Settings { get; }

        ICommandItem[] TopLevelCommands();

        void InitializeWithHost(IExtensionHost host);
    }

    public interface ICommandSettings
    {
        IContentPage SettingsPage { get; }
    }

    public interface IIconData
    {
        string Icon { get; }
    }

    /// <summary>
    /// The SDK's IIconInfo has Dark as well as Light icon data; this stub has only Light.
    /// </summary>
    public interface IIconInfo
    {
        IIconData Light { get; }
    }

    public interface ICommand
    {
        string Name { get; }

        IIconInfo? Icon { get; }
    }

    public interface IInvokableCommand : ICommand
    {
        ICommandResult Invoke(object? sender);
    }

    public interface ICommandResult
    {
        CommandResultKind Kind { get; }
    }

    public interface ICommandItem
    {
        ICommand? Command { get; }

        IIconInfo? Icon { get; }

        string Title { get; }

        string Subtitle { get; }
    }

    public interface IListItem : ICommandItem
    {
    }

    public interface IPage : ICommand
    {
        string Title { get; }

        bool IsLoading { get; }
    }

    public interface IListPage : IPage, INotifyItemsChanged
    {
        ICommandItem? EmptyContent { get; }

        IListItem[] GetItems();
    }

    public interface IDynamicListPage : IListPage
    {
        string SearchText { set; }
    }

    public interface IContentPage : IPage
    {
        IContent[] GetContent();
    }

    public interface IContent
    {
    }

    public interface IFormContent : IContent
    {
        string TemplateJson { get; }

        ICommandResult SubmitForm(string inputs, string data);
    }

    public interface IGridProperties
    {
    }

    public interface IFilters
    {
    }

    public interface IItemsChangedEventArgs
    {
        int TotalItems { get; }
    }

    public interface IPropChangedEventArgs
    {
        string PropertyName { get; }
    }

    public interface INotifyItemsChanged
    {
        event TypedEventHandler<object, IItemsChangedEventArgs>? ItemsChanged;
    }

    public interface INotifyPropChanged
    {
        event TypedEventHandler<object, IPropChangedEventArgs>? PropChanged;
    }
}
