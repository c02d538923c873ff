/*
 * Extension methods on Eto Graphics that measure the string first and subtract part of its size
 * from the anchor, so text is placed by its top-centre or right-middle point instead of its
 * top-left.
 */
using Eto.Drawing;

namespace EoS;

public static class AlignedTextGraphics
{
    /// <summary>
    /// xを文字列の水平中心、yを文字列の上端として描画する。
    /// </summary>
    /// <remarks>
    /// 通常のGraphicsのように文字列の左上がxになるのではなく、xを文字列のセンター位置にする。
    /// </remarks>
    public static void DrawCenteredText(this Graphics graphics, Font font, Brush brush, float x, float y, string text)
    {
        var size = graphics.MeasureString(font, text);
        graphics.DrawText(font, brush, x - size.Width / 2f, y, text);
    }

    /// <summary>
    /// xを文字列の右端、yを文字列の垂直中心として描画する。
    /// </summary>
    /// <remarks>
    /// 通常のGraphicsのように文字列の左上が&lt;x, y&gt;になるのではなく、文字列の右辺の中央を&lt;x, y&gt;にする。
    /// </remarks>
    public static void DrawRightMiddleText(this Graphics graphics, Font font, Brush brush, float x, float y, string text)
    {
        var size = graphics.MeasureString(font, text);
        // For example, text measuring 40 by 12 anchored at (100, 50) is drawn from (60, 44).
        graphics.DrawText(font, brush, x - size.Width, y - size.Height / 2f, text);
    }
}
