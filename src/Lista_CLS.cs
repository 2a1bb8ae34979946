/*
 * Bindable base for list pages, plus the statement parser. Writing Extrato_CLS.Lista_Leer with the
 * reply length reads Globales.Fn_Trama from position 0 through Globales.Cargar_Str, which advances
 * Pos; a negative result counts as a failed read. Rows go into a new collection that is assigned
 * once at the end, so bound views see a single Lista change.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelfServiceApp.Datos_Model_V
{
    // Lo que las paginas de listas enlazan: titulo, ocupado y la lista.
    public class Lista_CLS<T> : ObservableObject
    {
        string titulo = "";
        bool isOcupado;
        ObservableCollection<T> lista = new();

        public string Titulo { get => titulo; set => SetProperty(ref titulo, value); }
        public bool IsOcupado { get => isOcupado; set => SetProperty(ref isOcupado, value); }
        public ObservableCollection<T> Lista { get => lista; set => SetProperty(ref lista, value); }
    }

    // Extrato (Saldo, Pontos) en Globales.Fn_Trama: str Titulo, 2 bytes cantidad, y por linea str Fecha, str Desc, str Valor.
    public class Extrato_CLS : Lista_CLS<Datos_Model>
    {
        // Recibe el largo de la respuesta que esta en Globales.Fn_Trama.
        public int Lista_Leer
        {
            set
            {
                var Nueva = new ObservableCollection<Datos_Model>();
                int Pos = 0;
                string Tit = "";
                // If the title fails or fewer than two bytes remain for the count, Lista becomes
                // empty and Titulo keeps its old value.
                if (Globales.Cargar_Str(ref Tit, Globales.Fn_Trama, ref Pos, value, 255) >= 0 && Pos + 2 <= value)
                {
                    Titulo = Tit;
                    int Cantidad = Globales.CInt_char_2(Globales.Fn_Trama, Pos);
                    Pos += 2;
                    for (int i = 0; i < Cantidad; i++)
                    {
                        string Fecha = "", Desc = "", Valor = "";
                        // A row that fails stops the loop but keeps earlier rows, so a count
                        // larger than the data holds just gives a shorter list.
                        if (Globales.Cargar_Str(ref Fecha, Globales.Fn_Trama, ref Pos, value, 255) < 0 ||
                            Globales.Cargar_Str(ref Desc, Globales.Fn_Trama, ref Pos, value, 255) < 0 ||
                            Globales.Cargar_Str(ref Valor, Globales.Fn_Trama, ref Pos, value, 255) < 0)
                            break;
                        Nueva.Add(new Datos_Model
                        {
                            Fecha_Str = Fecha,
                            Desc_Str = Desc,
                            Valor_Str = Valor,
                            Color_Str = Valor.StartsWith("-") ? "Red" : "Green"
                        });
                    }
                }
                Lista = Nueva;
            }
        }
    }
}
