/*
 * Label and icon of the messages tab, changed by two sources once RegisterNotificationReceived
 * runs. A push notification sets Globales.Nuevos_Mensajes and shows the new-messages label and
 * icon. A NotificationReceivedMessage clears that flag, restores the plain icon and takes its
 * Value as the label.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.FirebasePushNotification;

namespace SelfServiceApp.ViewModel_Iconos
{
    // Texto e icono de la pestaña de mensajes.
    public class Iconos_ViewModel : ObservableObject
    {
        string texto_Mensajes = "Mensagens";
        string icono_Mensajes = "mensagens.png";

        public string Texto_Mensajes { get => texto_Mensajes; set => SetProperty(ref texto_Mensajes, value); }
        public string Icono_Mensajes { get => icono_Mensajes; set => SetProperty(ref icono_Mensajes, value); }

        public void RegisterNotificationReceived()
        {
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                Globales.Nuevos_Mensajes = true;
                Texto_Mensajes = "Novas Mensagens";
                Icono_Mensajes = "mensagens_nova.png";
            };
            // The messenger holds this view model weakly, so this registration alone does not keep
            // it alive.
            WeakReferenceMessenger.Default.Register<Notificaciones.NotificationReceivedMessage>(this, (r, m) =>
            {
                Globales.Nuevos_Mensajes = false;
                Texto_Mensajes = m.Value;
                Icono_Mensajes = "mensagens.png";
            });
        }
    }
}
