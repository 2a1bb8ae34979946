/*
 * Source for the messages page, rebuilt from Globales.Mensajes each time Lista_Leer is written.
 */
using System.Collections.ObjectModel;
using SelfServiceApp.Datos_Model_V;
using SelfServiceApp.Datos_Model_N;

namespace SelfServiceApp.Notificaciones_CLS_V
{
    public class Notificaciones_CLS : Lista_CLS<Notificaciones_Model>
    {
        public Notificaciones_CLS()
        {
            Titulo = "Mensagens";
        }

        // Rearma la lista con Globales.Mensajes, el mas nuevo primero.
        public int Lista_Leer
        {
            set
            {
                var Nueva = new ObservableCollection<Notificaciones_Model>();
                // The written value is ignored. With To_Mensajes 3, entries are added in the order
                // 2, 1, 0; with 0, the list is empty.
                for (int i = Globales.To_Mensajes - 1; i >= 0; i--)
                    Nueva.Add(new Notificaciones_Model(Globales.Mensajes[i]));
                Lista = Nueva;
            }
        }
    }
}
