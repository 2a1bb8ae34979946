/*
 * Inherits Extrato_CLS unchanged and reads the same statement layout.
 */
using SelfServiceApp.Datos_Model_V;

namespace SelfServiceApp.Saldo_CLS_V
{
    public class Saldo_CLS : Extrato_CLS
    {
    }
}
