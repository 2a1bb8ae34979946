using SelfServiceApp.Datos_Model_V;

namespace SelfServiceApp.Pontos_CLS_V
{
    public class Pontos_CLS : Lista_CLS<Datos_Model>
    {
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
