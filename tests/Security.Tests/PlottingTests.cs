/*
 * Tests BitmapBox.ToSvg, which draws a pressure and temperature frame as SVG, and the text
 * alignment helpers on Eto graphics. Eto is initialised once with StubPlatform, whose Drawn list
 * records each text draw. The SVG tests find x labels by text-anchor middle and y labels by end,
 * then check tick positions, label text, precision and culture-independent number formatting.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Eto;
using Eto.Drawing;
using EoS;
using EtoStub;
using Xunit;

namespace Security.Tests;

public class PlottingTests
{
    static readonly XNamespace Svg = "http://www.w3.org/2000/svg";
    /// <summary>
    /// Static initialisation runs Start before any test uses Platform, so Eto is initialised once
    /// for the class.
    /// </summary>
    static readonly StubPlatform Platform = Start();

    static StubPlatform Start()
    {
        var platform = new StubPlatform();
        Eto.Platform.Initialize(platform);
        return platform;
    }

    static XElement[] Texts(XDocument doc) => doc.Descendants(Svg + "text").ToArray();

    [Theory]
    [InlineData(1e9, new[] { "0.00", "0.25", "0.50", "0.75", "1.00" })]
    [InlineData(8e9, new[] { "0", "2", "4", "6", "8" })]
    public void ToSvgPutsFiveXTicksAcrossTheRectAndLabelsThemInGPa(double p1, string[] labels)
    {
        // In these tests iu and iv match the tick counts: five x labels for iu = 5 and three y
        // labels for iv = 3.
        var box = new BitmapBox { p0 = 0, p1 = p1, T0 = 300, T1 = 2000, iu = 5, iv = 3 };
        var rect = new Rectangle(60, 20, 401, 201);
        var doc = box.ToSvg(rect);

        Assert.Equal(Svg + "svg", doc.Root.Name);
        // Only elements sit in the SVG namespace, and no attribute may carry one.
        Assert.All(doc.Descendants().Attributes(), a => Assert.Equal(XNamespace.None, a.Name.Namespace));
        var frame = Assert.Single(doc.Root.Elements(Svg + "rect"));
        Assert.Equal(new[] { "60", "20", "401", "201" }, new[] { "x", "y", "width", "height" }.Select(n => (string)frame.Attribute(n)));

        var xLabels = Texts(doc).Where(t => (string)t.Attribute("text-anchor") == "middle").ToArray();
        // Five ticks across a 401-wide rect fall 100 apart, the last at width − 1. Pressures of
        // 1e9 and 8e9 are labelled 0 to 1 and 0 to 8 GPa, with two decimals only for the smaller
        // span.
        Assert.Equal(new[] { 0, 100, 200, 300, 400 }, xLabels.Select(t => (int)t.Attribute("x") - rect.Left));
        Assert.All(xLabels, t => Assert.True((int)t.Attribute("y") > rect.Bottom));
        Assert.Equal(labels, xLabels.Select(t => t.Value));
    }

    [Fact]
    public void ToSvgLabelsYTicksFromTheBottomUpAtTheRectsLeft()
    {
        var box = new BitmapBox { p0 = 0, p1 = 1e10, T0 = 300, T1 = 2000, iu = 5, iv = 3 };
        var rect = new Rectangle(60, 20, 401, 201);
        var yLabels = Texts(box.ToSvg(rect)).Where(t => (string)t.Attribute("text-anchor") == "end").ToArray();

        Assert.Equal(new[] { rect.Bottom, rect.Bottom - 100, rect.Bottom - 200 }, yLabels.Select(t => (int)t.Attribute("y")));
        Assert.All(yLabels, t => Assert.True((int)t.Attribute("x") < rect.Left));
        // Temperatures from 300 to 2000 over three ticks give 300, 1150 and 2000, from the bottom
        // edge upward.
        Assert.Equal(new[] { "300", "1150", "2000" }, yLabels.Select(t => t.Value));
    }

    [Fact]
    public void ToSvgUsesTwoDecimalsForATemperatureRangeOfOne()
    {
        var box = new BitmapBox { p0 = 0, p1 = 1e10, T0 = 300, T1 = 301, iu = 2, iv = 2 };
        var yLabels = Texts(box.ToSvg(new Rectangle(60, 20, 100, 100))).Where(t => (string)t.Attribute("text-anchor") == "end");

        // A temperature span of 1 is labelled with two decimals.
        Assert.Equal(new[] { "300.00", "301.00" }, yLabels.Select(t => t.Value));
    }

    [Fact]
    public void ToSvgWritesTheViewBoxWithPlainMinusSignsInAnyCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // sv-SE's negative sign is not the ASCII '-', so any culture-dependent formatting in ToSvg
        // would alter the viewBox.
        CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
        try
        {
            var box = new BitmapBox { p0 = 0, p1 = 1e10, T0 = 300, T1 = 2000, iu = 2, iv = 2 };
            // The viewBox pads the 400×300 rect by 50 on every side, giving origin −50 and size
            // 500 by 400.
            Assert.Equal("-50 -50 500 400", (string)box.ToSvg(new Rectangle(0, 0, 400, 300)).Root.Attribute("viewBox"));
        }
        finally
        {
            // The culture is restored in finally so the change cannot leak into other tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AlignedTextPlacesTheAnchorAgainstTheMeasuredSize()
    {
        var graphics = Platform.CreateGraphics();
        var font = new Font(SystemFont.Default, 10);
        var brush = new SolidBrush(Colors.Black);

        // The stand-in measures "abcd" at 10 points as 40 wide and 10 high.
        graphics.DrawCenteredText(font, brush, 100, 50, "abcd");
        graphics.DrawRightMiddleText(font, brush, 100, 50, "abcd");

        var drawn = Platform.Drawn.Skip(Platform.Drawn.Count - 2).ToArray();
        // Centred text moves left by half of the 40 width to x 80 and keeps y. Right-middle text
        // moves left by the full width to 60 and up by half of the 10 height to 45.
        Assert.Equal(("abcd", 80f, 50f), drawn[0]);
        Assert.Equal(("abcd", 60f, 45f), drawn[1]);
    }
}
