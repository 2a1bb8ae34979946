/*
 * Builds the MAUI app with App as root, the camera view turned on, two fonts under short aliases
 * and a notification service, then returns it.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls.Hosting;
using Camera.MAUI;

namespace SelfServiceApp;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder(true);
		builder
			.UseMauiApp<App>().UseMauiCameraView()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
			});
        // As a singleton, every request for INotificationService gets the same NotificationService
        // instance.
        builder.Services.AddSingleton<INotificationService, NotificationService>();
		return builder.Build();
	}
}
