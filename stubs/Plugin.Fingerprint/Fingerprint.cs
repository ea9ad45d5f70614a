// Stands in for the Plugin.Fingerprint package (the phone's fingerprint reader), which has no plain
// net10.0 build. The reader is the host's screen: it asks with a MAUI alert on the current page.
// MONITOR_FINGERPRINT: "none" = no reader; "accept" / "deny" = answer without asking; else ask.
using Microsoft.Maui.Controls;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; init; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig,
            CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new ScreenFingerprint();

        /// <summary>Android hands over its activity here; the screen reader needs none.</summary>
        public static void SetCurrentActivityResolver(Func<object> resolver) { }
    }

    sealed class ScreenFingerprint : IFingerprint
    {
        static string Setting => (Environment.GetEnvironmentVariable("MONITOR_FINGERPRINT") ?? "").Trim().ToLowerInvariant();

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Setting != "none");

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config,
            CancellationToken cancellationToken = default)
        {
            switch (Setting)
            {
                case "accept": return new() { Authenticated = true };
                case "deny": return new() { Authenticated = false };
            }
            return new() { Authenticated = await Shell.Current.DisplayAlertAsync(config.Title, config.Reason, "Aceptar huella", "Rechazar") };
        }
    }
}
