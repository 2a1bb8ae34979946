/*
 * Modal page for sending a comment. Button_Enviar rejects empty text, packs a frame into
 * Globales.Fn_Trama, sets Globales.Fn_Enviar and clears the reply flags. It then thanks the user
 * and closes without waiting for any reply.
 */
namespace SelfServiceApp;

public partial class Comentarios : ContentPage
{
    public Comentarios()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        // Screens under 2000 pixels high hide the top logo.
        if (DeviceDisplay.MainDisplayInfo.Height < 2000)
            Logo_Arriba.IsVisible = false;
    }

    protected override async void OnDisappearing()
    {
        Globales.Boton_ESPERAR = false;
    }

    void On_Evento_Tapped(object sender, TappedEventArgs args)
    {
        Navigation.PopModalAsync();
    }

    async void Button_Enviar(object sender, EventArgs e)
    {
        string Texto = Comentario_txt.Text;
        if (string.IsNullOrEmpty(Texto))
        {
            await DisplayActionSheet("Escreva sua mensagem", "", "OK");
            return;
        }

        int i, j;
        byte[] Trama = new byte[600];
        string Str0 = "Comentario";

        i = 0;
        // Layout is bytes 5, 10, 1, then a length byte with the tag "Comentario", then a length
        // byte with the text; e.g. "Oi" gives 3 + 1 + 10 + 1 + 2 = 17 bytes.
        Trama[i++] = 5;
        Trama[i++] = 10;
        Trama[i++] = 1;
        Trama[i++] = (byte)Str0.Length;
        for (j = 0; j < Str0.Length; j++)
            Trama[i++] = (byte)Str0[j];
        // Lengths and characters are cast to byte, keeping only their low 8 bits.
        Trama[i++] = (byte)Texto.Length;
        for (j = 0; j < Texto.Length; j++)
            Trama[i++] = (byte)Texto[j];

        for (j = 0; j < i; j++)
            Globales.Fn_Trama[j] = Trama[j];
        Globales.Fn_Trama_Len = i;
        Globales.Fn_Espero_Fn = 0;
        Globales.Fn_Encryptada = true;

        Globales.Fn_Enviar = 1;
        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        await DisplayActionSheet("Obrigado pela mensagem", "", "OK");
        await Navigation.PopModalAsync();
    }
}
