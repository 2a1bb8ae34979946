// The device: starts the app the way Android does (new MainApplication, OnCreate, then
// MainActivity.OnCreate), shows the visible page as text and plays what a person does on it.
using System.Globalization;
using System.Reflection;
using System.Text;
using Android.Runtime;
using Camera.MAUI;
using Microsoft.Maui.Controls.Internals;
using Plugin.Fingerprint;
using Plugin.FirebasePushNotification;
using PhoneHost;
using SelfServiceApp;

public class Phone
{
    Page mostrada;
    public bool Closed => Screen.Closed;

    public static Phone Start(string dataDir, TextWriter salida)
    {
        Telefono.DataDir = Path.GetFullPath(dataDir);
        Telefono.Out = salida;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
        Main_Thread.Start();
        return Main_Thread.Run(() =>
        {
            var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            app.OnCreate();
            new MainActivity().PerformCreate(null);
            var phone = new Phone();
            phone.Actualizar();
            return phone;
        });
    }

    Shell Shell => Screen.Window.Page as Shell;

    public Page Visible()
    {
        var modal = Shell.Navigation.ModalStack.LastOrDefault();
        if (modal != null) return modal;
        var content = Shell.CurrentItem?.CurrentItem?.CurrentItem;
        return content == null ? null : (Page)((IShellContentController)content).GetOrCreateContent();
    }

    // The page on screen gets a handler and appears; the one it replaced disappears.
    void Actualizar()
    {
        var p = Visible();
        if (p == mostrada || p == null) return;
        Screen.Give_Handler(p);
        mostrada?.SendDisappearing();
        mostrada = p;
        p.SendAppearing();
        foreach (var cam in Todos(p).OfType<CameraView>()) cam.Load_Cameras();
    }

    // A command runs on the phone's main thread, as a touch does; while the person waits, the
    // phone goes on working.
    public string Run(string linea)
    {
        if (linea.StartsWith("wait "))
        {
            if (double.TryParse(linea[5..], CultureInfo.InvariantCulture, out double segundos))
                Thread.Sleep(TimeSpan.FromSeconds(segundos));
            linea = "";
        }
        return Main_Thread.Run(() => Comando_Main(linea));
    }

    string Comando_Main(string linea)
    {
        if (linea == "")
        {
            Actualizar();
            return "ok";
        }
        try
        {
            Actualizar();
            string salida = Comando(linea.Trim());
            Actualizar();
            return salida;
        }
        catch (Exception e)
        {
            return "error: " + (e is TargetInvocationException t ? t.InnerException : e);
        }
    }

    string Comando(string linea)
    {
        var partes = linea.Split(' ', 2);
        string arg = partes.Length > 1 ? partes[1].Trim() : "";
        switch (partes[0])
        {
            case "show": return Mostrar();
            case "type":
                var p = arg.Split(' ', 2);
                var campo = Todos(Visible()).FirstOrDefault(e => e.StyleId == p[0]);
                string texto = p.Length > 1 ? p[1] : "";
                if (campo is Entry en) en.Text = texto;
                else if (campo is Editor ed) ed.Text = texto;
                else return "no field " + p[0];
                return "ok";
            case "tap": return Tocar(arg);
            case "photo": return Tocar("Tirar foto");
            case "tab": return Pestana(arg);
            case "refresh":
                var rv = Todos(Visible()).OfType<RefreshView>().FirstOrDefault();
                if (rv == null) return "nothing to refresh here";
                rv.IsRefreshing = true;
                return "ok";
            case "swipe":
                var s = arg.Split(' ', 2);
                return Deslizar(int.Parse(s[0]), s.Length > 1 ? s[1] : "");
            case "tap-row":
                var fila = Filas(Visible()).ElementAtOrDefault(int.Parse(arg) - 1);
                var toque = fila == null ? null : Todos(fila).FirstOrDefault(e => Gestos(e).Any());
                if (toque == null) return "no row " + arg;
                Tap_Gesto((View)toque);
                return "ok";
            case "choose": return Elegir(arg);
            case "back":
                if (Shell.Navigation.ModalStack.Count == 0) return "nothing to go back to";
                Shell.Navigation.PopModalAsync();
                return "ok";
            case "scan":
                var cv = Todos(Visible()).OfType<CameraView>().FirstOrDefault();
                if (cv == null) return "no camera on this page";
                return cv.See_QR(arg) ? "ok" : "the camera is not reading codes";
            case "finger":
                CrossFingerprint.Sensor = arg switch { "ok" => Fingerprint_Sensor.Ok, "fail" => Fingerprint_Sensor.Fail, _ => Fingerprint_Sensor.None };
                return "fingerprint sensor: " + CrossFingerprint.Sensor;
            case "push":
                FirebasePushNotificationManager.Deliver(arg);
                return "ok";
            case "clipboard": return "clipboard: " + Telefono.ClipboardText;
            default: return "commands: show, type NAME TEXT, tap TEXT, tab NAME, refresh, swipe ROW ITEM, tap-row ROW, choose BUTTON, back, scan TEXT, photo, finger none|ok|fail, push TEXT, clipboard, wait SECONDS, quit";
        }
    }

