using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SelfServiceApp.Datos_Model_N;

namespace SelfServiceApp.Notificaciones_CLS_V
{
    public class Notificaciones_CLS : ObservableObject
    {
        string titulo = "Mensagens";
        bool isOcupado;
        ObservableCollection<Notificaciones_Model> lista = new();

        public string Titulo { get => titulo; set => SetProperty(ref titulo, value); }
        public bool IsOcupado { get => isOcupado; set => SetProperty(ref isOcupado, value); }
        public ObservableCollection<Notificaciones_Model> Lista { get => lista; set => SetProperty(ref lista, value); }

        // Rearma la lista con Globales.Mensajes, el mas nuevo primero.
        public int Lista_Leer
        {
            set
            {
                var Nueva = new ObservableCollection<Notificaciones_Model>();
                for (int i = Globales.To_Mensajes - 1; i >= 0; i--)
                    Nueva.Add(new Notificaciones_Model(Globales.Mensajes[i]));
                Lista = Nueva;
            }
        }
    }
}
