/*
 * Builds SVG tick marks and numeric tick labels for the edges of a colormap image as lazily
 * generated XElement sequences. Each sequence reads its tick count and value range from the
 * BitmapBox owner when enumerated and spaces the ticks evenly across the given rectangle, so each
 * enumeration builds new elements. Element names use the SVG namespace, and attribute names use
 * the separate namespace the caller supplies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Eto.Drawing;
using EoS;

namespace Plotting;

/// <summary>
/// カラーマップ画像の軸の目盛りをSVG要素として生成する。
/// </summary>
internal static class SvgAxes
{
    /// <summary>
    /// X軸の目盛り線と目盛り値。
    /// </summary>
    internal sealed class XTickSequence : IEnumerable<XElement>
    {
        /// <summary>
        /// Read on each enumeration for the tick count (iu) and the range endpoints (p0, p1).
        /// </summary>
        public readonly BitmapBox Owner;
        public readonly XNamespace SvgNamespace;
        /// <summary>
        /// Prefixed to every attribute name and kept apart from SvgNamespace, so attributes can
        /// stay unqualified while the elements sit in the SVG namespace.
        /// </summary>
        public readonly XNamespace PlainNamespace;
        public readonly Rectangle Rect;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public XTickSequence(BitmapBox owner, XNamespace svgNamespace, XNamespace plainNamespace, Rectangle rect)
        {
            Owner = owner;
            SvgNamespace = svgNamespace;
            PlainNamespace = plainNamespace;
            Rect = rect;
        }

        /// <inheritdoc/>
        public IEnumerator<XElement> GetEnumerator()
        {
            // Runs iu times, from the left edge to the right edge inclusive, and needs iu of at
            // least two because the spacing divides by iu - 1.
            for (var i = 0; i <= Owner.iu - 1; i++)
            {
                // Multiplying before the integer division keeps rounding from building up: with
                // Left 10, Width 101 and iu 5, x is 10, 35, 60, 85 and 110.
                var x = Rect.Left + i * (Rect.Width - 1) / (Owner.iu - 1);

                // X軸線（下辺）
                yield return new XElement(
                    SvgNamespace + "g",
                    new XElement(
                        SvgNamespace + "line",
                        new XAttribute(PlainNamespace + "x1", x),
                        new XAttribute(PlainNamespace + "y1", Rect.Bottom - 3),
                        new XAttribute(PlainNamespace + "x2", x),
                        new XAttribute(PlainNamespace + "y2", Rect.Bottom + 3),
                        new XAttribute(PlainNamespace + "stroke", "black")));

                // X軸線（上辺）とX軸値
                var digits = Owner.p1 - Owner.p0 > 1e9 ? 0 : 2;
                // The label is the evenly spaced point between p0 and p1, divided by 1e9; a span
                // over 1e9 gives labels with no decimals, otherwise two. For example, p0 0, p1 5e9
                // and iu 6 give the labels 0 through 5.
                var value = (Owner.p0 + i * (Owner.p1 - Owner.p0) / (Owner.iu - 1)) / 1e9;
                // The label belongs to the top-edge group but is drawn below the bottom edge and
                // centred on the tick; invariant culture keeps the decimal separator a period in
                // any locale.
                yield return new XElement(
                    SvgNamespace + "g",
                    new XElement(
                        SvgNamespace + "line",
                        new XAttribute(PlainNamespace + "x1", x),
                        new XAttribute(PlainNamespace + "y1", Rect.Top - 3),
                        new XAttribute(PlainNamespace + "x2", x),
                        new XAttribute(PlainNamespace + "y2", Rect.Top + 3),
                        new XAttribute(PlainNamespace + "stroke", "black")),
                    new XElement(
                        SvgNamespace + "text",
                        new XAttribute(PlainNamespace + "x", x),
                        new XAttribute(PlainNamespace + "y", Rect.Bottom + 5),
                        new XAttribute(PlainNamespace + "text-anchor", "middle"),
                        new XAttribute(PlainNamespace + "dy", 10),
                        value.ToString("F" + digits, CultureInfo.InvariantCulture)));
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Y軸の目盛り線と目盛り値。
    /// </summary>
    internal sealed class YTickSequence : IEnumerable<XElement>
    {
        public readonly BitmapBox Owner;
        public readonly XNamespace SvgNamespace;
        public readonly XNamespace PlainNamespace;
        public readonly Rectangle Rect;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public YTickSequence(BitmapBox owner, XNamespace svgNamespace, XNamespace plainNamespace, Rectangle rect)
        {
            Owner = owner;
            SvgNamespace = svgNamespace;
            PlainNamespace = plainNamespace;
            Rect = rect;
        }

        /// <inheritdoc/>
        public IEnumerator<XElement> GetEnumerator()
        {
            for (var i = 0; i <= Owner.iv - 1; i++)
            {
                // y shrinks as i grows, so the first tick, for T0, sits at the bottom: with Bottom
                // 200, Height 101 and iv 3, y is 200, 150 and 100.
                var y = Rect.Bottom - i * (Rect.Height - 1) / (Owner.iv - 1);

                // Y軸線（左辺）
                yield return new XElement(
                    SvgNamespace + "g",
                    new XElement(
                        SvgNamespace + "line",
                        new XAttribute(PlainNamespace + "x1", Rect.Left - 3),
                        new XAttribute(PlainNamespace + "y1", y),
                        new XAttribute(PlainNamespace + "x2", Rect.Left + 3),
                        new XAttribute(PlainNamespace + "y2", y),
                        new XAttribute(PlainNamespace + "stroke", "black")));

                // Y軸線（右辺）とY軸値
                var digits = Owner.T1 - Owner.T0 > 1d ? 0 : 2;
                // Works like the X axis but with a divisor of 1, so labels drop their decimals
                // once the span exceeds 1. For example, T0 300, T1 600 and iv 4 give 300, 400, 500
                // and 600.
                var value = (Owner.T0 + i * (Owner.T1 - Owner.T0) / (Owner.iv - 1)) / 1d;
                // The label is right-aligned 5 units left of the left edge, with dy 5 moving it
                // down toward the tick, even though the group holds the right-edge tick.
                yield return new XElement(
                    SvgNamespace + "g",
                    new XElement(
                        SvgNamespace + "line",
                        new XAttribute(PlainNamespace + "x1", Rect.Right - 3),
                        new XAttribute(PlainNamespace + "y1", y),
                        new XAttribute(PlainNamespace + "x2", Rect.Right + 3),
                        new XAttribute(PlainNamespace + "y2", y),
                        new XAttribute(PlainNamespace + "stroke", "black")),
                    new XElement(
                        SvgNamespace + "text",
                        new XAttribute(PlainNamespace + "x", Rect.Left - 5),
                        new XAttribute(PlainNamespace + "y", y),
                        new XAttribute(PlainNamespace + "text-anchor", "end"),
                        new XAttribute(PlainNamespace + "dy", 5),
                        value.ToString("F" + digits, CultureInfo.InvariantCulture)));
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