    string Pestana(string nombre)
    {
        foreach (var item in Shell.Items)
            foreach (var tab in item.Items)
                if (tab.Title == nombre || tab.Route == nombre)
                {
                    Main_Thread.Wait(Shell.GoToAsync("///Home/" + tab.Route), TimeSpan.FromSeconds(15));
                    return Shell.CurrentItem.CurrentItem == tab ? "ok" : "stays on " + Visible()?.Title;
                }
        return "no tab " + nombre;
    }

    string Elegir(string boton)
    {
        Alert a;
        lock (Screen.Alerts) a = Screen.Alerts.FirstOrDefault();
        if (a == null) return "no alert";
        if (!a.Buttons.Contains(boton)) return "the alert has no button " + boton;
        lock (Screen.Alerts) Screen.Alerts.Remove(a);
        a.Answer.SetResult(boton);
        return "ok";
    }

    // ---------------- the visual tree ----------------

    static IEnumerable<Element> Hijos(Element e) => e switch
    {
        Layout l => l.Children.OfType<Element>(),
        ContentPage cp => new[] { cp.Content },
        ScrollView sv => new[] { sv.Content },
        Border b => new[] { b.Content },
        ContentView cv => new[] { cv.Content },
        ViewCell c => new[] { c.View },
        _ => Array.Empty<Element>()
    };

    static IEnumerable<Element> Todos(Element e)
    {
        if (e == null) yield break;
        yield return e;
        foreach (var h in Hijos(e).Where(h => h != null))
            foreach (var x in Todos(h)) yield return x;
    }

    static bool Visible(Element e)
    {
        for (var x = e; x != null; x = x.Parent)
            if (x is VisualElement v && !v.IsVisible) return false;
        return true;
    }

    static IEnumerable<TapGestureRecognizer> Gestos(Element e) =>
        e is View v ? v.GestureRecognizers.OfType<TapGestureRecognizer>() : Enumerable.Empty<TapGestureRecognizer>();

