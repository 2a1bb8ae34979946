/*
 * Keeps a TCP link to a server, carries the app's request and reply protocol over it, and blocks
 * shell navigation until login has succeeded. The constructor restores stored identity values from
 * Preferences, sets the AES key, starts a sending loop and a receiving loop on background tasks,
 * and waits up to about ten seconds for Globales.Estado to leave 0 before it builds the UI. Enviar
 * frames each outgoing payload with a length, an encryption flag and a checksum.
 * Mensaje_Cliente_In rebuilds and checks incoming frames, and Fn_Cliente_In dispatches each
 * payload, either answering the server or filling Globales fields for code waiting on Fn_Espero_Fn
 * and Fn_Respondio.
 */
namespace SelfServiceApp;

using System;
using System.Text;
using static SelfServiceApp.ViewModel_Iconos.Iconos_ViewModel;
using System.Threading;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using System.Net.Sockets;
using SelfServiceApp.ViewModel_Iconos;
using System.Threading.Tasks;



public partial class AppShell : Shell
{
    /// <summary>
    /// Shared by both loops. Comunica_Server_Recibe can swap in a new TcpClient after repeated
    /// empty reads, and Enviar writes through whichever instance the field holds at that moment.
    /// </summary>
    TcpClient IP_Com;
    /// <summary>
    /// Holds the bytes of a frame that had not fully arrived when the last read ended.
    /// Mensaje_Cliente_In puts them in front of the next read and then clears them.
    /// </summary>
    int Bufer_Sobro_Len;
    byte[] Bufer_Sobro;
    
