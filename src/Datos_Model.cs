using System.Collections.ObjectModel;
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

        // Extrato en Globales.Fn_Trama: str Titulo, 2 bytes cantidad, y por linea str Fecha, str Desc, str Valor.
        public static ObservableCollection<Datos_Model> Extrato_Leer(int Len, ref string Titulo)
        {
            var Lista = new ObservableCollection<Datos_Model>();
            int Pos = 0;
            string Tit = "";
            if (Globales.Cargar_Str(ref Tit, Globales.Fn_Trama, ref Pos, Len, 255) < 0 || Pos + 2 > Len)
                return Lista;
            Titulo = Tit;
            int Cantidad = Globales.CInt_char_2(Globales.Fn_Trama, Pos);
            Pos += 2;
            for (int i = 0; i < Cantidad; i++)
            {
                string Fecha = "", Desc = "", Valor = "";
                if (Globales.Cargar_Str(ref Fecha, Globales.Fn_Trama, ref Pos, Len, 255) < 0 ||
                    Globales.Cargar_Str(ref Desc, Globales.Fn_Trama, ref Pos, Len, 255) < 0 ||
                    Globales.Cargar_Str(ref Valor, Globales.Fn_Trama, ref Pos, Len, 255) < 0)
                    break;
                Lista.Add(new Datos_Model
                {
                    Fecha_Str = Fecha,
                    Desc_Str = Desc,
                    Valor_Str = Valor,
                    Color_Str = Valor.StartsWith("-") ? "Red" : "Green"
                });
            }
            return Lista;
        }
    }
}
