// Stand-in for MAUI's Android platform part (MauiApplication, MauiAppCompatActivity and what the
// platform gives a running MAUI app): a dispatcher, the device services, handlers with a MauiContext,
// and alerts that wait on the phone's screen until the user chooses a button. Nothing is drawn:
// PhoneHost.Screen holds the window that the phone stand-in shows as text.
using System.Reflection;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using PhoneHost;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        {
            Current = this;
            Android.App.Application.Context = this;
        }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Platform_Servicios.Instalar();
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            Screen.Context = new MauiContext(new Servicios_Telefono(Services));
            ((Element)Application).Handler = new Element_Handler(Screen.Context);
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            var app = MauiApplication.Current.Application;
            var window = (Window)app.CreateWindow(new ActivationState(Screen.Context));
            window.Handler = new Element_Handler(Screen.Context);
            Screen.Window = window;
            Screen.Give_Handler(window.Page);
        }
    }

    // Services that the MAUI package leaves unimplemented on plain net10.0, installed as Android does.
    static class Platform_Servicios
    {
        static void Poner(Type tipo, string metodo, object valor) =>
            tipo.GetMethod(metodo, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { valor });

        public static void Instalar()
        {
            Directory.CreateDirectory(Telefono.DataDir);
            DispatcherProvider.SetCurrent(new Dispatcher_Telefono());
            Poner(typeof(Preferences), "SetDefault", new Preferencias_Archivo());
            Poner(typeof(DeviceInfo), "SetCurrent", new Info_Telefono());
            Poner(typeof(DeviceDisplay), "SetCurrent", new Pantalla_Telefono());
            Poner(typeof(Clipboard), "SetDefault", new Portapapeles());
            Poner(typeof(Launcher), "SetDefault", new Abridor());
            Poner(typeof(Browser), "SetDefault", new Abridor());
            Poner(typeof(Geolocation), "SetDefault", new Ubicacion());
            DependencyService.Register<IFontNamedSizeService, Tamanos_Fuente>();
        }
    }

    // Android's sizes for the named font sizes ("Large" and the like).
    class Tamanos_Fuente : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            NamedSize.Caption => 12, _ => 14
        };
    }

    // Work for the UI goes to the phone's main thread.
    class Dispatcher_Telefono : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => !Main_Thread.IsMain;
        public IDispatcher GetForCurrentThread() => this;
        public bool Dispatch(Action action)
        {
            if (IsDispatchRequired) Main_Thread.Post(action); else action();
            return true;
        }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Main_Thread.Post(action));
            return true;
        }
        public IDispatcherTimer CreateTimer() => new Temporizador();

        class Temporizador : IDispatcherTimer
        {
            Timer timer;
            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler Tick;
            public void Start() => timer = new Timer(_ => Main_Thread.Post(() => { Tick?.Invoke(this, EventArgs.Empty); if (!IsRepeating) Stop(); }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            public void Stop() { timer?.Dispose(); timer = null; }
        }
    }

    // Preferences kept in a file in the phone's data folder, so a second start remembers the device.
    class Preferencias_Archivo : IPreferences
    {
        readonly object cerrojo = new();
        string Archivo => Path.Combine(Telefono.DataDir, "preferences.json");

        Dictionary<string, string> Leer() => File.Exists(Archivo)
            ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Archivo))
            : new Dictionary<string, string>();

        void Cambiar(Action<Dictionary<string, string>> cambio)
        {
            lock (cerrojo)
            {
                var d = Leer();
                cambio(d);
                File.WriteAllText(Archivo, System.Text.Json.JsonSerializer.Serialize(d));
            }
        }

        /// <summary>
        /// Every method here ignores sharedName, so all names share one file, unlike MAUI, which
        /// keeps a separate store for each shared name.
        /// </summary>
        public bool ContainsKey(string key, string sharedName = null) { lock (cerrojo) return Leer().ContainsKey(key); }
        public void Remove(string key, string sharedName = null) => Cambiar(d => d.Remove(key));
        public void Clear(string sharedName = null) => Cambiar(d => d.Clear());
        public void Set<T>(string key, T value, string sharedName = null) =>
            Cambiar(d => d[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (cerrojo)
                return Leer().TryGetValue(key, out var v)
                    ? (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture)
                    : defaultValue;
        }
    }

    class Info_Telefono : IDeviceInfo
    {
        /// <summary>
        /// These are fixed values, where MAUI reports the device's own model, maker and Android
        /// version.
        /// </summary>
        public string Model => "Phone";
        public string Manufacturer => "Stand-in";
        public string Name => "Phone " + Environment.MachineName;
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    class Pantalla_Telefono : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        /// <summary>
        /// Always reports a 1080 by 2400 portrait display, where MAUI reports the real screen. As a
        /// result, Comentarios, which hides its logo below 2000 pixels, always shows it here.
        /// </summary>
        public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        /// <summary>
        /// Subscribers are dropped and the event never fires, unlike MAUI, which raises it when the
        /// display changes, such as on rotation.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    class Portapapeles : IClipboard
    {
        public bool HasText => !string.IsNullOrEmpty(Telefono.ClipboardText);
        public event EventHandler<EventArgs> ClipboardContentChanged;
        public Task<string> GetTextAsync() => Task.FromResult(Telefono.ClipboardText);
        public Task SetTextAsync(string text)
        {
            Telefono.ClipboardText = text;
            Telefono.Log("copied: " + text);
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }

    class Abridor : ILauncher, IBrowser
    {
        /// <summary>
        /// Nothing is opened: each call only logs the target and reports success, and CanOpenAsync
        /// is always true. MAUI instead hands the URI or file to another app or to the browser.
        /// </summary>
        static Task<bool> Abrir(string que)
        {
            Telefono.Log("opens: " + que);
            return Task.FromResult(true);
        }
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Abrir(uri.OriginalString);
        public Task<bool> OpenAsync(OpenFileRequest request) => Abrir(request.File.FullPath);
        public Task<bool> TryOpenAsync(Uri uri) => Abrir(uri.OriginalString);
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Abrir(uri.OriginalString);
    }

    // No fix has been taken yet on this phone, so there is no last known location.
    class Ubicacion : IGeolocation
    {
        public bool IsListeningForeground => false;
        public bool IsEnabled => false;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);
        /// <summary>
        /// GetLocationAsync also gives null at once, where MAUI requests a fresh fix from the
        /// device.
        /// </summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult<Location>(null);
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
        public void StopListeningForeground() { }
    }

    // The MauiContext's services: the app's own, plus the alerts, which wait on the phone's screen.
    class Servicios_Telefono : IServiceProvider, IKeyedServiceProvider
    {
        readonly IServiceProvider app;
        public Servicios_Telefono(IServiceProvider app) { this.app = app; }

        readonly Func<Page, AlertArguments, Task<bool>> alerta = async (page, a) =>
            await Screen.Ask(a.Title, a.Message, new[] { a.Accept, a.Cancel }) == a.Accept;

        readonly Func<Page, ActionSheetArguments, Task<string>> hoja = (page, a) =>
            Screen.Ask(a.Title, null, a.Buttons.Prepend(a.Destruction).Append(a.Cancel).ToArray());

        public object GetService(Type serviceType) => app.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => alerta,
            "Microsoft.Maui.Controls.DisplayActionSheet" => hoja,
            _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
        };

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("no service " + serviceKey);
    }

    public class Element_Handler : ElementHandler<IElement, object>
    {
        static readonly CommandMapper<IElement, Element_Handler> Comandos = new()
        {
            ["Terminate"] = (h, v, a) => Screen.Quit(),
            ["Quit"] = (h, v, a) => Screen.Quit(),
        };

        public Element_Handler(IMauiContext context) : base(new PropertyMapper<IElement, Element_Handler>(), Comandos)
        {
            SetMauiContext(context);
        }

        /// <summary>
        /// Returns a bare object, where MAUI's Android handlers create a native view.
        /// </summary>
        protected override object CreatePlatformElement() => new object();
    }

    public class View_Handler : ViewHandler<IView, object>
    {
        public View_Handler(IMauiContext context) : base(new PropertyMapper<IView, View_Handler>())
        {
            SetMauiContext(context);
        }

        protected override object CreatePlatformView() => new object();
    }
}

