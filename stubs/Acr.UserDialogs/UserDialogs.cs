// Stands in for the Acr.UserDialogs package (Android dialogs), which has no plain net10.0 build.
// Loading goes to the host's text screen as a Console line; alerts, confirms and action sheets
// go through MAUI's own dialogs on the current page, which the host answers.
using Microsoft.Maui.Controls;

namespace Acr.UserDialogs;

public class AlertConfig
{
    public string? Title { get; set; }
    public string? Message { get; set; }
    public string OkText { get; set; } = "Ok";
}

public sealed class UserDialogs
{
    static readonly object Gate = new();
    string? _loading;

    public static UserDialogs Instance { get; } = new();

    /// <summary>Android hands over its activity here; nothing here needs it.</summary>
    public static void Init(object activity) { }

    public void ShowLoading(string title)
    {
        lock (Gate) _loading = title ?? "";
        Console.WriteLine($"[loading] {title}");
    }

    public void HideLoading()
    {
        bool shown;
        lock (Gate) { shown = _loading != null; _loading = null; }
        if (shown) Console.WriteLine("[loading] done");
    }

    /// <summary>Shows the alert and returns at once.</summary>
    public void Alert(AlertConfig config) => _ = AlertAsync(config);

    public Task AlertAsync(AlertConfig config) =>
        OnPage(page => page.DisplayAlertAsync(config.Title, config.Message, config.OkText).ContinueWith(_ => true));

    public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText) =>
        OnPage(page => page.DisplayAlertAsync(title, message, okText, cancelText));

    public Task<string> ActionSheetAsync(string title, string cancel, string destructive,
        CancellationToken? cancelToken = null, params string[] buttons) =>
        OnPage(async page => await page.DisplayActionSheetAsync(title, cancel,
                   string.IsNullOrEmpty(destructive) ? null : destructive, buttons) ?? cancel);

    static Task<T> OnPage<T>(Func<Page, Task<T>> show) =>
        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() => show(Shell.Current));
}
