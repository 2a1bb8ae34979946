using System;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using System.Net.Sockets;
using Microsoft.Maui.LifecycleEvents;
using Firebase.Storage;
using Plugin.FirebasePushNotification;
namespace SelfServiceApp
{
    /// <summary>
    /// Every member is static, so all callers share one copy of connection settings, session data,
    /// fueling state and the message list.
    /// </summary>
    static class Globales
    {

        /// <summary>
        /// Falls back to 54000 when SELFSERVICE_PORT is unset or is not a valid integer.
        /// </summary>
        public static int TCP_PORT = int.TryParse(Environment.GetEnvironmentVariable("SELFSERVICE_PORT"), out int Port) ? Port : 54000;
        /// <summary>
        /// The null-coalescing operator only covers an unset variable; a variable set to an empty
        /// string is kept as is.
        /// </summary>
        public static string TCP_DNS = Environment.GetEnvironmentVariable("SELFSERVICE_SERVER") ?? "www.fuelapp.example";
        public const string Hand_Shake_Key = "HANDSHAKE_KEY_PLACEHOLDER";
        public const string ID_RND_Mensaje = "SELFSERVICEAPP";

        public const string STORE_Itunes = "http://itunes.apple.com/lookup?bundleId=com.example.fuelapp";
        public const string STORE_Play = "https://play.google.com/store/apps/details?id=com.example.fuelapp";
        //TCP CONTROLS----------------------------------
        public static int Estado = 0;
        public static int Fn_Respuesta = 0; //0=VER 1=PREGUNTA 3=Re-Preguntar 4-Listado_GRANDE 5=Pre_Listado_GRANDE 6=Ping 7=LOGOUT
        public static bool Fn_Encryptada = false;
        //APP ------------------------------------------
        public static double LastVersion = 0;
        public static double Mi_LastVersion = 1.7;

        public static string Telefono = "";
        public static string Referido = "";
        public static string CPF = "";
        public static string Nomes = "";
        public static string Id_RND = "";
        public static string Key_RND = "";

        //TRAMA --------------------------------------------------
        public static int Fn_Enviar = 0;  //retornara si se quiere Volver a Intentar enviar
        public static int Fn_Respondio = 0;//Fn respondida en la trama
        /// <summary>
        /// Fixed 65535-byte frame buffer; Fn_Trama_Len is the field meant to hold how much of it is
        /// in use.
        /// </summary>
        public static byte[] Fn_Trama = new Byte[65535];
        public static int Fn_Espero_Fn = 0;
        /// <summary>
        /// Caps both the Mensajes array size and how many records Mensajes_Get will read from one
        /// frame.
        /// </summary>
        public const int Max_Mensajes = 1000;
        public static int Fn_Trama_Len = 0;

        //---------------- LOGIN ----------------------
        public static bool Pass_LogIn_OK = false;
        //---------------- ADD PIX ----------------------
        public static bool Add_PIX_Is_Load = false;
        public static bool Boton_ESPERAR = false;
        //-------------- ABASTECER FALSE/TRUE ----------
        public static bool Abastecer_Is_Load = false;
        public static bool Abastecer_Abasteciendo = false;
        public static string Abastecer_Posto = "";
        public static string Abastecer_Pump = "";
        public static string Abastecer_Dir = "";
        public static string Abastecer_Info = "";
        public static int Abastecer_Orden = -1;
        public static int Adelante_En_Fila = -1;
        public static double Abastecer_Price = 0;
        public static double Abastecer_Saldo = 0;
        public static double Abastecer_Valor = 0;
        public static double Abastecer_Abastecido = 0;

