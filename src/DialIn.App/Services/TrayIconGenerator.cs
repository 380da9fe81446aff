using System.Drawing;
using System.Drawing.Drawing2D;

namespace DialIn.App.Services;

/// <summary>
/// Generates a simple dial icon for the system tray at runtime.
/// </summary>
public static class TrayIconGenerator
{
    public static Icon CreateDialIcon()
    {
        // Draws on a 32x32 canvas centred at (16,16).
        using var bmp = new Bitmap(32, 32);
        using var g = Graphics.FromImage(bmp);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Color.Transparent);

        // Outer ring (silver/chrome)
        float cx = 16, cy = 16;
        float outerR = 14;
        float innerR = 10;

        // Draw the dial body
        using var bodyBrush = new SolidBrush(Color.FromArgb(220, 180, 180, 190));
        // The outer radius of 14 gives a bounding box from 2 to 30, leaving a 2 px margin.
        g.FillEllipse(bodyBrush, cx - outerR, cy - outerR, outerR * 2, outerR * 2);

        // Inner circle (darker center)
        using var centerBrush = new SolidBrush(Color.FromArgb(240, 60, 60, 65));
        g.FillEllipse(centerBrush, cx - innerR, cy - innerR, innerR * 2, innerR * 2);

        // Indicator line (small purple marker at top)
        using var indicatorPen = new Pen(Color.FromArgb(255, 124, 92, 252), 2.5f);
        indicatorPen.StartCap = LineCap.Round;
        indicatorPen.EndCap = LineCap.Round;
        // Runs from y=8 (16-10+2) up to y=3 (16-14+1), so it sits on the ring between the two
        // circles.
        g.DrawLine(indicatorPen, cx, cy - innerR + 2, cx, cy - outerR + 1);

        // Ridge lines on outer edge
        using var ridgePen = new Pen(Color.FromArgb(100, 255, 255, 255), 0.8f);
        g.DrawEllipse(ridgePen, cx - outerR, cy - outerR, outerR * 2, outerR * 2);

        // Knurl marks (short lines on outer ring)
        using var knurlPen = new Pen(Color.FromArgb(80, 255, 255, 255), 0.6f);
        for (int i = 0; i < 12; i++)
        {
            // There are 12 marks 30 degrees apart. Because y uses -cos, angle 0 is at the top; i=3
            // gives 90 degrees, the rightmost mark, spanning x=29 to 31.
            double angle = i * 30 * Math.PI / 180;
            float x1 = cx + (float)Math.Sin(angle) * (outerR - 1);
            float y1 = cy - (float)Math.Cos(angle) * (outerR - 1);
            float x2 = cx + (float)Math.Sin(angle) * (outerR + 1);
            float y2 = cy - (float)Math.Cos(angle) * (outerR + 1);
            g.DrawLine(knurlPen, x1, y1, x2, y2);
        }

        // Convert bitmap to .ico via HICON conversion
        IntPtr hIcon = bmp.GetHicon();
        // GetHicon creates a separate handle, so disposing the bitmap afterwards leaves the icon
        // usable. The returned Icon does not own that handle.
        return Icon.FromHandle(hIcon);
    }
}
