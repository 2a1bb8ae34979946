/*
 * Runs a photo page. Once the camera list loads, the first camera's preview starts. The main
 * button switches between two modes: taking a photo, which stops the preview and shows the discard
 * button, and sending it. Sending uploads the JPEG to Firebase Storage under a name built from
 * Globales.Id_RND, the current time and the last known location. It then packs a frame into
 * Globales.Fn_Trama and sets the flags that other code watches to transmit it. The stream field
 * carries the photo between the two clicks, and discarding or any failure returns the page to
 * capture mode.
 */
#pragma warning disable 1591

using System;
using System.Linq;

namespace SelfServiceApp {
    
    
    /// <summary>
    /// Fotos
    /// </summary>
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Fotos.xaml")]
    public class Fotos : global::Microsoft.Maui.Controls.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Image Logo_Arriba;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.ActivityIndicator Esperar;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Camera.MAUI.CameraView cameraView;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Button Boton_Enviar;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Button Boton_Cancelar;
        
        /// <summary>
        /// Holds the captured JPEG between the capture click and the send click. Null means nothing
        /// is held, and sending with nothing held falls back to capture mode.
        /// </summary>
        private System.IO.Stream stream;
        
        public Fotos() {
            this.InitializeComponent();
        }
        
        protected override async void OnAppearing()
        {
            // MainDisplayInfo.Height is in physical pixels, so a screen 1920 pixels tall hides the
            // 200-unit logo.
            if (Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Height < 2000)
                Logo_Arriba.IsVisible = false;
        }
        
        protected override async void OnDisappearing()
        {
            // Resets the shared wait flag whenever the page leaves the screen, including after a
            // successful send closes the modal.
            Globales.Boton_ESPERAR = false;
        }
        
