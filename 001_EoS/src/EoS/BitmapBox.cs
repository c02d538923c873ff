using System;
using System.Xml.Linq;
using Eto.Drawing;
using Plotting;

namespace EoS;

/// <summary>
/// The pressure and temperature range a colour-map bitmap covers, and the number of ticks along
/// each axis.
/// </summary>
public class BitmapBox
{
    /// <summary>Pressure range along x, in Pa.</summary>
    public double p0;
    public double p1;

    /// <summary>Temperature range along y, bottom to top.</summary>
    public double T0;
    public double T1;

    /// <summary>Tick counts along x and y (each at least 2).</summary>
    public int iu;
    public int iv;

    /// <summary>
    /// An SVG document with a frame for rect and the axis ticks and labels around it. A margin of
    /// 50 on every side of rect leaves room for the labels, which sit left of and below rect.
    /// </summary>
    public XDocument ToSvg(Rectangle rect)
    {
        XNamespace svg = "http://www.w3.org/2000/svg";
        var plain = XNamespace.None;
        const int margin = 50;
        return new XDocument(
            new XElement(
                svg + "svg",
                new XAttribute(plain + "width", rect.Width + 2 * margin),
                new XAttribute(plain + "height", rect.Height + 2 * margin),
                new XAttribute(plain + "viewBox", FormattableString.Invariant($"{rect.Left - margin} {rect.Top - margin} {rect.Width + 2 * margin} {rect.Height + 2 * margin}")),
                new XElement(
                    svg + "rect",
                    new XAttribute(plain + "x", rect.Left),
                    new XAttribute(plain + "y", rect.Top),
                    new XAttribute(plain + "width", rect.Width),
                    new XAttribute(plain + "height", rect.Height),
                    new XAttribute(plain + "fill", "none"),
                    new XAttribute(plain + "stroke", "black")),
                new SvgAxes.XTickSequence(this, svg, plain, rect),
                new SvgAxes.YTickSequence(this, svg, plain, rect)));
    }
}
