/*
 * Holds one stored message as a value type, copied on each assignment, plus integer codes for a
 * server request and its expected reply, grouped in static classes.
 */
namespace SelfServiceApp
{
    public struct Mensajes_type
    {
        public int Id;
        public string Texto;
        public int Texto_Size;
        public string Foto;
        public int Foto_HR;
        public string Link;
        public string Endereco;
        public string Fecha_Creado;
        public string Fecha_Ver;
        public bool Es_Nuevo;
    }

    //------------ PEDIDOS AL SERVIDOR: [BK][PC] y la respuesta que se espera -----------
    static class BK
    {
        public const int SERVIDOR = 5;
    }
    static class PC
    {
        public const int MENSAJE_LEER = 4;
    }
    static class Fn_Numero
    {
        public const int MENSAJE_1_LEER = 54;
    }
}
