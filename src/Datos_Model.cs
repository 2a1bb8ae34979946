/*
 * Row for list pages. Fecha_Str through Color_Str fill statement lines, and the station fields
 * fill Postos. TapCommand opens the station's Coordenada as a geo: URI when tapped.
 */
using System.Windows.Input;

namespace SelfServiceApp.Datos_Model_V
{
    // Una linea de extrato (Saldo, Pontos) o un posto (Postos).
    public class Datos_Model
    {
        public string Fecha_Str { get; set; }
        public string Desc_Str { get; set; }
        public string Valor_Str { get; set; }
        public string Color_Str { get; set; }
        //---------- POSTOS ----------
        public string Imagen { get; set; }
        public string Dir { get; set; }
        public string Coordenada { get; set; }
        public ICommand TapCommand { get; }

        public Datos_Model()
        {
            TapCommand = new Command(async () => await Launcher.OpenAsync("geo:" + Coordenada));
        }
    }
}