namespace PhoneHost
{
    using Microsoft.Maui;

    // The phone's main thread (Android's main looper): the app's UI work, the continuations of its
    // awaits and what other threads dispatch run there one at a time, as on the device.
    public static class Main_Thread
    {
        static readonly System.Collections.Concurrent.BlockingCollection<Action> cola = new();
        static readonly Contexto contexto = new();
        static Thread hilo;
        public static bool IsMain => Thread.CurrentThread == hilo;

        class Contexto : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Main_Thread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return 0; });
            public override SynchronizationContext CreateCopy() => this;
        }

        public static void Start()
        {
            hilo = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(contexto);
                foreach (var trabajo in cola.GetConsumingEnumerable())
                {
                    try { trabajo(); }
                    catch (Exception e) { Telefono.Log("app error: " + e); }
                }
            }) { IsBackground = true, Name = "main" };
            hilo.Start();
        }

        public static void Post(Action trabajo) => cola.Add(trabajo);

        // On the main thread: runs what is posted until the task ends (at most the timeout).
        public static bool Wait(Task task, TimeSpan timeout)
        {
            var fin = DateTime.UtcNow + timeout;
            while (!task.IsCompleted && DateTime.UtcNow < fin)
                if (cola.TryTake(out var trabajo, 50))
                {
                    try { trabajo(); }
                    catch (Exception e) { Telefono.Log("app error: " + e); }
                }
            return task.IsCompleted;
        }

        // Runs f on the main thread and waits for its result.
        public static T Run<T>(Func<T> f)
        {
            if (IsMain) return f();
            var resultado = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { resultado.SetResult(f()); }
                catch (Exception e) { resultado.SetException(e); }
            });
            return resultado.Task.GetAwaiter().GetResult();
        }
    }

    public record Alert(string Title, string Message, string[] Buttons, TaskCompletionSource<string> Answer);

    // The phone's screen: the app's window, the alerts waiting for an answer, and the quit signal.
    public static class Screen
    {
        public static IMauiContext Context { get; internal set; }
        public static Window Window { get; internal set; }
        public static List<Alert> Alerts { get; } = new();
        public static bool Closed { get; private set; }
        public static event Action Quitting;

        public static Task<string> Ask(string title, string message, string[] buttons)
        {
            var a = new Alert(title, message, buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray(), new TaskCompletionSource<string>());
            lock (Alerts) Alerts.Add(a);
            Telefono.Log("alert: " + title + (message == null ? "" : " - " + message) + " [" + string.Join("] [", a.Buttons) + "]");
            return a.Answer.Task;
        }

        public static void Give_Handler(IView view)
        {
            if (view is VisualElement v && v.Handler == null)
                v.Handler = new View_Handler(Context);
        }

        internal static void Quit()
        {
            Closed = true;
            Telefono.Log("app closed");
            Quitting?.Invoke();
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform_Android
    {
        extension(Platform)
        {
            public static Android.Content.Context AppContext => Android.App.Application.Context;
        }
    }
}
