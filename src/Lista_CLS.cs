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
}
