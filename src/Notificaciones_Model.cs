/*
 * Read-only copy of one Mensajes_type for display. The constructor turns null strings into empty
 * ones, so the derived flags never meet null.
 */
namespace SelfServiceApp.Datos_Model_N
{
    // Un mensaje de Globales.Mensajes, como lo muestra Notificaciones.
    public class Notificaciones_Model
    {
        public int Id { get; }
        public string Texto { get; }
        public int Texto_Size { get; }
        public string Foto { get; }
        public int Foto_HR { get; }
        public string Link { get; }
        public string Endereco { get; }
        public string Fecha_Creado { get; }
        public string Fecha_Ver { get; }
        public bool Es_Nuevo { get; }

        /// <summary>
        /// The _Ver flags are false for empty strings, e.g. a message with no photo has Foto_Ver
        /// false.
        /// </summary>
        public bool Texto_Ver => Texto != "";
        public bool Foto_Ver => Foto != "";
        public bool Endereco_Ver => Endereco != "";
        /// <summary>
        /// Unread messages get a light yellow background and an enabled swipe item; read ones are
        /// white with the swipe item disabled.
        /// </summary>
        public string Color_Str => Es_Nuevo ? "LightYellow" : "White";
        public bool SwipeItem_IsEnabled => Es_Nuevo;

        public Notificaciones_Model(Mensajes_type Mensaje)
        {
            Id = Mensaje.Id;
            Texto = Mensaje.Texto ?? "";
            Texto_Size = Mensaje.Texto_Size;
            Foto = Mensaje.Foto ?? "";
            Foto_HR = Mensaje.Foto_HR;
            Link = Mensaje.Link ?? "";
            Endereco = Mensaje.Endereco ?? "";
            Fecha_Creado = Mensaje.Fecha_Creado ?? "";
            Fecha_Ver = Mensaje.Fecha_Ver ?? "";
            Es_Nuevo = Mensaje.Es_Nuevo;
        }
    }
}
