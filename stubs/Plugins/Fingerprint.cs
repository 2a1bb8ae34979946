// Stand-in for Plugin.Fingerprint (no registry serves it): asks the phone's fingerprint sensor,
// whose state the phone stand-in sets (none: not available, ok: the finger is accepted, fail: refused).
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability { Available, NoImplementation, NoApi, NoPermission, NoSensor, NoFingerprint, Unknown, Denied }

    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, FallbackRequested, Failed, Canceled, TooManyAttempts, UnknownError, NotAvailable, Denied }

    public class AuthenticationRequestConfiguration
    {
        public string Title { get; }
        public string Reason { get; }
        public AuthenticationRequestConfiguration(string title, string reason) { Title = title; Reason = reason; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public enum Fingerprint_Sensor { None, Ok, Fail }

    public static class CrossFingerprint
    {
        static Func<Android.App.Activity> activityResolver;
        public static Fingerprint_Sensor Sensor { get; set; } = Fingerprint_Sensor.None;
        public static IFingerprint Current { get; } = new Sensor_Huella();

        public static void SetCurrentActivityResolver(Func<Android.App.Activity> resolver) => activityResolver = resolver;

        class Sensor_Huella : IFingerprint
        {
            public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) =>
                Task.FromResult(Sensor == Fingerprint_Sensor.None ? FingerprintAvailability.NoFingerprint : FingerprintAvailability.Available);

            /// <summary>
            /// The answer comes at once with no system prompt, and the cancellation token is
            /// ignored.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancellationToken = default)
            {
                if (activityResolver?.Invoke() == null)
                    throw new InvalidOperationException("Fingerprint needs the current activity: call SetCurrentActivityResolver.");
                PhoneHost.Telefono.Log("fingerprint asked: " + config.Title + " - " + config.Reason);
                var status = Sensor switch
                {
                    Fingerprint_Sensor.Ok => FingerprintAuthenticationResultStatus.Succeeded,
                    Fingerprint_Sensor.Fail => FingerprintAuthenticationResultStatus.Failed,
                    _ => FingerprintAuthenticationResultStatus.NotAvailable
                };
                return Task.FromResult(new FingerprintAuthenticationResult { Status = status });
            }
        }
    }
}
