using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SelfServiceApp.Datos_Model_V;

namespace SelfServiceApp.Pontos_CLS_V
{
    public class Pontos_CLS : ObservableObject
    {
        string titulo = "";
        bool isOcupado;
        ObservableCollection<Datos_Model> lista = new();

        public string Titulo { get => titulo; set => SetProperty(ref titulo, value); }
        public bool IsOcupado { get => isOcupado; set => SetProperty(ref isOcupado, value); }
        public ObservableCollection<Datos_Model> Lista { get => lista; set => SetProperty(ref lista, value); }

        // Recibe el largo de la respuesta que esta en Globales.Fn_Trama.
        public int Lista_Leer
        {
            set
            {
                string Tit = Titulo;
                Lista = Datos_Model.Extrato_Leer(value, ref Tit);
                Titulo = Tit;
            }
        }
    }
}
