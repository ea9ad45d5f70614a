// Stands in for the Plugin.LocalNotification package (the phone's notification tray), which has no
// plain net10.0 build. The tray is the host's text screen: a notification is a Console line.
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification;

public static class LocalNotificationExtensions
{
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
}

public class NotificationRequestSchedule
{
    public DateTime? NotifyTime { get; set; }
}

public class NotificationRequest
{
    public int NotificationId { get; set; }
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string ReturningData { get; set; } = "";
    public NotificationRequestSchedule Schedule { get; set; } = new();
}

public interface INotificationService
{
    Task<bool> AreNotificationsEnabled();
    Task<bool> RequestNotificationPermission();
    Task<bool> Show(NotificationRequest request);
}

public static class LocalNotificationCenter
{
    public static INotificationService Current { get; } = new ConsoleNotificationService();

    sealed class ConsoleNotificationService : INotificationService
    {
        public Task<bool> AreNotificationsEnabled() => Task.FromResult(true);

        public Task<bool> RequestNotificationPermission() => Task.FromResult(true);

        public Task<bool> Show(NotificationRequest request)
        {
            Console.WriteLine($"[notification] {request.Title}: {request.Description}");
            return Task.FromResult(true);
        }
    }
}
