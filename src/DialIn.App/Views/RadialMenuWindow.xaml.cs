/*
 * Draws a ring of layer slices on a canvas, starting at the top and running clockwise, with the
 * selected layer enlarged and named in the centre. Show takes the layers and a starting index,
 * redraws, and fades the window in. UpdateSelection then receives rotation deltas and redraws only
 * when the selected slot changes. GetSelectedIndex reads the result, and Hide fades the window out
 * before hiding it. Each redraw clears the canvas and rebuilds every shape from the current
 * fields.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DialIn.Core.Profiles;
using DialIn.App.Helpers;

namespace DialIn.App.Views;

public partial class RadialMenuWindow : Window
{
    private Layer[] _layers = Array.Empty<Layer>();
    private int _selectedIndex;
    /// <summary>
    /// Index at Show time; the selection is always computed relative to this, not to the previous
    /// selection.
    /// </summary>
    private int _initialIndex;
    /// <summary>
    /// Sum of rotation degrees since Show, which resets it.
    /// </summary>
    private double _rotationAccumulator;
    private const double InnerRadius = 60;
    private const double OuterRadius = 160;
    private const double CenterX = 200;
    private const double CenterY = 200;

    public RadialMenuWindow()
    {
        InitializeComponent();
        CenterWindowOnScreen();
    }

    public void Show(Layer[] layers, int currentIndex, IntPtr foregroundHwnd = default)
    {
        _layers = layers;
        _selectedIndex = currentIndex;
        _initialIndex = currentIndex;
        _rotationAccumulator = 0;
        MenuCanvas.Children.Clear();
        DrawMenu();

        // 오버레이가 활성 창이 있는 모니터에 나타나도록 위치 설정
        if (foregroundHwnd != IntPtr.Zero)
            OverlayPositioner.CenterOnMonitorContaining(this, foregroundHwnd);
        else
            OverlayPositioner.CenterOnMonitor(this, 0);

        base.Show();

        // 페이드인 애니메이션
        var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(150));
        var storyboard = new Storyboard();
        storyboard.Children.Add(fadeIn);
        Storyboard.SetTargetProperty(fadeIn, new PropertyPath("Opacity"));
        storyboard.Begin(this);
    }

    public void UpdateSelection(double rotationDegrees)
    {
        _rotationAccumulator += rotationDegrees;
        int count = _layers.Length;
        // With no layers, the total still grows but no index is chosen.
        if (count == 0) return;

        // 누락 프레임을 흡수하도록 누적 방식으로 슬롯 수 계산
        int steps = (int)(_rotationAccumulator / 6.0);
        int newIndex = ((_initialIndex + steps) % count + count) % count;

        if (newIndex != _selectedIndex)
        {
            _selectedIndex = newIndex;
            MenuCanvas.Children.Clear();
            DrawMenu();
        }
    }

    public new void Hide()
    {
        var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(150));
        var storyboard = new Storyboard();
        storyboard.Children.Add(fadeOut);
        Storyboard.SetTargetProperty(fadeOut, new PropertyPath("Opacity"));
        // The window is hidden only once the 150 ms fade completes; until then it stays visible.
        storyboard.Completed += (_, _) => base.Hide();
        storyboard.Begin(this);
    }

    private void DrawMenu()
    {
        if (_layers.Length == 0) return;

        int count = _layers.Length;
        // Slices split the circle evenly: 4 layers give 90 degrees each, with slice i spanning
        // i*90 to (i+1)*90.
        double anglePerSlice = 360.0 / count;

        for (int i = 0; i < count; i++)
        {
            double startAngle = i * anglePerSlice;
            double endAngle = (i + 1) * anglePerSlice;

            var path = DrawSegment(i, startAngle, endAngle, _layers[i], i == _selectedIndex);
            MenuCanvas.Children.Add(path);
        }

        DrawCenter();
    }

    private Path DrawSegment(int index, double startAngle, double endAngle,
        Layer layer, bool isSelected)
    {
        // The selected slice reaches 160 instead of 150 and gets a white, thicker outline and a
        // more opaque fill.
        double outerRadius = isSelected ? OuterRadius : 150;
        double alpha = isSelected ? 0.6 : 0.3;
        double strokeThickness = isSelected ? 3 : 1;

        // Subtracting 90 degrees puts angle 0 at the top; because the screen's y axis points down,
        // increasing angles then run clockwise.
        double startRad = (startAngle - 90) * Math.PI / 180;
        double endRad = (endAngle - 90) * Math.PI / 180;

        double pInnerStartX = CenterX + InnerRadius * Math.Cos(startRad);
        double pInnerStartY = CenterY + InnerRadius * Math.Sin(startRad);
        double pOuterStartX = CenterX + outerRadius * Math.Cos(startRad);
        double pOuterStartY = CenterY + outerRadius * Math.Sin(startRad);
        double pOuterEndX = CenterX + outerRadius * Math.Cos(endRad);
        double pOuterEndY = CenterY + outerRadius * Math.Sin(endRad);
        double pInnerEndX = CenterX + InnerRadius * Math.Cos(endRad);
        double pInnerEndY = CenterY + InnerRadius * Math.Sin(endRad);

        // The outline runs from the inner start out to the outer arc, clockwise along it, back in,
        // then counter-clockwise along the inner arc to close the ring sector.
        var figure = new PathFigure { StartPoint = new Point(pInnerStartX, pInnerStartY), IsFilled = true };
        figure.Segments.Add(new LineSegment(new Point(pOuterStartX, pOuterStartY), isStroked: true));
        figure.Segments.Add(new ArcSegment(new Point(pOuterEndX, pOuterEndY),
            size: new Size(outerRadius, outerRadius), rotationAngle: 0,
            isLargeArc: endAngle - startAngle > 180,
            sweepDirection: SweepDirection.Clockwise, isStroked: true));
        figure.Segments.Add(new LineSegment(new Point(pInnerEndX, pInnerEndY), isStroked: true));
        figure.Segments.Add(new ArcSegment(new Point(pInnerStartX, pInnerStartY),
            size: new Size(InnerRadius, InnerRadius), rotationAngle: 0,
            isLargeArc: false, sweepDirection: SweepDirection.Counterclockwise, isStroked: true));

        var pathGeom = new PathGeometry { Figures = new PathFigureCollection { figure } };
        var fillColor = ParseColor(layer.Color ?? "#7C5CFC");
        // Alpha 0.6 gives a byte of 153; 0.3 gives 76 because the cast truncates 76.5.
        fillColor.A = (byte)(255 * alpha);

        var path = new Path
        {
            Data = pathGeom,
            Fill = new SolidColorBrush(fillColor),
            Stroke = isSelected ? new SolidColorBrush(Colors.White) : new SolidColorBrush(fillColor),
            StrokeThickness = strokeThickness,
        };

        // 모든 슬라이스에 레이어 이름 레이블 표시
        double midAngle = (startAngle + endAngle) / 2;
        double midRad = (midAngle - 90) * Math.PI / 180;
        // Labels sit 72% of the way across the band: 60 + 90 * 0.72 = 124.8 for a normal slice and
        // 132 for the selected one.
        double labelR = InnerRadius + (outerRadius - InnerRadius) * 0.72;
        double labelX = CenterX + labelR * Math.Cos(midRad);
        double labelY = CenterY + labelR * Math.Sin(midRad);

        var label = new TextBlock
        {
            Text = layer.Name,
            Foreground = new SolidColorBrush(Colors.White),
            FontSize = isSelected ? 13 : 11,
            FontWeight = isSelected ? FontWeights.Bold : FontWeights.SemiBold,
            TextAlignment = TextAlignment.Center,
            RenderTransformOrigin = new Point(0.5, 0.5),
        };

        // Measuring with unlimited space gives the text's natural size, so it can be centred on
        // the computed point before any layout pass.
        label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double labelW = label.DesiredSize.Width;
        double labelH = label.DesiredSize.Height;

        Canvas.SetLeft(label, labelX - labelW / 2);
        Canvas.SetTop(label, labelY - labelH / 2);

        // 레이블이 방사형으로 정렬되도록 회전 보정
        double rot = midAngle;
        // Slices whose midpoint lies in the lower half are turned another 180 degrees so the text
        // is not upside down: a midpoint of 135 gives 315.
        if (rot > 90 && rot < 270) rot += 180;
        label.RenderTransform = new RotateTransform(rot);

        // The label is added straight to the canvas, while the path is returned for DrawMenu to
        // add.
        MenuCanvas.Children.Add(label);

        return path;
    }

    private void DrawCenter()
    {
        var circle = new Ellipse
        {
            Width = 120,
            Height = 120,
            Fill = new SolidColorBrush(Color.FromArgb(100, 30, 30, 40)),
            Stroke = new SolidColorBrush(Colors.White),
            StrokeThickness = 1,
        };

        // The 120-unit circle is centred at (200, 200), matching InnerRadius 60, so it fills the
        // hole in the ring.
        Canvas.SetLeft(circle, CenterX - 60);
        Canvas.SetTop(circle, CenterY - 60);
        MenuCanvas.Children.Add(circle);

        // Reads the selected layer; DrawMenu calls this only when at least one layer exists.
        var label = new TextBlock
        {
            Text = _layers[_selectedIndex].Name,
            Foreground = new SolidColorBrush(Colors.White),
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
            Width = 120,
        };

        Canvas.SetLeft(label, CenterX - 60);
        Canvas.SetTop(label, CenterY - 30);
        MenuCanvas.Children.Add(label);

        // 선택 힌트
        var hint = new TextBlock
        {
            Text = "Release to select",
            Foreground = new SolidColorBrush(Color.FromArgb(180, 200, 200, 200)),
            FontSize = 10,
            TextAlignment = TextAlignment.Center,
            Width = 120,
        };

        Canvas.SetLeft(hint, CenterX - 60);
        Canvas.SetTop(hint, CenterY + 10);
        MenuCanvas.Children.Add(hint);
    }

    public int GetSelectedIndex() => _selectedIndex;

    private void CenterWindowOnScreen()
    {
        var workArea = SystemParameters.WorkArea;
        // Centres the window on the primary work area using its declared size; Show later moves it
        // to the chosen monitor.
        this.Left = (workArea.Width - this.Width) / 2;
        this.Top = (workArea.Height - this.Height) / 2;
    }

    private static Color ParseColor(string colorStr)
    {
        try
        {
            // Only #RRGGBB strings are parsed. Any other form, or invalid hex digits that make
            // Convert.ToByte throw, falls through to the same default used when a layer has no
            // colour.
            if (colorStr.StartsWith("#") && colorStr.Length == 7)
            {
                return Color.FromRgb(
                    Convert.ToByte(colorStr.Substring(1, 2), 16),
                    Convert.ToByte(colorStr.Substring(3, 2), 16),
                    Convert.ToByte(colorStr.Substring(5, 2), 16));
            }
        }
        catch { }
        return Color.FromRgb(0x7C, 0x5C, 0xFC);
    }
}
