using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DialIn.App.Services;
using DialIn.App.ViewModels;
using DialIn.App.Views;
using DialIn.Core.Devices;
using DialIn.Core.Haptics;
using DialIn.Core.Profiles;
using DialIn.Core.Settings;
using H.NotifyIcon;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace DialIn.App;

public partial class App : Application
{
    private const string HubUrl = "http://localhost:5210";

    private readonly DispatcherTimer _holdTimer = new();
    private WebApplication? _server;
    private TaskbarIcon? _trayIcon;
    private IHubContext<DialInHub> _hub = null!;
    private SettingsManager _settings = null!;
    private ProfileManager _profiles = null!;
    private MainViewModel _viewModel = null!;
    private RadialMenuWindow _radialMenu = null!;
    private bool _radialMenuShown;

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        Log.Initialize();
        DispatcherUnhandledException += (_, args) => Log.Fatal("Unhandled UI exception", args.Exception);
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            Log.Fatal("Unhandled exception", args.ExceptionObject as Exception);

        var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DialIn");
        _settings = new SettingsManager(Path.Combine(dataDir, "settings.json"));
        _settings.Current.StartWithWindows = StartupManager.IsStartupEnabled();
        _profiles = new ProfileManager(Path.Combine(dataDir, "profiles"));
        var dial = new DialDevice();
        DialInHub.SetServices(_profiles, new HapticEngine(dial), _settings);

        _server = await HubServer.StartAsync(HubUrl);
        _hub = _server.Services.GetRequiredService<IHubContext<DialInHub>>();
        Log.Info($"Hub listening on {HubUrl}/hub");

        _viewModel = new MainViewModel();
        ApplySettings(_settings.Current);
        ShowActiveProfile();
        _settings.Changed += s => Dispatcher.Invoke(() => ApplySettings(s));
        _profiles.ActiveChanged += () => Dispatcher.Invoke(ShowActiveProfile);
        _viewModel.PropertyChanged += (_, args) =>
        {
            switch (args.PropertyName)
            {
                case nameof(MainViewModel.IsSafeModeActive):
                    _settings.Update(s => s.SafeMode = _viewModel.IsSafeModeActive);
                    break;
                case nameof(MainViewModel.IsStickyModeActive):
                    _settings.Update(s => s.StickyMode = _viewModel.IsStickyModeActive);
                    break;
                case nameof(MainViewModel.IsAutoSwitchEnabled):
                    _settings.Update(s => s.AutoSwitch = _viewModel.IsAutoSwitchEnabled);
                    break;
            }
        };

        _trayIcon = new TaskbarIcon
        {
            Icon = TrayIconGenerator.CreateDialIcon(),
            ToolTipText = "Dial In",
            DataContext = _viewModel,
            ContextMenu = (ContextMenu)FindResource("TrayMenu"),
        };
        _trayIcon.ForceCreate(enablesEfficiencyMode: false);

        MainWindow = new MainWindow { DataContext = _viewModel };
        if (!e.Args.Contains("--minimized"))
            MainWindow.Show();

        _radialMenu = new RadialMenuWindow();
        _holdTimer.Tick += (_, _) =>
        {
            _holdTimer.Stop();
            _radialMenuShown = true;
            _radialMenu.Show(_profiles.ActiveProfile.Layers.ToArray(), _profiles.ActiveLayerIndex, GetForegroundWindow());
        };

        // Dial events arrive off the UI thread
        dial.ConnectionChanged += connected => Dispatcher.Invoke(() =>
        {
            _viewModel.IsConnected = connected;
            _ = DialInHub.BroadcastConnectionState(_hub, connected);
        });
        dial.Rotated += degrees => Dispatcher.Invoke(() =>
        {
            _ = DialInHub.BroadcastDialEvent(_hub, new { type = "rotate", degrees });
            if (_radialMenuShown)
                _radialMenu.UpdateSelection(degrees);
        });
        dial.ButtonDown += () => Dispatcher.Invoke(() =>
        {
            _ = DialInHub.BroadcastDialEvent(_hub, new { type = "buttonDown" });
            _holdTimer.Interval = TimeSpan.FromMilliseconds(_settings.Current.HoldThresholdMs);
            _holdTimer.Start();
        });
        dial.ButtonUp += () => Dispatcher.Invoke(() =>
        {
            _ = DialInHub.BroadcastDialEvent(_hub, new { type = "buttonUp" });
            _holdTimer.Stop();
            if (!_radialMenuShown) return;
            _radialMenuShown = false;
            _profiles.SwitchLayer(_radialMenu.GetSelectedIndex());
            _radialMenu.Hide();
        });
    }

    private void ApplySettings(AppSettings settings)
    {
        _viewModel.IsSafeModeActive = settings.SafeMode;
        _viewModel.IsStickyModeActive = settings.StickyMode;
        _viewModel.IsAutoSwitchEnabled = settings.AutoSwitch;
        if (settings.StartWithWindows != StartupManager.IsStartupEnabled())
            StartupManager.SetStartupEnabled(settings.StartWithWindows);
    }

    private void ShowActiveProfile()
    {
        _viewModel.ActiveProfileName = _profiles.ActiveProfile.Name;
        _viewModel.ActiveLayerName = _profiles.ActiveProfile.Layers.ElementAtOrDefault(_profiles.ActiveLayerIndex)?.Name ?? "";
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_server != null)
            Task.Run(() => _server.StopAsync()).Wait();
        _trayIcon?.Dispose();
        Log.Shutdown();
        base.OnExit(e);
    }
}
