/*
 * Adds nothing and reads the same statement layout as Extrato_CLS.
 */
using SelfServiceApp.Datos_Model_V;

namespace SelfServiceApp.Pontos_CLS_V
{
    public class Pontos_CLS : Extrato_CLS
    {
    }
}
