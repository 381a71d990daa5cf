using System;
using System.Windows;
using System.Windows.Documents;

namespace C3Updater;

public class App : System.Windows.Application
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.2.0")]
    public void InitializeComponent()
    {
        this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.STAThreadAttribute()]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.2.0")]
    public static void Main()
    {
        C3Updater.App app = new C3Updater.App();
        app.InitializeComponent();
        app.Run();
    }
}
