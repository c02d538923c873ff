using System;
using System.IO;
using Eto;
using Eto.Drawing;
using EoS;
using EtoStub;

internal static class PlottingExample
{
    internal static void Run()
    {
        // Axes of a 0 to 10 GPa, 300 to 2000 K colour map, written as SVG.
        var box = new BitmapBox { p0 = 0, p1 = 10e9, T0 = 300, T1 = 2000, iu = 6, iv = 5 };
        var path = Path.Combine(Path.GetTempPath(), "eos-axes.svg");
        box.ToSvg(new Rectangle(0, 0, 401, 301)).Save(path);
        Console.WriteLine($"SVG axes written to {path}");

        // One label of each alignment on the stand-in platform, which records where text lands.
        var platform = new StubPlatform();
        Platform.Initialize(platform);
        var graphics = platform.CreateGraphics();
        var font = new Font(SystemFont.Default, 10);
        var brush = new SolidBrush(Colors.Black);
        graphics.DrawCenteredText(font, brush, 200, 310, "P [GPa]");
        graphics.DrawRightMiddleText(font, brush, -30, 150, "T [K]");
        foreach (var (text, x, y) in platform.Drawn)
            Console.WriteLine($"\"{text}\" drawn with its top-left at ({x}, {y})");
    }
}