        void cameraView_CamerasLoaded(System.Object sender, System.EventArgs e)
        {
            // With an empty camera list no camera is assigned and the preview never starts.
            if (cameraView.Cameras.Count > 0)
            {
                cameraView.Camera = cameraView.Cameras.First();
                cameraView.MaximumWidthRequest = 100;
                cameraView.MaximumHeightRequest = 100;

                // Use MainThread to bind UI on UI thread
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Stops and then starts the preview so it runs with the camera just assigned.
                    await cameraView.StopCameraAsync();
                    await cameraView.StartCameraAsync();
                });
            }
        }
        
        void On_Evento_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs args)
        {
            // Tapping the green header closes the modal without sending.
            Navigation.PopModalAsync();
        }
        
        async void Button_Enviar(System.Object sender, System.EventArgs e)
        {
            // The button text is the mode. "Enviar" means a photo is waiting to be sent. Any other
            // text, including the initial "Tirar foto", takes a photo.
            if (Boton_Enviar.Text == "Enviar")
            {
                // Shows the spinner and disables the buttons so a second send cannot start during
                // the upload.
                Esperar.IsVisible = true;
                Esperar.IsRunning = true;
                Boton_Cancelar.IsVisible = false;
                Boton_Enviar.IsEnabled = false;

                if (stream != null)
                {
                    string Foto_Str;
                    // Slashes from the culture-formatted DateTime.Now are replaced with dashes
                    // because the name becomes a storage path, where "/" would split it into
                    // nested segments.
                    Foto_Str = Globales.Id_RND + "_" + DateTime.Now.ToString();
                    Foto_Str = Foto_Str.Replace("/", "-");
                    try
                    {
                        // Obtener la ubicación actual
                        var location = await Microsoft.Maui.Devices.Sensors.Geolocation.Default.GetLastKnownLocationAsync();

                        // GetLastKnownLocationAsync returns only a cached fix, so the coordinates
                        // may be missing and the name then holds only the id and time.
                        if (location != null)
                        {
                            // Añadir coordenadas a la descripción
                            Foto_Str += $" Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}";
                        }

                        //Guarda la foto en Firebase Storage
                        var storage = new Firebase.Storage.FirebaseStorage(
                        "YOUR_FIREBASE_PROJECT.appspot.com");
                        // The storage key is the descriptive name plus ".jpg", and the captured
                        // stream is uploaded as it is.
                        await storage
                            .Child(Foto_Str + ".jpg")
                            .PutAsync(stream);

                        //Gerar trama

                        int i, j;
                        byte[] Trama = new byte[600];
                        string Str0 = "Foto precio";

                        i = 0;

                        // The frame has three fixed bytes, a length-prefixed label and a
                        // length-prefixed photo name, with each char cast to its low 8 bits. For
                        // example, "Foto precio" has 11 chars, so byte 3 is 11 and bytes 4 to 14
                        // hold the label. A 30-char name then puts 30 at byte 15, fills bytes 16
                        // to 45, and i ends at 46.
                        Trama[i++] = 5;
                        Trama[i++] = 10;
                        Trama[i++] = 1;
                        Trama[i++] = (byte)Str0.Length;
                        for (j = 0; j < Str0.Length; j++)
                        {
                            Trama[i++] = (byte)Str0[j];
                        }
                        Trama[i++] = (byte)Foto_Str.Length;
                        for (j = 0; j < Foto_Str.Length; j++)
                        {
                            Trama[i++] = (byte)Foto_Str[j];
                        }
                        // Only the first i bytes are copied, and Fn_Trama_Len records that count,
                        // so readers must use the length rather than the array size.
                        for (j = 0; j < i; j++)
                        {
                            Globales.Fn_Trama[j] = Trama[j];
                        }
                        Globales.Fn_Trama_Len = i;
                        Globales.Fn_Espero_Fn = 0;
                        Globales.Fn_Encryptada = true;

                        // Sets Fn_Enviar to 1 with the reply fields cleared and Fn_Encryptada set,
                        // which hands the frame to code elsewhere. The page does not wait for the
                        // reply before thanking the user and closing.
                        Globales.Fn_Enviar = 1;
                        Globales.Fn_Respuesta = 0;
                        Globales.Fn_Respondio = 0;
                        // The thank-you sheet is answered while the page is shown, then the modal
                        // is closed.
                        await DisplayActionSheet("Obrigado pela foto", "", "OK");
                        await Navigation.PopModalAsync();
                    }
                    catch(Exception ex)
                    {
                        // A failure in the location lookup, upload or framing shows the exception
                        // text and then discards the photo, so the user must take it again.
                        await DisplayActionSheet("Error " + ex.ToString(), "", "OK");
                        Boton_Enviar.IsEnabled = true;
                        Esperar.IsVisible = false;
                        Esperar.IsRunning = false;
                        await cameraView.StartCameraAsync();
                        Boton_Cancelar.IsVisible = false;
                        Boton_Enviar.Text = "Tirar Foto";
                        stream = null;
                    }
                }
                else
                {
                    // Reached when "Enviar" is shown but no photo is held, and applies the same
                    // reset as Descartar.
                    Boton_Enviar.IsEnabled = true;
                    Esperar.IsVisible = false;
                    Esperar.IsRunning = false;
                    await cameraView.StartCameraAsync();
                    Boton_Cancelar.IsVisible = false;
                    Boton_Enviar.Text = "Tirar Foto";
                    stream = null;
                }
            }
            else
            {
                //Tira foto
                stream = await cameraView.TakePhotoAsync(Camera.MAUI.ImageFormat.JPEG);
                // The preview stays stopped while the photo waits to be sent or discarded, and
                // each reset path restarts it.
                await cameraView.StopCameraAsync();
                Boton_Cancelar.IsVisible = true;
                Boton_Enviar.Text = "Enviar";
            }
        }
        
        async void Button_Cancelar(System.Object sender, System.EventArgs e)
        {
            // Discarding returns to capture mode by re-enabling the button, hiding the spinner,
            // restarting the preview and dropping the held photo.
            Boton_Enviar.IsEnabled = true;
            Esperar.IsVisible = false;
            Esperar.IsRunning = false;
            await cameraView.StartCameraAsync();
            Boton_Cancelar.IsVisible = false;
            Boton_Enviar.Text = "Tirar Foto";
            stream = null;
        }
        
        /// <summary>
        /// Builds the view tree: a green header that closes on tap, the logo and a hidden spinner,
        /// then a bordered card holding a title, a 300 by 200 camera view, the send button, the
        /// discard button (hidden at first) and the instructions, all inside a scroll view. Named
        /// controls are registered and copied into the fields before any handler can run.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("Logo_Arriba")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("Esperar")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("cameraView")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("Boton_Enviar")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("Boton_Cancelar")]
        private void InitializeComponent() {
            global::Microsoft.Maui.Controls.TapGestureRecognizer tapGestureRecognizer;
            global::Microsoft.Maui.Controls.Label label;
            global::Microsoft.Maui.Controls.Label label_2;
            global::Microsoft.Maui.Controls.HorizontalStackLayout horizontalStackLayout;
            global::Microsoft.Maui.Controls.Border border;
            global::Microsoft.Maui.Controls.Image logo_Arriba;
            global::Microsoft.Maui.Controls.ActivityIndicator esperar;
            global::Microsoft.Maui.Controls.Label label_3;
            global::Camera.MAUI.CameraView cameraView_2;
            global::Microsoft.Maui.Controls.Button boton_Enviar;
            global::Microsoft.Maui.Controls.Label label_4;
            global::Microsoft.Maui.Controls.Button boton_Cancelar;
            global::Microsoft.Maui.Controls.HorizontalStackLayout horizontalStackLayout_2;
            global::Microsoft.Maui.Controls.Label label_5;
            global::Microsoft.Maui.Controls.VerticalStackLayout verticalStackLayout;
            global::Microsoft.Maui.Controls.Border border_1;
            global::Microsoft.Maui.Controls.Frame frame;
            global::Microsoft.Maui.Controls.SwipeView swipeView;
            global::Microsoft.Maui.Controls.VerticalStackLayout verticalStackLayout_2;
            global::Microsoft.Maui.Controls.ScrollView scrollView;
            Fotos SelfServiceApp_Fotos = this;
            // Statements
            border = new global::Microsoft.Maui.Controls.Border();
            tapGestureRecognizer = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
            horizontalStackLayout = new global::Microsoft.Maui.Controls.HorizontalStackLayout();
            label = new global::Microsoft.Maui.Controls.Label();
            label_2 = new global::Microsoft.Maui.Controls.Label();
            logo_Arriba = new global::Microsoft.Maui.Controls.Image();
            esperar = new global::Microsoft.Maui.Controls.ActivityIndicator();
            horizontalStackLayout_2 = new global::Microsoft.Maui.Controls.HorizontalStackLayout();
            border_1 = new global::Microsoft.Maui.Controls.Border();
            frame = new global::Microsoft.Maui.Controls.Frame();
            swipeView = new global::Microsoft.Maui.Controls.SwipeView();
            verticalStackLayout = new global::Microsoft.Maui.Controls.VerticalStackLayout();
            label_3 = new global::Microsoft.Maui.Controls.Label();
            cameraView_2 = new global::Camera.MAUI.CameraView();
            boton_Enviar = new global::Microsoft.Maui.Controls.Button();
            label_4 = new global::Microsoft.Maui.Controls.Label();
            boton_Cancelar = new global::Microsoft.Maui.Controls.Button();
            label_5 = new global::Microsoft.Maui.Controls.Label();
            verticalStackLayout_2 = new global::Microsoft.Maui.Controls.VerticalStackLayout();
            scrollView = new global::Microsoft.Maui.Controls.ScrollView();
            global::Microsoft.Maui.Controls.Internals.INameScope internalNameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(SelfServiceApp_Fotos) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
            global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(SelfServiceApp_Fotos, internalNameScope);
            internalNameScope.RegisterName("Logo_Arriba", logo_Arriba);
            if (logo_Arriba.StyleId == null)
                logo_Arriba.StyleId = "Logo_Arriba";
            internalNameScope.RegisterName("Esperar", esperar);
            if (esperar.StyleId == null)
                esperar.StyleId = "Esperar";
            internalNameScope.RegisterName("cameraView", cameraView_2);
            if (cameraView_2.StyleId == null)
                cameraView_2.StyleId = "cameraView";
            internalNameScope.RegisterName("Boton_Enviar", boton_Enviar);
            if (boton_Enviar.StyleId == null)
                boton_Enviar.StyleId = "Boton_Enviar";
            internalNameScope.RegisterName("Boton_Cancelar", boton_Cancelar);
            if (boton_Cancelar.StyleId == null)
                boton_Cancelar.StyleId = "Boton_Cancelar";
            this.Logo_Arriba = logo_Arriba;
            this.Esperar = esperar;
            this.cameraView = cameraView_2;
            this.Boton_Enviar = boton_Enviar;
            this.Boton_Cancelar = boton_Cancelar;
            SelfServiceApp_Fotos.SetValue(global::Microsoft.Maui.Controls.Page.TitleProperty, "Foto valor outros postos");
            border.SetValue(global::Microsoft.Maui.Controls.Border.PaddingProperty, new global::Microsoft.Maui.Thickness(0));
            border.SetValue(global::Microsoft.Maui.Controls.Border.StrokeProperty, global::Microsoft.Maui.Controls.Brush.Green);
            border.SetValue(global::Microsoft.Maui.Controls.Border.StrokeThicknessProperty, 0d);
            border.SetValue(global::Microsoft.Maui.Controls.Border.StrokeShapeProperty, new global::Microsoft.Maui.Controls.Shapes.Rectangle());
            border.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 0);
            border.SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, global::Microsoft.Maui.Graphics.Colors.Green);
            border.SetValue(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.VisualElement.VisibilityConverter().ConvertFromInvariantString("true"));
            tapGestureRecognizer.Tapped += new global::System.EventHandler<global::Microsoft.Maui.Controls.TappedEventArgs>(On_Evento_Tapped);
            tapGestureRecognizer.SetValue(global::Microsoft.Maui.Controls.TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
            border.GestureRecognizers.Add(tapGestureRecognizer);
            horizontalStackLayout.SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(5d));
            horizontalStackLayout.SetValue(global::Microsoft.Maui.Controls.StackBase.SpacingProperty, 0d);
            horizontalStackLayout.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Start);
            horizontalStackLayout.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            label.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, "X      ");
            label.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 24d);
            label.SetValue(global::Microsoft.Maui.Controls.Label.TextColorProperty, global::Microsoft.Maui.Graphics.Colors.Red);
            label.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.End);
            label.SetValue(global::Microsoft.Maui.Controls.Label.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
            label.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            horizontalStackLayout.Children.Add(label);
            label_2.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, "Foto valor outros postos");
            label_2.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 16d);
            label_2.SetValue(global::Microsoft.Maui.Controls.Label.TextColorProperty, new global::Microsoft.Maui.Graphics.Color(1f, 0.94509804f, 0f));
            label_2.SetValue(global::Microsoft.Maui.Controls.Label.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.None);
            label_2.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Start);
            label_2.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            horizontalStackLayout.Children.Add(label_2);
            border.SetValue(global::Microsoft.Maui.Controls.Border.ContentProperty, horizontalStackLayout);
            verticalStackLayout.Children.Add(border);
            logo_Arriba.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("self_service.png"));
            logo_Arriba.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 200d);
            logo_Arriba.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            verticalStackLayout.Children.Add(logo_Arriba);
            esperar.SetValue(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            esperar.SetValue(global::Microsoft.Maui.Controls.ActivityIndicator.IsRunningProperty, false);
            esperar.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            esperar.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            esperar.SetValue(global::Microsoft.Maui.Controls.ActivityIndicator.ColorProperty, global::Microsoft.Maui.Graphics.Colors.Green);
            verticalStackLayout.Children.Add(esperar);
            frame.SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(1d));
            frame.SetValue(global::Microsoft.Maui.Controls.Compatibility.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(1d));
            border_1.SetValue(global::Microsoft.Maui.Controls.Border.StrokeProperty, global::Microsoft.Maui.Controls.Brush.Green);
            border_1.SetValue(global::Microsoft.Maui.Controls.Border.StrokeThicknessProperty, 3d);
            border_1.SetValue(global::Microsoft.Maui.Controls.Border.StrokeShapeProperty, new global::Microsoft.Maui.Controls.Shapes.RoundRectangle()
            {
                CornerRadius = new global::Microsoft.Maui.CornerRadius(10d, 10d, 10d, 10d)
            });
            border_1.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
            border_1.SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, global::Microsoft.Maui.Graphics.Colors.White);
            border_1.SetValue(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.VisualElement.VisibilityConverter().ConvertFromInvariantString("true"));
            verticalStackLayout_2.SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(5d));
            verticalStackLayout_2.SetValue(global::Microsoft.Maui.Controls.StackBase.SpacingProperty, 0d);
            label_3.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, "Foto do preço");
            label_3.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 25d);
            label_3.SetValue(global::Microsoft.Maui.Controls.Label.TextColorProperty, global::Microsoft.Maui.Graphics.Colors.Green);
            label_3.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            label_3.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Start);
            label_3.SetValue(global::Microsoft.Maui.Controls.Label.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
            verticalStackLayout_2.Children.Add(label_3);
            cameraView_2.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, 300d);
            cameraView_2.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 200d);
            cameraView_2.CamerasLoaded += new global::System.EventHandler(cameraView_CamerasLoaded);
            cameraView_2.SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(1d));
            verticalStackLayout_2.Children.Add(cameraView_2);
            horizontalStackLayout_2.SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(5d));
            horizontalStackLayout_2.SetValue(global::Microsoft.Maui.Controls.StackBase.SpacingProperty, 0d);
            horizontalStackLayout_2.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            boton_Enviar.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Tirar foto");
            boton_Enviar.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, global::Microsoft.Maui.Controls.Device.GetNamedSize(global::Microsoft.Maui.Controls.NamedSize.Large, boton_Enviar.GetType()));
            boton_Enviar.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
            boton_Enviar.Clicked += new global::System.EventHandler(Button_Enviar);
            boton_Enviar.SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, global::Microsoft.Maui.Graphics.Colors.Green);
            boton_Enviar.SetValue(global::Microsoft.Maui.Controls.Button.TextColorProperty, global::Microsoft.Maui.Graphics.Colors.White);
            boton_Enviar.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            horizontalStackLayout_2.Children.Add(boton_Enviar);
            label_4.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, "   ");
            label_4.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 5d);
            label_4.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            horizontalStackLayout_2.Children.Add(label_4);
            boton_Cancelar.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Descartar");
            boton_Cancelar.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, global::Microsoft.Maui.Controls.Device.GetNamedSize(global::Microsoft.Maui.Controls.NamedSize.Large, boton_Cancelar.GetType()));
            boton_Cancelar.SetValue(global::Microsoft.Maui.Controls.Button.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
            boton_Cancelar.Clicked += new global::System.EventHandler(Button_Cancelar);
            boton_Cancelar.SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, global::Microsoft.Maui.Graphics.Colors.Green);
            boton_Cancelar.SetValue(global::Microsoft.Maui.Controls.Button.TextColorProperty, global::Microsoft.Maui.Graphics.Colors.White);
            boton_Cancelar.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            boton_Cancelar.SetValue(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.VisualElement.VisibilityConverter().ConvertFromInvariantString("false"));
            horizontalStackLayout_2.Children.Add(boton_Cancelar);
            verticalStackLayout_2.Children.Add(horizontalStackLayout_2);
            label_5.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, "Para nos ajudar a manter sempre o melhor preço da região, tire uma foto da placa de preços do outro posto ou da nota fiscal do abastecimento.");
            label_5.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 15d);
            label_5.SetValue(global::Microsoft.Maui.Controls.Label.TextColorProperty, global::Microsoft.Maui.Graphics.Colors.Black);
            label_5.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Start);
            label_5.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            verticalStackLayout_2.Children.Add(label_5);
            border_1.SetValue(global::Microsoft.Maui.Controls.Border.ContentProperty, verticalStackLayout_2);
            frame.SetValue(global::Microsoft.Maui.Controls.ContentView.ContentProperty, border_1);
            swipeView.SetValue(global::Microsoft.Maui.Controls.ContentView.ContentProperty, frame);
            verticalStackLayout.Children.Add(swipeView);
            scrollView.Content = verticalStackLayout;
            SelfServiceApp_Fotos.SetValue(global::Microsoft.Maui.Controls.ContentPage.ContentProperty, scrollView);
        }
    }
}