        //------------ MENSAJES -----------------
        static int CInt_char_4(string Mensaje_IN, int offset)
        {
            // Reads four bytes starting one past offset, so the byte at offset is skipped,
            // matching the type byte that Cargar_Str_Int writes first. Only the low 8 bits of each
            // char are kept by the byte cast.
            int B1 = (byte)Mensaje_IN[offset + 1];
            int B2 = (byte)Mensaje_IN[offset + 2]; B2 <<= 8;
            int B3 = (byte)Mensaje_IN[offset + 3]; B3 <<= 16;
            int B4 = (byte)Mensaje_IN[offset + 4]; B4 <<= 24;

            return (B1 | B2 | B3 | B4);
        }
        /// <summary>
        /// Reads a typed little-endian int. It returns 0 for an empty field (type byte 0, Out
        /// untouched), -1 for any other type or a read past the array end, and 5 on success.
        /// Example: bytes 04 2C 01 00 00 give Out = 300.
        /// </summary>
        public static int Cargar_Int(ref int Out, byte[] Trama, ref int Trama_Pos)
        {
            int B1, B2, B3, B4, Tipo;

            try
            {
                // The type byte is consumed even when the field turns out empty or invalid, so
                // Trama_Pos always moves forward by at least one.
                Tipo = Trama[Trama_Pos++];
                if (Tipo == 0) //es sin dato
                    return 0;
                else
                if (Tipo != 4)
                    return -1;


                B1 = Trama[Trama_Pos++];
                B2 = Trama[Trama_Pos++]; B2 <<= 8;
                B3 = Trama[Trama_Pos++]; B3 <<= 16;
                B4 = Trama[Trama_Pos++]; B4 <<= 24;

            }
            catch (Exception)
            {
                return -1;
            }
            // Out is written only after all four bytes were read, so a truncated frame leaves the
            // caller's variable unchanged.
            Out = (B1 | B2 | B3 | B4);
            return 5;
        }
        /// <summary>
        /// Same as Cargar_Str, except the length prefix is two little-endian bytes, so strings may
        /// declare up to 65535 characters.
        /// </summary>
        static int Cargar_Str16(ref string Texto, byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
        {
            Texto = "";
            int B1, B2;
            int i = -1;
            int Leidos = -1;

            B1 = Trama[Trama_Pos++];
            B2 = Trama[Trama_Pos++]; B2 <<= 8;

            // Example: length bytes 05 00 give Tam = 5.
            int Tam = B2 | B1;

            if (Tam == 0) //SIN DATO
                return 0;

            if (Trama_Pos >= Max_Trama) //FIN DE LA TRAMA
                return -1;

            // Only size_of bytes are read; any bytes past that limit stay in the frame, so callers
            // rely on stored strings not being longer than size_of.
            if (size_of < Tam)
                Tam = size_of;


            for (i = 0; i < Tam; i++)
            {
                byte B;
                B = Trama[Trama_Pos++];
                if (B == 0) //FIN DEL STRING
                    break;
                Texto += (char)B;
                Leidos = i;
                if (Trama_Pos >= Max_Trama) //FIN DE LA TRAMA
                    break;
            }
            // Leidos holds the index of the last character appended, so this is the character
            // count. It is 0 when the first byte is a terminator.
            return (Leidos + 1);
        }
        /// <summary>
        /// Reads a string with a one-byte length prefix, one byte per character, and returns the
        /// number of characters read. It returns 0 for a zero length and -1 when the frame ends
        /// right after the prefix. Example: bytes 03 61 62 63 give "abc", return 3, and Trama_Pos
        /// advances by 4.
        /// </summary>
        public static int Cargar_Str(ref string Texto, byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
        {
            Texto = "";
            int i = -1;
            int Leidos = -1;

            ushort B1;
            B1 = Trama[Trama_Pos++];
            ushort Tam = B1;

            if (Tam == 0) //SIN DATO
                return 0;

            // Checked after consuming the length byte, because a non-empty string needs at least
            // one more byte.
            if (Trama_Pos >= Max_Trama) //FIN DE LA TRAMA
                return -1;

            if (size_of < Tam)
                Tam = (ushort)size_of;

            for (i = 0; i < Tam; i++)
            {
                byte B;
                // A zero byte ends the string early. Trama_Pos has already passed it, but any
                // remaining declared bytes are not skipped.
                B = Trama[Trama_Pos++];
                if (B == 0) //FIN DEL STRING
                    break;
                Texto += (char)B;
                Leidos = i;
                if (Trama_Pos >= Max_Trama) //FIN DE LA TRAMA
                    break;
            }
            return (Leidos + 1);
        }
        /// <summary>
        /// Any byte other than 1 reads as false. It always consumes one byte and returns 1, so it
        /// never marks a record as bad.
        /// </summary>
        static int Cargar_Str_Boolean(ref bool Es_Nuevo, byte[] Trama, ref int Trama_Pos)
        {
            int B1 = Trama[Trama_Pos++];
            if (B1 == 1)
                Es_Nuevo = true;
            else
                Es_Nuevo = false;
            return 1;
        }
        /// <summary>
        /// Turns two uppercase hex digits into a byte value, first character high nibble. Example:
        /// "1F" gives 1&lt;&lt;4 | 15 = 31. Lowercase or other characters return -1, as does a
        /// string shorter than two characters.
        /// </summary>
        private static int From_Hexa(string Trama)
        {
            int B1, B2;
            string H = "0123456789ABCDEF";

            if (Trama.Length < 2) return (-1);

            B1 = H.IndexOf(Trama.Substring(1, 1));
            B2 = H.IndexOf(Trama.Substring(0, 1));

            if (B1 < 0)
                return (-1);
            if (B2 < 0)
                return (-1);
            if (B1 > 15)
                return (-1);
            if (B2 > 15)
                return (-1);

            B2 <<= 4;

            return (B1 | B2);
        }
        /// <summary>
        /// Formats only the low 8 bits of N as two uppercase hex digits. Example: 65 gives "41".
        /// </summary>
        private static string To_Hexa(int N)
        {
            int B1, B2;
            string H = "0123456789ABCDEF";

            B1 = (N & 0B00001111);
            B2 = (N & 0B11110000);
            B2 >>= 4;

            return (H.Substring(B2, 1) + H.Substring(B1, 1));
        }
        /// <summary>
        /// Writes the same layout Cargar_Int reads: type byte 4, then four bytes least significant
        /// first. Example: 300 gives "04" "2C" "01" "00" "00".
        /// </summary>
        private static string Cargar_Str_Int(int N)
        {
            int B1, B2, B3, B4;

            B1 = N & 0B11111111;

            B2 = N & 0B1111111100000000;
            B2 >>= 8;

            B3 = N & 0B111111110000000000000000;
            B3 >>= 16;

            B4 = N & 0B1111111000000000000000000000000;
            B4 >>= 24;

            return (To_Hexa(4) + To_Hexa(B1) + To_Hexa(B2) + To_Hexa(B3) + To_Hexa(B4));
        }
        /// <summary>
        /// Writes one byte, "01" for true or "00" for false, which Cargar_Str_Boolean reads back.
        /// </summary>
        private static string Cargar_Str_Boolean(bool Valor)
        {
            int B1 = 0;
            if (Valor) B1 = 1;
            return (To_Hexa(B1));
        }
        /// <summary>
        /// Writes a one-byte length and then one byte per character, the layout the byte-reading
        /// Cargar_Str expects. Example: "ab" gives "02" "61" "62".
        /// </summary>
        private static string Cargar_Str(string Texto)
        {
            int len = Texto.Length;

            //COPIO LO QUE QUEDA --------------
            string Trama_Hexa = To_Hexa(len);

            char Caracter;
            int Caracter_Pos;

            for (Caracter_Pos = 0; Caracter_Pos < Texto.Length; Caracter_Pos++)
            {
                Caracter = Char.Parse(Texto.Substring(Caracter_Pos, 1));

                // The char is passed to To_Hexa as its numeric code, and only its low byte is
                // kept.
                Trama_Hexa += To_Hexa(Caracter);
            }
            return Trama_Hexa;
        }
        /// <summary>
        /// Writes a two-byte little-endian length before the characters, matching the Cargar_Str16
        /// reader.
        /// </summary>
        private static string Cargar_Str16(string Texto)
        {
            int len = Texto.Length;

            int B1, B2;
            B1 = len & 0B11111111;
            B2 = len & 0B1111111100000000;
            B2 >>= 8;

            //COPIO LO QUE QUEDA --------------
            string Trama_Hexa = To_Hexa(B1) + To_Hexa(B2);

            char Caracter;
            int Caracter_Pos;

            for (Caracter_Pos = 0; Caracter_Pos < Texto.Length; Caracter_Pos++)
            {
                Caracter = Char.Parse(Texto.Substring(Caracter_Pos, 1));

                Trama_Hexa += To_Hexa(Caracter);
            }
            return Trama_Hexa;
        }
        /// <summary>
        /// Two bytes, least significant first. Example: 3 gives "0300", which CInt_char_2 reads
        /// back as 3.
        /// </summary>
        private static string CChar_2_Str_Int(int N)
        {
            int B1 = 0, B2 = 0;

            B1 = (N & 0B11111111);
            B2 = (N & 0B1111111100000000);
            B2 >>= 8;

            return (To_Hexa(B1) + To_Hexa(B2));
        }
        /// <summary>
        /// Serializes every stored message and overwrites the "Mensajes" preference. The whole list
        /// is rewritten on each call, not just the changed entry.
        /// </summary>
        public static void Mensajes_Salvar()
        {
            string Trama_Hexa = "";

            // The two-byte record count comes first. Mensajes_Get reads it with CInt_char_2 and
            // returns without loading anything if it is below 1.
            Trama_Hexa = CChar_2_Str_Int(To_Mensajes);
            for (int i = 0; i < To_Mensajes; i++)
            {
                // Field order here must match the read order in Mensajes_Get, including the
                // trailing flag byte that it reads when Es_Nuevo_IN is false.
                Trama_Hexa += Cargar_Str_Int(Mensajes[i].Id);
                Trama_Hexa += Cargar_Str(Mensajes[i].Texto);
                Trama_Hexa += Cargar_Str_Int(Mensajes[i].Texto_Size);
                Trama_Hexa += Cargar_Str(Mensajes[i].Foto);
                Trama_Hexa += Cargar_Str_Int(Mensajes[i].Foto_HR);
                Trama_Hexa += Cargar_Str(Mensajes[i].Link);
                Trama_Hexa += Cargar_Str(Mensajes[i].Endereco);
                Trama_Hexa += Cargar_Str(Mensajes[i].Fecha_Creado);
                Trama_Hexa += Cargar_Str(Mensajes[i].Fecha_Ver);
                Trama_Hexa += Cargar_Str_Boolean(Mensajes[i].Es_Nuevo);
            }
            Preferences.Set("Mensajes", Trama_Hexa);


        }
        /// <summary>
        /// Little-endian 16-bit read with no type byte. Example: bytes 2C 01 give 300.
        /// </summary>
        public static int CInt_char_2(byte[] Mensaje, int offset)
        {
            int B1 = 0;

            byte B2 = Mensaje[offset];
            B1 = Mensaje[offset + 1]; B1 <<= 8;

            return (B2 | B1);
        }
        /// <summary>
        /// Parses up to the count given in the first two bytes of Fn_Trama and merges each valid
        /// record into Mensajes by Id. Optionally it echoes each accepted Id into Trama_Out, then
        /// sorts the list by Id. Parsing stops at the first record that has a bad field or yields
        /// no data at all.
        /// </summary>
        public static void Mensajes_Get(byte[] Fn_Trama, int Max_Len,
                                byte[] Trama_Out, ref int Len_Trama_Out, int Max_Trama_Out = 0, bool Es_Nuevo_IN = false)
        {
            int B1, B2, B3, B4;
            int Fn_Datos = 0;
            int Fn_Leidos = 0;

            int Id = 0;
            string Texto = "";
            int Texto_Size = 0;
            string Foto = "";
            int Foto_HR = 0;
            string Link = "";
            string Endereco = "";
            string Fecha_Creado = "";
            string Fecha_Ver = "";
            bool Es_Nuevo = false;
            bool Fn_Error;
            bool Ordenar = false;


            // Moves the output length past a five-byte slot. The count is later written into
            // Trama_Out at the fixed indices 3 to 7.
            if (Trama_Out != null && Max_Trama_Out != 0) Len_Trama_Out = Len_Trama_Out + 5;

            int Fn_Mensajes = 0;
            Fn_Mensajes = CInt_char_2(Fn_Trama, 0);//falta un byte por Fn
            int Trama_Pos = 2;

            // This early return also skips the count write into Trama_Out, although Len_Trama_Out
            // has already been moved forward.
            if (Fn_Mensajes < 1) return;//NO ES ACTUALIZACION



            // Each pass resets the fields, so an empty (type 0 or length 0) field stores a default
            // value, not the previous record's value.
            while (Trama_Pos < Max_Len)
            {
                Fn_Error = false;
                Fn_Datos = 0;
                int res;
                Id = 0;
                Texto = "";
                Texto_Size = 0;
                Foto = "";
                Foto_HR = 0;
                Link = "";
                Endereco = "";
                Fecha_Creado = "";
                Fecha_Ver = "";

                res = Cargar_Int(ref Id, Fn_Trama, ref Trama_Pos);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Str(ref Texto, Fn_Trama, ref Trama_Pos, Max_Len, 255);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Int(ref Texto_Size, Fn_Trama, ref Trama_Pos);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Str(ref Foto, Fn_Trama, ref Trama_Pos, Max_Len, 255);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Int(ref Foto_HR, Fn_Trama, ref Trama_Pos);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Str(ref Link, Fn_Trama, ref Trama_Pos, Max_Len, 255);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Str(ref Endereco, Fn_Trama, ref Trama_Pos, Max_Len, 255);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Str(ref Fecha_Creado, Fn_Trama, ref Trama_Pos, Max_Len, 17);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;

                res = Cargar_Str(ref Fecha_Ver, Fn_Trama, ref Trama_Pos, Max_Len, 17);
                if (res == -1) Fn_Error = true; else Fn_Datos += res;


                // When Es_Nuevo_IN is set, records carry no flag byte and every stored record is
                // marked new. Mensajes_Leer passes false because saved records include the flag.
                if (Es_Nuevo_IN)
                {
                    Es_Nuevo = true;
                }
                else
                {
                    res = Cargar_Str_Boolean(ref Es_Nuevo, Fn_Trama, ref Trama_Pos);
                    if (res == -1) Fn_Error = true; else Fn_Datos += res;

                }//ES DE ACTUALIZACION


                // Fn_Datos is 0 only when every field came back empty, and that is treated like an
                // error: the loop ends.
                if (!(Fn_Datos == 0) && !Fn_Error)
                {
                    // Records with Id 0 or below are parsed and counted in Fn_Leidos but not
                    // stored or echoed.
                    if (Id > 0)
                    {
                        Ordenar = true;//el Id en el encabezado, me sirve para validar si la trama es para mi o para otro 
                        // Each echoed Id takes five bytes (type 4 plus four bytes), and it is
                        // written only if all five fit within Max_Trama_Out.
                        if (Trama_Out != null && Max_Trama_Out >= (Len_Trama_Out + 5))
                        {
                            Trama_Out[Len_Trama_Out++] = 0x04;
                            B1 = Id & 0B11111111;
                            Trama_Out[Len_Trama_Out++] = (byte)B1;
                            B2 = Id & 0B1111111100000000;
                            B2 >>= 8;
                            Trama_Out[Len_Trama_Out++] = (byte)B2;
                            B3 = Id & 0B111111110000000000000000;
                            B3 >>= 16;
                            Trama_Out[Len_Trama_Out++] = (byte)B3;
                            B4 = Id & 0B1111111000000000000000000000000;
                            B4 >>= 24;
                            Trama_Out[Len_Trama_Out++] = (byte)B4;
                        }
                        // A linear search by Id; a match overwrites that entry in place, so a
                        // repeated Id updates the message and does not duplicate it.
                        int Pos = -1;
                        for (int i = 0; i < To_Mensajes; i++)
                        {
                            if (Mensajes[i].Id == Id)
                            {
                                Pos = i;
                                break;
                            }
                        }
                        if (Pos == -1)//nuevo
                        {
                            if (To_Mensajes < Max_Mensajes)
                            {
                                Pos = To_Mensajes;
                                To_Mensajes++;
                            }
                            else
                            {
                                // With the list full, entry 0 is dropped and the rest shift down
                                // one place. After the previous sort, entry 0 holds the lowest Id,
                                // and the new record takes the last slot.
                                for (int i = 1; i < Max_Mensajes; i++)
                                {
                                    Mensajes[i - 1].Id = Mensajes[i].Id;
                                    Mensajes[i - 1].Texto = Mensajes[i].Texto;
                                    Mensajes[i - 1].Texto_Size = Mensajes[i].Texto_Size;
                                    Mensajes[i - 1].Foto = Mensajes[i].Foto;
                                    Mensajes[i - 1].Foto_HR = Mensajes[i].Foto_HR;
                                    Mensajes[i - 1].Link = Mensajes[i].Link;
                                    Mensajes[i - 1].Endereco = Mensajes[i].Endereco;
                                    Mensajes[i - 1].Fecha_Creado = Mensajes[i].Fecha_Creado;
                                    Mensajes[i - 1].Fecha_Ver = Mensajes[i].Fecha_Ver;
                                    Mensajes[i - 1].Es_Nuevo = Mensajes[i].Es_Nuevo;
                                }
                                Pos = Max_Mensajes - 1;
                            }
                        }

                        Mensajes[Pos].Id = Id;
                        Mensajes[Pos].Texto = Texto;
                        Mensajes[Pos].Texto_Size = Texto_Size;
                        Mensajes[Pos].Foto = Foto;
                        Mensajes[Pos].Foto_HR = Foto_HR;
                        Mensajes[Pos].Link = Link;
                        Mensajes[Pos].Endereco = Endereco;
                        Mensajes[Pos].Fecha_Creado = Fecha_Creado;
                        Mensajes[Pos].Fecha_Ver = Fecha_Ver;
                        Mensajes[Pos].Es_Nuevo = Es_Nuevo;
                    }
                }
                else
                    break;

                // The count includes records with a non-positive Id. Example: a header count of 2
                // stops after two records even if more bytes remain.
                if (++Fn_Leidos >= Fn_Mensajes)
                    break;
                if (Fn_Leidos > Max_Mensajes)
                    break;
            }


            // Writes the number of records read as type byte 4 plus four little-endian bytes, so
            // Trama_Out must be at least 8 bytes long.
            if (Trama_Out != null && (Max_Trama_Out != 0))
            {
                Trama_Out[3] = 0x04;
                B1 = Fn_Leidos & 0B11111111;
                Trama_Out[4] = (byte)B1;
                B2 = Fn_Leidos & 0B1111111100000000;
                B2 >>= 8;
                Trama_Out[5] = (byte)B2;
                B3 = Fn_Leidos & 0B111111110000000000000000;
                B3 >>= 16;
                Trama_Out[6] = (byte)B3;
                B4 = Fn_Leidos & 0B1111111000000000000000000000000;
                B4 >>= 24;
                Trama_Out[7] = (byte)B4;
            }



            //ORDENO -----------------------------------------
            int i1, i2;
            int MenID;
            string MenTexto;
            int MenTexto_Size;
            string MenFoto;
            int MenFoto_HR;
            string MenLink;
            string MenEndereco;
            string MenFecha_Creado;
            string MenFecha_Ver;
            bool MenEs_Nuevo;
            // The sort runs only when at least one record was stored. It is a bubble sort by
            // ascending Id that stops after a pass with no swaps.
            if (Ordenar)
            {

                for (i1 = 0; i1 < To_Mensajes; i1++)
                {

                    // The flag is reused to record whether this pass swapped anything.
                    Ordenar = false;

                    for (i2 = 1; i2 < To_Mensajes; i2++)
                    {
                        if (Mensajes[i2 - 1].Id > Mensajes[i2].Id)
                        {
                            Ordenar = true;
                            //---------------------------------------------
                            MenID = Mensajes[i2 - 1].Id;
                            MenTexto = Mensajes[i2 - 1].Texto;
                            MenTexto_Size = Mensajes[i2 - 1].Texto_Size;
                            MenFoto = Mensajes[i2 - 1].Foto;
                            MenFoto_HR = Mensajes[i2 - 1].Foto_HR;
                            MenLink = Mensajes[i2 - 1].Link;
                            MenEndereco = Mensajes[i2 - 1].Endereco;
                            MenFecha_Creado = Mensajes[i2 - 1].Fecha_Creado;
                            MenFecha_Ver = Mensajes[i2 - 1].Fecha_Ver;
                            MenEs_Nuevo = Mensajes[i2 - 1].Es_Nuevo;

                            Mensajes[i2 - 1].Id = Mensajes[i2].Id;
                            Mensajes[i2 - 1].Texto = Mensajes[i2].Texto;
                            Mensajes[i2 - 1].Texto_Size = Mensajes[i2].Texto_Size;
                            Mensajes[i2 - 1].Foto = Mensajes[i2].Foto;
                            Mensajes[i2 - 1].Foto_HR = Mensajes[i2].Foto_HR;
                            Mensajes[i2 - 1].Link = Mensajes[i2].Link;
                            Mensajes[i2 - 1].Endereco = Mensajes[i2].Endereco;
                            Mensajes[i2 - 1].Fecha_Creado = Mensajes[i2].Fecha_Creado;
                            Mensajes[i2 - 1].Fecha_Ver = Mensajes[i2].Fecha_Ver;
                            Mensajes[i2 - 1].Es_Nuevo = Mensajes[i2].Es_Nuevo;

                            Mensajes[i2].Id = MenID;
                            Mensajes[i2].Texto = MenTexto;
                            Mensajes[i2].Texto_Size = MenTexto_Size;
                            Mensajes[i2].Foto = MenFoto;
                            Mensajes[i2].Foto_HR = MenFoto_HR;
                            Mensajes[i2].Link = MenLink;
                            Mensajes[i2].Endereco = MenEndereco;
                            Mensajes[i2].Fecha_Creado = MenFecha_Creado;
                            Mensajes[i2].Fecha_Ver = MenFecha_Ver;
                            Mensajes[i2].Es_Nuevo = MenEs_Nuevo;
                        }
                    }

                    // Example: Ids 5, 2, 9 need one swapping pass to become 2, 5, 9, and a second
                    // pass with no swaps exits the loop.
                    if (!Ordenar)
                        break;
                }
            }
            //-------------------------------

            return;
        }
        /// <summary>
        /// Restores the saved messages at startup or on demand. An empty preference loads nothing,
        /// and records are merged into whatever Mensajes already holds.
        /// </summary>
        public static void Mensajes_Leer()
        {
            string Leer = Preferences.Get("Mensajes", string.Empty);
            int len = Leer.Length;
            if (len != 0)
            {
                int pos = 0;
                int Datos = 0;
                // Two hex characters per byte; with an odd length the last character is dropped.
                int leer = len / 2;
                byte[] TramaP = new byte[leer];

                for (int i = 0; i < leer; i++)
                {
                    Datos = From_Hexa(Leer.Substring(pos, 2));
                    if (Datos == -1)
                        break;
                    TramaP[i] = (byte)Datos;
                    pos += 2;
                }
                // One bad hex pair discards the whole saved store instead of loading part of it.
                if (Datos == -1)
                {///BORRA SI ESTA MALA
                    Preferences.Set("Mensajes", "");
                    return;
                }

                pos = 0;
                // A null Trama_Out with Max_Trama_Out 0 turns off the Id echo and the count write.
                Mensajes_Get(TramaP, leer, null, ref pos, 0, false);
            }
        }
        /// <summary>
        /// Removes the first entry with this Id by shifting later entries down one place, then
        /// persists the list. An unknown Id changes nothing and saves nothing.
        /// </summary>
        public static void Mensaje_Borrar(int Id)
        {
            for (int i = 0; i < To_Mensajes; i++)
            {
                if (Id == Mensajes[i].Id)
                {
                    Mensajes[i].Id = 0;
                    Mensajes[i].Texto = "";
                    Mensajes[i].Texto_Size = 0;
                    Mensajes[i].Foto = "";
                    Mensajes[i].Foto_HR = 0;
                    Mensajes[i].Link = "";
                    Mensajes[i].Endereco = "";
                    Mensajes[i].Fecha_Creado = "";
                    Mensajes[i].Fecha_Ver = "";
                    Mensajes[i].Es_Nuevo = false;

                    //reordeno

                    for (int e = i + 1; e < To_Mensajes; e++)
                    {
                        Mensajes[e - 1].Id = Mensajes[e].Id;
                        Mensajes[e - 1].Texto = Mensajes[e].Texto;
                        Mensajes[e - 1].Texto_Size = Mensajes[e].Texto_Size;
                        Mensajes[e - 1].Foto = Mensajes[e].Foto;
                        Mensajes[e - 1].Foto_HR = Mensajes[e].Foto_HR;
                        Mensajes[e - 1].Link = Mensajes[e].Link;
                        Mensajes[e - 1].Endereco = Mensajes[e].Endereco;
                        Mensajes[e - 1].Fecha_Creado = Mensajes[e].Fecha_Creado;
                        Mensajes[e - 1].Fecha_Ver = Mensajes[e].Fecha_Ver;
                        Mensajes[e - 1].Es_Nuevo = Mensajes[e].Es_Nuevo;
                    }
                    // The old last slot still holds a copy of its entry, but it now lies past
                    // To_Mensajes and is ignored by the loops and by Mensajes_Salvar.
                    To_Mensajes--;
                    Mensajes_Salvar();
                    return;
                }
            }
            return;
        }
        /// <summary>
        /// Clears the new flag on the first entry with this Id and saves the list at once. Nothing
        /// is saved if the Id is not found.
        /// </summary>
        public static void Mensaje_NO_ES_MAS_NUEVO(int Id)
        {
            for (int i = 0; i < To_Mensajes; i++)
            {
                if (Id == Mensajes[i].Id)
                {
                    Mensajes[i].Es_Nuevo = false;
                    Mensajes_Salvar();
                    return;
                }
            }
            return;
        }

        //------------------------ NAVEGAR A PAGINA ------------------------------------
        public static string Navegar = "";//url a navegar
        //------------------------
        public static string Token = "";
        public static int Token_ReSend = 0;
        //------------------ MENSAJES ----------
        public static int To_Mensajes = 0;
        /// <summary>
        /// Only the first To_Mensajes entries are live. Every method here loops up to that count,
        /// not up to the array length.
        /// </summary>
        public static Mensajes_type[] Mensajes = new Mensajes_type[Max_Mensajes];
        public static int[] Mensajes_Id = new int[Max_Mensajes];
        public static bool Nuevos_Mensajes = false; //FORE TO UPDATE SHOW NEW MESSAGE
        //------------------ NUEVA VENTA  ------------------
        public static bool Nueva_Venta = false;//ABRIR UNA NUEVA VENTA
    }
}
