/*
 * Entry point that starts the WPF application with MainWindow as its startup window.
 */
using System;
using System.Windows;

namespace C3Updater;

public class App : System.Windows.Application
{
    public void InitializeComponent()
    {
        this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
    }

    [STAThread]
    public static void Main()
    {
        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
