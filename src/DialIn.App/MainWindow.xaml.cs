using System.ComponentModel;
using System.Windows;

namespace DialIn.App;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // The app lives on in the tray; OpenSettings shows this window again
        e.Cancel = true;
        Hide();
    }
}