    static void Tap_Gesto(View v)
    {
        var metodo = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var g in Gestos(v))
            metodo.Invoke(g, new object[] { v, null });
    }

    /// <summary>
    /// Each call builds a fresh view from the template and binds it to the item. A CollectionView
    /// or ListView on a device keeps the views it has realized, so anything a command sets on the
    /// row view itself is gone by the next command, while changes to the bound item remain.
    /// </summary>
    static View Fila(object item, DataTemplate plantilla)
    {
        var contenido = plantilla.CreateContent();
        var v = contenido is ViewCell c ? c.View : (View)contenido;
        v.BindingContext = item;
        return v;
    }

    static IEnumerable<View> Filas(Element pagina)
    {
        foreach (var e in Todos(pagina))
        {
            var (fuente, plantilla) = e switch
            {
                ItemsView iv => (iv.ItemsSource, iv.ItemTemplate),
                ListView lv => (lv.ItemsSource, lv.ItemTemplate),
                _ => (null, null)
            };
            if (fuente != null && plantilla != null)
                foreach (var item in fuente) yield return Fila(item, plantilla);
        }
    }

    static string Fuente(ImageSource s) => s switch
    {
        FileImageSource f => f.File,
        UriImageSource u => u.Uri?.ToString(),
        _ => s?.ToString()
    };

    string Mostrar()
    {
        var sb = new StringBuilder();
        var p = Visible();
        sb.AppendLine("== " + p?.Title + (Shell.Navigation.ModalStack.Count > 0 ? " (modal)" : ""));
        if (Shell.Navigation.ModalStack.Count == 0 && Shell.CurrentItem?.Items.Count > 1)
            sb.AppendLine("tabs: " + string.Join(" | ", Shell.CurrentItem.Items.Select(t => (t == Shell.CurrentItem.CurrentItem ? "*" : "") + t.Title + " <" + Fuente(t.Icon) + ">")));
        int fila = 0;
        Dibujar(p, sb, "", ref fila);
        lock (Screen.Alerts)
            foreach (var a in Screen.Alerts)
                sb.AppendLine("ALERT: " + a.Title + (a.Message == null ? "" : " - " + a.Message) + " [" + string.Join("] [", a.Buttons) + "]");
        return sb.ToString().TrimEnd();
    }

    void Dibujar(Element e, StringBuilder sb, string sangria, ref int fila)
    {
        if (e == null || (e is VisualElement ve && !ve.IsVisible)) return;
        switch (e)
        {
            case Label l:
                string t = l.Text ?? l.FormattedText?.ToString();
                if (!string.IsNullOrWhiteSpace(t)) sb.AppendLine(sangria + t.Trim());
                return;
            case Entry en:
                sb.AppendLine($"{sangria}[{en.StyleId}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}]");
                return;
            case Editor ed:
                sb.AppendLine($"{sangria}[{ed.StyleId}: {ed.Text}]");
                return;
            case Button b:
                sb.AppendLine($"{sangria}({b.Text}){(b.IsEnabled ? "" : " disabled")}");
                return;
            case ImageButton ib:
                sb.AppendLine($"{sangria}(image button {Fuente(ib.Source)})");
                return;
            case BarcodeImage bi:
                sb.AppendLine($"{sangria}[QR: {bi.Barcode}]");
                return;
            case Image im:
                sb.AppendLine($"{sangria}<image {Fuente(im.Source)}>");
                return;
            case CameraView cv:
                sb.AppendLine($"{sangria}[camera {(cv.Running ? "on" : "off")}]");
                return;
            case ItemsView or ListView:
                foreach (var v in Filas(e))
                {
                    sb.AppendLine($"{sangria}#{++fila}");
                    Dibujar(v, sb, sangria + "  ", ref fila);
                }
                return;
        }
        foreach (var h in Hijos(e)) Dibujar(h, sb, sangria, ref fila);
    }

    string Tocar(string que)
    {
        var todos = Todos(Visible()).ToList();
        bool Es(Element e) => e.StyleId == que || e switch
        {
            Button b => string.Equals(b.Text, que, StringComparison.OrdinalIgnoreCase),
            ImageButton ib => Fuente(ib.Source) == que || SemanticProperties.GetHint(ib) == que,
            _ => false
        } || (Gestos(e).Any() && Todos(e).Any(x => x is Label l && l.Text?.Trim() == que || x is Image i && Fuente(i.Source) == que));

        // A real touch cannot reach an element that is not visible. Here a hidden match is still
        // pressed when no visible element matches, and the answer says so.
        var blanco = todos.Where(e => Es(e) && (e is Button or ImageButton || Gestos(e).Any()))
                          .OrderBy(e => Visible(e) ? 0 : 1).FirstOrDefault();
        if (blanco == null) return "nothing to tap: " + que;
        string nota = Visible(blanco) ? "ok" : "ok (pressed a hidden element)";
        if (blanco is Button bt)
        {
            if (!bt.IsEnabled) return "disabled: " + que;
            bt.SendClicked();
        }
        else if (blanco is ImageButton ib) ((IButtonController)ib).SendClicked();
        else Tap_Gesto((View)blanco);
        return nota;
    }

    string Deslizar(int n, string accion)
    {
        var fila = Filas(Visible()).ElementAtOrDefault(n - 1);
        var sv = fila == null ? null : Todos(fila).OfType<SwipeView>().FirstOrDefault();
        if (sv == null) return "no swipe on row " + n;
        var item = sv.RightItems.Concat(sv.LeftItems).OfType<SwipeItem>().FirstOrDefault(i => i.Text == accion);
        if (item == null) return "no swipe item " + accion;
        if (!item.IsEnabled) return "disabled: " + accion;
        ((Microsoft.Maui.ISwipeItem)item).OnInvoked();
        return "ok";
    }
}
