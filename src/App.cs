/*
 * Each window the app creates gets a new AppShell as its root.
 */
namespace SelfServiceApp;

public class App : Application
{
    protected override Window CreateWindow(IActivationState activationState)
    {
        return new Window(new AppShell());
    }
}
