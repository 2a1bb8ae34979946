/*
 * Station list source: writing Lista_Leer with the reply length parses Globales.Fn_Trama into rows
 * and assigns the new collection once at the end.
 */
using System.Collections.ObjectModel;
using SelfServiceApp.Datos_Model_V;

namespace SelfServiceApp.Postos_CLS_V
{
    public class Postos_CLS : Lista_CLS<Datos_Model>
    {
        public Postos_CLS()
        {
            Titulo = "Postos na sua região";
        }

        // Postos en Globales.Fn_Trama: 2 bytes cantidad, y por posto str Imagen, Fecha, Desc, Valor, Dir, Coordenada.
        public int Lista_Leer
        {
            set
            {
                var Nueva = new ObservableCollection<Datos_Model>();
                // Bytes 0 and 1 hold the count, so strings start at 2; a reply under two bytes
                // gives no stations.
                int Pos = 2;
                int Cantidad = value < 2 ? 0 : Globales.CInt_char_2(Globales.Fn_Trama, 0);
                for (int i = 0; i < Cantidad; i++)
                {
                    string[] Campos = new string[6];
                    int x;
                    for (x = 0; x < 6; x++)
                    {
                        Campos[x] = "";
                        if (Globales.Cargar_Str(ref Campos[x], Globales.Fn_Trama, ref Pos, value, 255) < 0)
                            break;
                    }
                    // x ends below 6 only when a field fails, which stops parsing and keeps the
                    // stations already read; e.g. a failure in station 3 leaves two.
                    if (x < 6)
                        break;
                    // Color_Str is left unset for stations.
                    Nueva.Add(new Datos_Model
                    {
                        Imagen = Campos[0],
                        Fecha_Str = Campos[1],
                        Desc_Str = Campos[2],
                        Valor_Str = Campos[3],
                        Dir = Campos[4],
                        Coordenada = Campos[5]
                    });
                }
                Lista = Nueva;
            }
        }
    }
}
