/*
 * Turns fueling state kept in Globales into bindable strings. The constructor starts a background
 * loop that copies the busy flag, queue position, info text and amount every 500 ms. The loop
 * checks Globales.Abastecer_Is_Load before each pass. If that flag is false when the view model is
 * built, the properties are never updated, and clearing it later stops the loop within one pass.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelfServiceApp.ViewModel
{
    // Sigue en Globales la fila y el abastecimiento mientras Abastecer esta abierta.
    public class Abastecer_ViewModel : ObservableObject
    {
        bool isBusy;
        string adelante_En_Fila = "";
        string abastecer_Info = "";
        string total_Valor = "";
        string total_Litros = "";

        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }
        public string Adelante_En_Fila { get => adelante_En_Fila; set => SetProperty(ref adelante_En_Fila, value); }
        public string Abastecer_Info { get => abastecer_Info; set => SetProperty(ref abastecer_Info, value); }
        public string Total_Valor { get => total_Valor; set => SetProperty(ref total_Valor, value); }
        public string Total_Litros { get => total_Litros; set => SetProperty(ref total_Litros, value); }

        public Abastecer_ViewModel()
        {
            Task.Run(async () =>
            {
                while (Globales.Abastecer_Is_Load)
                {
                    IsBusy = Globales.Abastecer_Abasteciendo;
                    Adelante_En_Fila = "Na frente na fila: " + Globales.Adelante_En_Fila;
                    Abastecer_Info = Globales.Abastecer_Info;
                    Total_Valor = "Abastecido R$" + Globales.Abastecer_Abastecido.ToString("0.00");
                    // Liters are the amount divided by the price per liter, e.g. 50.00 at 5.00
                    // gives 10.00; a price of zero or less shows 0 instead.
                    double Litros = Globales.Abastecer_Price > 0 ? Globales.Abastecer_Abastecido / Globales.Abastecer_Price : 0;
                    Total_Litros = "Litros " + Litros.ToString("0.00");
                    await Task.Delay(500);
                }
            });
        }
    }
}
