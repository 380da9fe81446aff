/*
 * Holds state flags bound by the UI and exposes commands that flip them, bring the main window
 * forward or end the application. The toolkit attributes generate the public properties with
 * change notification and the matching ...Command properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows;

namespace DialIn.App.ViewModels;

public partial class MainViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private string _activeProfileName = "Default";

    [ObservableProperty]
    private string _activeLayerName = "Default";

    [ObservableProperty]
    private bool _isSafeModeActive;

    [ObservableProperty]
    private bool _isStickyModeActive;

    [ObservableProperty]
    private bool _isAutoSwitchEnabled = true;

    public MainViewModel()
    {
    }

    [RelayCommand]
    private void OpenSettings()
    {
        // Acts only when the application's main window is a MainWindow; setting the state to
        // Normal un-minimizes it before it is activated.
        if (Application.Current.MainWindow is MainWindow main)
        {
            main.Show();
            main.WindowState = WindowState.Normal;
            main.Activate();
        }
    }

    [RelayCommand]
    private void ToggleSafeMode()
    {
        IsSafeModeActive = !IsSafeModeActive;
    }

    [RelayCommand]
    private void ToggleStickyMode()
    {
        IsStickyModeActive = !IsStickyModeActive;
    }

    [RelayCommand]
    private void ToggleAutoSwitch()
    {
        IsAutoSwitchEnabled = !IsAutoSwitchEnabled;
    }

    [RelayCommand]
    private void QuitApplication()
    {
        Application.Current.Shutdown();
    }
}
