// Stands in for the CommunityToolkit.Maui package (its hosting extension and toast),
// whose controls need platform handlers that plain net10.0 lacks. A toast shows on the host's text
// screen as a Console line.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast : IToast
    {
        readonly string _text;

        Toast(string text) => _text = text;

        /// <summary>Duration and text size only shape the look of a phone's toast; a text screen has none.</summary>
        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new Toast(message);

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {_text}");
            return Task.CompletedTask;
        }
    }
}