    /// <summary>
    /// Every shell navigation is cancelled while Globales.Pass_LogIn_OK is false, so the user stays
    /// on the current page until login succeeds.
    /// </summary>
    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);
        if (!Globales.Pass_LogIn_OK)
        {
            args.Cancel();
        }
    }


    /// <summary>
    /// One Read fills at most these 4096 bytes. A frame longer than one read is put back together
    /// through Bufer_Sobro.
    /// </summary>
    byte[] IP_Com_Buffer = new byte[4096];
    byte[] Respuesta_Key_RND = new byte[4];
    /// <summary>
    /// Counts receive-loop passes in a row that got no data. Enviar resets it on every send, and
    /// once it passes 5 the receiver throws away the socket and builds a new one.
    /// </summary>
    int Reinicio_IP_Com;

    AES128 AES_Enc = new AES128();
    /// <summary>
    /// Cleared only by the 0x01/0x02 reset message. Both loops leave at their next check, and the
    /// constructor then skips InitializeComponent.
    /// </summary>
    bool running = true;

    public AppShell()
    {
        // Clears the Id of message slots 1 through Max_Mensajes-1 before Mensajes_Leer reloads the
        // stored messages. Slot 0 is left as it is.
        for(int x=1;x<Globales.Max_Mensajes;x++)
        {
            Globales.Mensajes[x].Id = 0; 
        }
        // A missing key gives an empty string. An empty Id_RND makes the later registration
        // request take the new-device branch.
        Globales.Telefono = Preferences.Get("Telefono", string.Empty);
        Globales.CPF = Preferences.Get("CPF", string.Empty);
        Globales.Nomes = Preferences.Get("Nomes", string.Empty);
        Globales.Id_RND = Preferences.Get("Id_RND", string.Empty);
        Globales.Key_RND = Preferences.Get("Key_RND", string.Empty);
        // Estado 0 means no login answer yet. Only the 0x03/0x03 reply (1 or 2) or the reset
        // message (1) moves it on, and IntentaConectar puts it back to 0.
        Globales.Estado = 0;

        // The key must be set before the loops start, since Enviar and the decryption in
        // Mensaje_Cliente_In both use AES_Enc.
        AES_Enc.AES128_Set_Key();
        IP_Com = new TcpClient();

        Globales.Mensajes_Leer();
        Task.Run(() =>
        {
            Comunica_Server_Envia();
        });
        Task.Run(() =>
        {
            Comunica_Server_Recibe();
        });


        // The constructor thread waits 100 × 100 ms at most. It leaves early once a login result
        // or the reset message sets Estado to 1 or more.
        for (int x = 0; (Globales.Estado < 1) && (x < 100); x++) // about 10 s, as a request waits
            Thread.Sleep(100);
        // If the reset message came during the wait, the app is already quitting, so the UI is not
        // built.
        if(running)
            InitializeComponent();

        // The null-conditional call skips notification registration when BindingContext is null. A
        // context of any other type would make the cast throw.
        Iconos_ViewModel Obj = (Iconos_ViewModel)this.BindingContext;
        Obj?.RegisterNotificationReceived();
    }


    
    /// <summary>
    /// Writes the low 16 bits of N little-endian at offset, so N=300 (0x012C) becomes 0x2C, 0x01.
    /// Higher bits are dropped, so frame lengths above 65535 cannot be expressed.
    /// </summary>
    private static void CChar_2_Int(byte[] Mensaje, int N, int offset)
    {
        int x = N & 0xFF;
        int y = N & 0xFF00;
        y >>= 8;
        Mensaje[offset + 0] = (byte)x;
        Mensaje[offset + 1] = (byte)y;
    }


    /// <summary>
    /// Reads two bytes little-endian into a value from 0 to 65535. For example, 0x2C, 0x01 gives
    /// 300.
    /// </summary>
    private static int CInt_char_2(byte[] Mensaje, int offset)
    {
        byte[] xx = new byte[4];
        xx[0] = Mensaje[offset + 0];
        xx[1] = Mensaje[offset + 1];
        xx[2] = 0;
        xx[3] = 0;
        int X = BitConverter.ToInt32(xx);
        return X;
    }

    /// <summary>
    /// A tagged double is a tag byte 8 followed by 8 bytes in BitConverter's machine byte order. If
    /// fewer than 9 bytes remain or the tag differs, it returns 0.0 and the position does not move.
    /// </summary>
    double Cargar_Str_Dbl(byte[] Trama, ref int Trama_Pos, int Max_Trama)
    {
        if ((Trama_Pos + 9) > Max_Trama)
            return 0.0;
        if (Trama[Trama_Pos] != 8)
            return 0.0;
        ++Trama_Pos;
        double z = BitConverter.ToDouble(Trama, Trama_Pos);
        Trama_Pos += 8;
        return z;
    }
    /// <summary>
    /// Reads a string whose first byte is its length, capped at size_of. Copying stops at the first
    /// NUL, and the result is the number of bytes before that NUL. For example, length 3 and bytes
    /// 'A','B',0 give Texto_Len 0, then 1, and the return is 2. The position then sits just past
    /// the NUL, not at the end of the declared length. It returns -1 once the position reaches
    /// Max_Trama.
    /// </summary>
    int Cargar_Str(byte[] Texto, byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
    {
        int x, Texto_Len;
        Texto_Len = -1;
        byte sz = Trama[Trama_Pos++];
        if (Trama_Pos >= Max_Trama) return -1;
        if (size_of < sz) sz = (byte)size_of;
        for(x=0;x< sz;x++)
        {
            Texto[x] = Trama[Trama_Pos++];
            if (Trama_Pos >= Max_Trama) return -1;
            if (Texto[x] == 0x00)
                break;
            Texto_Len = x;
        }
        ++Texto_Len;
        return Texto_Len;
    }

    /// <summary>
    /// Reads a tagged int: tag byte 4, then 4 bytes put together little-endian by shifts. For
    /// example, 04 10 27 00 00 gives 10000. A short frame or a wrong tag returns 0.
    /// </summary>
    int Cargar_Str_Int(byte[] Trama, ref int Trama_Pos, int Max_Trama)
    {
        if ((Trama_Pos + 5) > Max_Trama)
            return 0;
        if (Trama[Trama_Pos++] != 4)
            return 0;
        int X;
        int n1 = Trama[Trama_Pos++];
        int n2 = Trama[Trama_Pos++]; n2 <<= 8;
        int n3 = Trama[Trama_Pos++]; n3 <<= 16;
        int n4 = Trama[Trama_Pos++]; n4 <<= 24;
        X = n1 + n2 + n3 + n4;
        return X;
    }

    /// <summary>
    /// Frame layout: bytes 0–1 hold the total frame length, byte 2 holds the encryption flag (1 or
    /// 0), the payload starts at byte 3, and the last two bytes hold the checksum. Encrypted
    /// payloads are cut into 15-byte pieces, and each piece becomes a 16-byte AES block.
    /// </summary>
    public void Enviar(byte[] Trama, int Len, bool Encryptar)
    {
        int Pos, Trama_Enc_Len,Pos_In,Pos_Out,x;
        byte[] Trama_Enc;
        byte[] Bloque = new byte[16];

        Trama_Enc_Len = Len;
        // Any send counts as activity on the link, so the receiver's count of empty passes starts
        // over.
        Reinicio_IP_Com = 0;
        if (Encryptar == true)
        {
            // Rounds the payload up to whole 15-byte pieces of 16 bytes each. Len=20 gives 1 rest
            // 5, so 2 blocks, 32 bytes, and 37 with the header and checksum. Unencrypted, Len=8
            // gives 13.
            int y = Trama_Enc_Len % 15;
            Trama_Enc_Len /= 15;
            if (y != 0)
            {
                ++Trama_Enc_Len;
            }
            Trama_Enc_Len *= 16;
        }
        Trama_Enc_Len += 5;
        Trama_Enc = new byte[Trama_Enc_Len];
        CChar_2_Int(Trama_Enc, Trama_Enc_Len, 0);
        if (Encryptar == true)
            Trama_Enc[2] = 1;
        else
            Trama_Enc[2] = 0;
        if (Encryptar == true)
        {
            var rnd = new Random();
            Pos_In = 0;
            Pos_Out = 0;
            while (Pos_In < Len)
            {
                // Bloque is reused from one pass to the next. In a last piece shorter than 15
                // bytes, the positions past the payload are not cleared and keep the bytes from
                // the block before, or zeros in the first block.
                for (x = 0; x < 15; x++)
                {
                    if ((x + Pos_In) < Len)
                    {
                        Bloque[x] = Trama[x + Pos_In];
                    }
                }
                // The 16th byte is random. The receiver keeps only the first 15 bytes of each
                // decrypted block, so this byte never reaches Fn_Cliente_In.
                Bloque[15] = (byte)rnd.Next(256);
                AES_Enc.AES_Encrypt(Bloque);
                for (x = 0; x < 16; x++)
                {
                    if ((x + 3 + Pos_Out) < Trama_Enc_Len)
                    {
                        Trama_Enc[x + 3 + Pos_Out] = Bloque[x];
                    }
                }
                Pos_In += 15;
                Pos_Out += 16;
            }
        }
        else
        {
            for (x = 0; x < Len; x++)
            {
                Trama_Enc[x + 3] = Trama[x];
            }
        }

        // The checksum adds the bytes from index 2 up to just before the checksum field. The sum
        // drops by 32767 whenever it goes above 32767, so a running total of 33000 becomes 233 and
        // always fits the 2-byte field. Mensaje_Cliente_In repeats this same sum to check each
        // frame.
        Pos = 0;
        Pos_In = Trama_Enc_Len - 2;
        Pos_Out = 2;
        for (; Pos_Out < Pos_In; Pos_Out++)
        {
            Pos += Trama_Enc[Pos_Out];
            if (Pos > 32767) Pos -= 32767;
        }
        CChar_2_Int(Trama_Enc, Pos, Trama_Enc_Len - 2);
        // A failed write, including on a client that is not connected, is caught. The frame is
        // then lost, the caller is not told, and recovery falls to the receiver's reconnect logic.
        try
        {
            IP_Com.GetStream().Write(Trama_Enc);
        }
        catch (Exception e)
        {

        }
    }

    /// <summary>
    /// Starts ConnectAsync and polls it 50 times for 100 ms each, so it gives up after about 5 s
    /// whether or not it connected. Estado returns to 0 after that wait, so login state has to be
    /// set again by the server. Exceptions, such as those from a client that is already connected,
    /// skip that reset.
    /// </summary>
    void IntentaConectar()
    {
        Task tsk;
        try
        {
            tsk = IP_Com.ConnectAsync(Globales.TCP_DNS, Globales.TCP_PORT);
            for (int x = 0; x<50;x++)
            {
                tsk.Wait(100);
                if (tsk.IsCompleted)
                {
                    break;
                }
            }
            Globales.Estado = 0;
        }
        catch (Exception e)
        {

        }
    }

    /// <summary>
    /// Runs every 500 ms. When other code has put a request in Globales.Fn_Trama and set Fn_Enviar,
    /// it sends that request. Otherwise, while Estado is nonzero and a token exists, it re-sends
    /// the token on every 21st idle pass, about 10.5 s apart.
    /// </summary>
    void Comunica_Server_Envia()
    {
        while (running)
        {
            if (Globales.Fn_Enviar!=0)
            {
                // The flag is cleared before the send, so a request posted while Enviar runs is
                // picked up on the next pass.
                Globales.Fn_Enviar = 0;
                Enviar(Globales.Fn_Trama, Globales.Fn_Trama_Len, Globales.Fn_Encryptada);
            }
            else
            {
                if((Globales.Token!=null) && (Globales.Token.Length > 0) && (Globales.Estado!=0))
                {
                    Globales.Token_ReSend++;
                    if (Globales.Token_ReSend > 20)
                    {
                        // The token message is 4, 3, a one-byte length and then the token's ASCII
                        // bytes, sent encrypted.
                        int Pos = 0;
                        byte[] Tmp = new byte[300];
                        Tmp[Pos++] = 4;
                        Tmp[Pos++] = 3;
                        Tmp[Pos++] = (byte)Globales.Token.Length;
                        Array.Copy(Encoding.ASCII.GetBytes(Globales.Token), 0, Tmp, Pos, Globales.Token.Length);
                        Enviar(Tmp, Pos+ Globales.Token.Length,true);
                        Globales.Token_ReSend = 0;
                    }
                    


                }
            }
            Thread.Sleep(500);
        }
    }
    /// <summary>
    /// Read blocks until data arrives. A return of 0 means the peer closed the link, and a read
    /// exception is also treated as 0. Each empty pass tries to reconnect, sleeps 1 s and counts
    /// up, and after six passes in a row the socket is closed and replaced.
    /// </summary>
    void Comunica_Server_Recibe()
    {
        int IP_Com_Len = 0;
        while (running)
        {
            if (IP_Com.Connected)
            {
                try
                {
                    IP_Com_Len = IP_Com.GetStream().Read(IP_Com_Buffer, 0, IP_Com_Buffer.Length);
                }
                catch (Exception e)
                {
                    IP_Com_Len = 0;
                }
                if (IP_Com_Len > 0)
                {
                    Mensaje_Cliente_In(IP_Com_Buffer, IP_Com_Len);
                }
            }
            else
            {
                IntentaConectar();
            }

            // When the socket was not connected, IP_Com_Len still holds its value from the
            // previous pass, so this check then follows the last read's outcome.
            if (IP_Com_Len == 0)
            {
                IntentaConectar();
                Thread.Sleep(1000);
                Reinicio_IP_Com++;
                {
                    if (Reinicio_IP_Com > 5)
                    {
                        Reinicio_IP_Com = 0;
                        IP_Com.Close();
                        Globales.Estado = 0;
                        // Estado goes back to 0 so the app treats the new socket as not logged in
                        // until the server answers again.
                        IP_Com = new TcpClient();
                        IntentaConectar();
                    }
                }

            }
            else
            {
                Reinicio_IP_Com = 0;
            }
        }
    }

    /// <summary>
    /// The payload's first byte picks a group and its second byte picks a function. Each is shifted
    /// out with an overlapping Array.Copy, so Trama[0] then holds the first data byte and Len_in
    /// shrinks to match. Code that waits for a reply sets Fn_Espero_Fn to group×10+function, for
    /// example 52 for group 5, function 2, and sees Fn_Respondio become 1.
    /// </summary>
    void Fn_Cliente_In(byte[] Trama, int Len_in, bool Encryptada)
    {
        byte Mensaje;
        byte[] xs;

        if (Len_in == 0)
            return;
        Mensaje = Trama[0];
        Array.Copy(Trama, 1, Trama, 0, Len_in - 1);
        Len_in--;

        switch (Mensaje)
        {

            case 0x01: //Registro
                    Mensaje = Trama[0];
                    Array.Copy(Trama, 1, Trama, 0, Len_in - 1);
                    Len_in--;
                switch (Mensaje)
                {
                    default:
                        break;
                    case 0x00: //Ping
                        xs = new byte[8] {0x01, 0x50, 0x49, 0x4E, 0x47, 0x20, 0x4F, 0x4B};
                        // The reply goes back encrypted or plain to match the request.
                        Enviar(xs, xs.Length, Encryptada);
                        break;
                    case 0x01: //Email
                        // A device with no stored Id_RND registers with 3/1: ID_RND_Mensaje, a
                        // device-type byte, a name length and the device name. A known device
                        // answers 3/2 with its Id_RND instead.
                        if (Globales.Id_RND == "")
                        {
                            string Name = DeviceInfo.Current.Name;
                            // The types are iOS 1, Android 2, Tizen 3, MacCatalyst 4, tvOS 5 and
                            // WinUI 6. Any other platform sends 0.
                            byte Device_Type = 0;
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                Device_Type = 0x01;
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.Android)
                            {
                                Device_Type = 0x02;
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.Tizen)
                            {
                                Device_Type = 0x03;
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                            {
                                Device_Type = 0x04;
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.tvOS)
                            {
                                Device_Type = 0x05;
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                            {
                                Device_Type = 0x06;
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.Tizen)
                            {
                                Device_Type = 0x07;
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                            {
                                Device_Type = 0x08;
                            }
                            byte[] sx = new byte[3 + Globales.ID_RND_Mensaje.Length + Name.Length + 1];
                            sx[0] = 0x03;
                            sx[1] = 0x01;
                            Array.Copy(Encoding.ASCII.GetBytes(Globales.ID_RND_Mensaje), 0, sx, 2, Globales.ID_RND_Mensaje.Length);
                            sx[2 + Globales.ID_RND_Mensaje.Length] = Device_Type;
                            sx[3 + Globales.ID_RND_Mensaje.Length] = (byte)Name.Length;
                            Array.Copy(Encoding.ASCII.GetBytes(Name), 0, sx, 4 + Globales.ID_RND_Mensaje.Length, Name.Length);
                            Enviar(sx, sx.Length, true);
                        }
                        else
                        {
                            byte[] sz = new byte[2 + Globales.ID_RND_Mensaje.Length + Globales.Id_RND.Length];
                            sz[0] = 0x03;
                            sz[1] = 0x02;
                            Array.Copy(Encoding.ASCII.GetBytes(Globales.ID_RND_Mensaje), 0, sz, 2, Globales.ID_RND_Mensaje.Length);
                            Array.Copy(Encoding.ASCII.GetBytes(Globales.Id_RND), 0, sz, 2 + Globales.ID_RND_Mensaje.Length, Globales.Id_RND.Length);
                            Enviar(sz, sz.Length, true);
                        }
                        break;
                    case 0x02: //Cambio
                                // Wipes the stored identity and password. Setting Estado to 1
                                // releases the constructor's wait, and clearing running stops both
                                // loops before the app quits.
                                Preferences.Set("Id_RND", "");
                                Preferences.Set("Key_RND", "");
                                Preferences.Set("Telefono", "");
                                Preferences.Set("CPF", "");
                                Preferences.Set("Nomes", "");
                                Preferences.Set("Pass", "");
                                Globales.Estado = 1;
                                running = false;
                                Application.Current.Quit();
                        break;
                    
            }
                
            break;

            case 0x03: //Login                    
                    Mensaje = Trama[0];
                    Array.Copy(Trama, 1, Trama, 0, Len_in - 1);
                    Len_in--;
                switch (Mensaje)
                {
                    default:
                        break;
                    case 0x01:
                        // Accepted only from an encrypted frame, since it carries the device key.
                        if (Encryptada == false)
                            break;
                        
                        // Id_RND is the first 32 data bytes and Key_RND the next 255. Both are
                        // stored, then sent back at once as 3/2, the same message a known device
                        // sends.
                        Globales.Id_RND = Encoding.ASCII.GetString(Trama, 0, 32);
                        Globales.Key_RND = Encoding.ASCII.GetString(Trama, 32, 255);
                        Preferences.Set("Id_RND", Globales.Id_RND);
                        Preferences.Set("Key_RND", Globales.Key_RND);
                        byte[] sf = new byte[2 + Globales.ID_RND_Mensaje.Length + Globales.Id_RND.Length];
                        sf[0] = 0x03;
                        sf[1] = 0x02;
                        Array.Copy(Encoding.ASCII.GetBytes(Globales.ID_RND_Mensaje), 0, sf, 2, Globales.ID_RND_Mensaje.Length);
                        Array.Copy(Encoding.ASCII.GetBytes(Globales.Id_RND), 0, sf, 2 + Globales.ID_RND_Mensaje.Length, Globales.Id_RND.Length);
                        Enviar(sf, sf.Length, true);

                        break;
                    case 0x02:
                        // The server sends four index bytes, and each one picks a character of
                        // Key_RND. The four characters follow ID_RND_Mensaje in a 3/3 reply, so
                        // data bytes 2 and 0 yield Key_RND[2] and then Key_RND[0]. Size: 2 header
                        // bytes, the message id and 4 characters.
                        byte[] Key4Rnd = new byte[6+Globales.ID_RND_Mensaje.Length];

                        Key4Rnd[0] = 0x03;
                        Key4Rnd[1] = 0x03;
                        Array.Copy(Encoding.ASCII.GetBytes(Globales.ID_RND_Mensaje), 0, Key4Rnd, 2, Globales.ID_RND_Mensaje.Length);
                       int xx, yy;

                        for (xx=0;xx<4;xx++)
                        {
                            yy = Trama[xx];
                            Key4Rnd[2 + Globales.ID_RND_Mensaje.Length + xx] = Encoding.ASCII.GetBytes(Globales.Key_RND.Substring(yy,1))[0];
                        }
                        Enviar(Key4Rnd, Key4Rnd.Length, true);
                        break;
                    case 0x03:
                        // A first data byte of 1 means login success: Estado becomes 2 and
                        // LastVersion is read as a tagged double starting at offset 1. Anything
                        // else sets Estado to 1. Either value ends the constructor's wait.
                        if (Trama[0] == 0x01)
                        {
                            Globales.Estado = 2;
                            int z = 1;
                            Globales.LastVersion = Cargar_Str_Dbl(Trama, ref z, Len_in);

                        }
                        else
                            Globales.Estado = 1;
                        break;
                }
            break;

            case 0x04: //Vendas

                Mensaje = Trama[0];
                Array.Copy(Trama, 1, Trama, 0, Len_in - 1);
                Len_in--;
                switch (Mensaje)
                {
                    default:
                        break;
                    case 0x01: //VendasActuales
                        if (Globales.Fn_Espero_Fn == 41)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Respondio = 1;
                        }
                        break;
                    case 0x02: //Todas_VendasActuales
                        if (Globales.Fn_Espero_Fn == 42)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Respondio = 1;
                        }
                        break;
                    case 0x03: //BorraTokenFirebase
                        // Clearing Token also stops the periodic token resend in
                        // Comunica_Server_Envia, which needs a non-empty token.
                        if (Trama[0] == 0x01)
                        {
                            Globales.Token = "";
                            Preferences.Set("Token", "");
                        }
                        break;
                }

                break;

            case 0x05: //LogIn


                Mensaje = Trama[0];
                Array.Copy(Trama, 1, Trama, 0, Len_in - 1);
                Len_in--;


                switch (Mensaje)
                {
                    default:
                        break;
                    case 0x01: //Saldo
                        // The first data byte becomes Fn_Respuesta and the rest is copied into
                        // Fn_Trama, the same buffer that held the outgoing request. Fn_Trama_Len
                        // is set to Len_in, which still counts the status byte, so it is one more
                        // than the number of bytes copied.
                        if (Globales.Fn_Espero_Fn == 51)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Trama_Len = Len_in;
                            Array.Copy(Trama, 1, Globales.Fn_Trama, 0, Len_in - 1);
                            Globales.Fn_Respondio = 1;
                        }
                        break;
                    case 0x02: //Extrato
                        if (Globales.Fn_Espero_Fn == 52)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Trama_Len = Len_in;
                            Array.Copy(Trama, 1, Globales.Fn_Trama, 0, Len_in - 1);
                            Globales.Fn_Respondio = 1;
                        }
                        break;
                    case 0x03: //Pontos
                        if (Globales.Fn_Espero_Fn == 53)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Trama_Len = Len_in;
                            Array.Copy(Trama, 1, Globales.Fn_Trama, 0, Len_in - 1);
                            Globales.Fn_Respondio = 1;
                        }
                        break;
                    case 0x04: //Notificaciones Requerir_Notificaciones
                        if (Globales.Fn_Espero_Fn == 54)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            // On status 1 the status byte is stripped, and Mensajes_Get reads the
                            // notifications while it appends to a 5/4/1 reply starting at position
                            // 3. The stored messages are saved. The reply goes out only if
                            // Mensajes_Get added more than 5 bytes, that is when Pos passes 8.
                            if (Globales.Fn_Respuesta == 0x01) //Hay Datos Notificaciones
                            {
                                int Pos;
                                Array.Copy(Trama, 1, Trama, 0, Len_in - 1);
                                Len_in--;
                                byte[] Tmp = new byte[500];
                                Tmp[0] = 0x05;
                                Tmp[1] = 0x04;
                                Tmp[2] = 0x01;
                                Pos = 3;
                                Globales.Mensajes_Get(Trama, Len_in, Tmp, ref Pos, 500, true);
                                Globales.Mensajes_Salvar();
                                if (Pos > 8)
                                {
                                    Enviar(Tmp, Pos, true);
                                }
                            }
                            Globales.Fn_Respondio = 1;
                        }
                        break;

                    case 0x05: //Requerir_Abastecer
                        if (Globales.Fn_Espero_Fn == 55)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Trama_Len = Len_in;
                            Array.Copy(Trama, 1, Globales.Fn_Trama, 0, Len_in - 1);
                            Globales.Fn_Respondio = 1;
                        }
                        break;

                    case 0x06: //Abastecer
                        // Any status other than 1 ends the refuelling state, even when no caller
                        // is waiting for code 56.
                        if (Trama[0] != 0x01)
                            Globales.Abastecer_Abasteciendo = false;
                        if (Globales.Fn_Espero_Fn == 56)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Trama_Len = Len_in;
                            Array.Copy(Trama, 1, Globales.Fn_Trama, 0, Len_in - 1);
                            Globales.Fn_Respondio = 1;
                        }
                        break;

                    case 0x07: //Carregar
                        if (Globales.Fn_Espero_Fn == 57)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Trama_Len = Len_in;
                            Array.Copy(Trama, 1, Globales.Fn_Trama, 0, Len_in - 1);
                            Globales.Fn_Respondio = 1;
                        }
                        break;

                    // Handled whether or not anyone waits. The reply holds a flag byte, a tagged
                    // double, a length-prefixed text of at most 50 bytes and a tagged int, read in
                    // that order through the shared position. A field with the wrong tag reads as
                    // 0.
                    case 0x08: //Todas_Requerir_Abastecer
                             {
                                int Trama_Pos;
                                Trama_Pos = 0;

                                if (Trama[0] == 0)
                                    Globales.Abastecer_Abasteciendo = false;
                                else
                                    Globales.Abastecer_Abasteciendo = true;
                                Trama_Pos++;
                                Globales.Abastecer_Abastecido = Cargar_Str_Dbl(Trama, ref Trama_Pos,Len_in);
                                byte[] Info = new byte[50];
                                int Info_Len = Cargar_Str(Info, Trama, ref Trama_Pos,Len_in,50);
                                Globales.Abastecer_Info = Encoding.ASCII.GetString(Info, 0, Info_Len);

                                Globales.Adelante_En_Fila = Cargar_Str_Int(Trama, ref Trama_Pos, Len_in);
                            }
                        break;

                    case 0x09: //BorraToken (Firebase)
                        if (Globales.Fn_Espero_Fn == 59)
                        {
                            Globales.Fn_Respuesta = Trama[0];
                            Globales.Fn_Trama_Len = Len_in;
                            Array.Copy(Trama, 1, Globales.Fn_Trama, 0, Len_in - 1);
                            Globales.Fn_Respondio = 1;
                        }

                        break;

                }
                break;

        }
    }
    
    /// <summary>
    /// Mensaje points at the caller's buffer. Array.Resize only replaces the local reference, so
    /// IP_Com_Buffer itself is never enlarged. Each whole frame is checked, decrypted if flagged,
    /// and passed on, and a trailing partial frame is kept for the next call.
    /// </summary>
    void Mensaje_Cliente_In(byte[] Mensaje,int Len)
    {
        int Len_In,Chk,Pos,Pos_Out;

        if (Bufer_Sobro_Len > 0)
        {
            byte[] Tmp = new byte[Bufer_Sobro_Len + Len];
            Array.Copy(Bufer_Sobro, 0, Tmp, 0, Bufer_Sobro_Len);
            Array.Copy(Mensaje, 0, Tmp, Bufer_Sobro_Len, Len);
            Array.Resize(ref Mensaje, Bufer_Sobro_Len + Len);
            Array.Copy(Tmp, 0, Mensaje, 0, Bufer_Sobro_Len + Len);
            Len += Bufer_Sobro_Len;
            Array.Resize(ref Bufer_Sobro, 0);
            Bufer_Sobro_Len = 0;
        }
        while (Len > 0)
        {
            // Six bytes is the smallest useful frame: 5 bytes of header and checksum plus one
            // payload byte. If the declared length has not fully arrived, the loop waits for more
            // data.
            if (Len < 6)
                break;
            Len_In = CInt_char_2(Mensaje, 0);
            if (Len < Len_In)
                break;
            Chk = 0;
            Pos = Len_In - 2;
            Pos_Out = 2;
            for (; Pos_Out < Pos; Pos_Out++)
            {
                Chk += Mensaje[Pos_Out];
                if (Chk > 32767) Chk -= 32767;
            }
            Pos_Out = CInt_char_2(Mensaje, Len_In - 2);
            // On a checksum mismatch, everything left in this read is thrown away, including any
            // frames after the bad one, and nothing is carried over.
            if (Pos_Out != Chk)
            {
                Len = 0;
                break;
            }

            if(Mensaje[2]!=0) //Encriptada
            {
                byte[] Sec_Encryptada = new byte[Len_In-3];
                byte[] Trama_Tmp = new byte[16];
                Pos = 3;
                Pos_Out = 0;
                // Decrypts the 16-byte blocks between the header and the checksum and keeps 15
                // bytes of each. Len_In=37 gives 2 blocks and 30 bytes, which fit the 34-byte
                // buffer.
                while(Pos < Len_In-2)
                {
                    Array.Copy(Mensaje, Pos, Trama_Tmp, 0, 16);
                    AES_Enc.AES_Decrypt(Trama_Tmp);
                    Array.Copy(Trama_Tmp, 0,Sec_Encryptada, Pos_Out,15);
                    Pos += 16;
                    Pos_Out += 15;
                }
                Fn_Cliente_In(Sec_Encryptada, Pos_Out, true);
            }
            else
            {
                byte[] Sec_No_Encryptada = new byte[Len_In - 5];
                Array.Copy(Mensaje, 3, Sec_No_Encryptada, 0, Len_In - 5);
                Fn_Cliente_In(Sec_No_Encryptada, Len_In - 5,false);
            }

            // Moves any bytes after this frame to the front, so the next pass reads its length
            // from index 0.
            if (Len_In < Len)
                Array.Copy(Mensaje, Len_In, Mensaje, 0, Len - Len_In);
            Len -= Len_In;
        }

        // The leftover bytes are an incomplete frame. Keeping them in Bufer_Sobro lets the next
        // read finish it.
        if (Len > 0)
        {
            Array.Resize(ref Bufer_Sobro, Len);
            Array.Copy(Mensaje, 0, Bufer_Sobro, 0, Len);
            Bufer_Sobro_Len = Len;
        }
    }
}
