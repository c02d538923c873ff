// A stand-in Eto platform for the tests and the example: no Eto platform package (Gtk, Wpf,
// Mac, Windows) is served here. It registers only the Graphics, Font and SolidBrush handlers
// that drawing text reaches; every other handler call throws NotSupportedException. DrawText
// calls are recorded rather than drawn, and MeasureString gives a width of the font's size per
// character and a height of the font's size.
using System;
using System.Collections.Generic;
using Eto;
using Eto.Drawing;

namespace EtoStub;

public sealed class StubPlatform : Platform
{
    /// <summary>Each DrawText call on a Graphics of this platform, in order.</summary>
    public readonly List<(string Text, float X, float Y)> Drawn = new();

    public StubPlatform()
    {
        Add<Graphics.IHandler>(() => new GraphicsHandler(this));
        Add<Font.IHandler>(() => new FontHandler());
        Add<SolidBrush.IHandler>(() => new SolidBrushHandler());
    }

    public override string ID => "stub";

    /// <summary>A Graphics whose DrawText calls go to Drawn.</summary>
    public Graphics CreateGraphics() => new Graphics(Create<Graphics.IHandler>());

    static SizeF Measure(Font font, string text) => new SizeF(text.Length * font.Size, font.Size);

    sealed class GraphicsHandler : WidgetHandler<Graphics>, Graphics.IHandler
    {
        readonly StubPlatform platform;

        public GraphicsHandler(StubPlatform platform) => this.platform = platform;

        /// <summary>
        /// Font and brush are ignored and nothing is rendered, whereas Eto's platform handlers
        /// paint the text at that point.
        /// </summary>
        public void DrawText(Font font, Brush brush, float x, float y, string text) => platform.Drawn.Add((text, x, y));
        public SizeF MeasureString(Font font, string text) => Measure(font, text);

        public float PointsPerPixel => throw new NotSupportedException();
        public PixelOffsetMode PixelOffsetMode { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public bool AntiAlias { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ImageInterpolation ImageInterpolation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public bool IsRetained => throw new NotSupportedException();
        public IMatrix CurrentTransform => throw new NotSupportedException();
        public RectangleF ClipBounds => throw new NotSupportedException();
        public void CreateFromImage(Bitmap image) => throw new NotSupportedException();
        public void DrawLine(Pen pen, float startx, float starty, float endx, float endy) => throw new NotSupportedException();
        public void DrawLines(Pen pen, IEnumerable<PointF> points) => throw new NotSupportedException();
        public void DrawPolygon(Pen pen, IEnumerable<PointF> points) => throw new NotSupportedException();
        public void DrawRectangle(Pen pen, float x, float y, float width, float height) => throw new NotSupportedException();
        public void FillRectangle(Brush brush, float x, float y, float width, float height) => throw new NotSupportedException();
        public void FillEllipse(Brush brush, float x, float y, float width, float height) => throw new NotSupportedException();
        public void DrawEllipse(Pen pen, float x, float y, float width, float height) => throw new NotSupportedException();
        public void DrawArc(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle) => throw new NotSupportedException();
        public void FillPie(Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle) => throw new NotSupportedException();
        public void FillPath(Brush brush, IGraphicsPath path) => throw new NotSupportedException();
        public void DrawPath(Pen pen, IGraphicsPath path) => throw new NotSupportedException();
        public void DrawImage(Image image, float x, float y) => throw new NotSupportedException();
        public void DrawImage(Image image, float x, float y, float width, float height) => throw new NotSupportedException();
        public void DrawImage(Image image, RectangleF source, RectangleF destination) => throw new NotSupportedException();
        public void DrawText(FormattedText formattedText, PointF location) => throw new NotSupportedException();
        public void Flush() => throw new NotSupportedException();
        public void TranslateTransform(float offsetX, float offsetY) => throw new NotSupportedException();
        public void RotateTransform(float angle) => throw new NotSupportedException();
        public void ScaleTransform(float scaleX, float scaleY) => throw new NotSupportedException();
        public void MultiplyTransform(IMatrix matrix) => throw new NotSupportedException();
        public void SaveTransform() => throw new NotSupportedException();
        public void RestoreTransform() => throw new NotSupportedException();
        public void SetClip(RectangleF rectangle) => throw new NotSupportedException();
        public void SetClip(IGraphicsPath path) => throw new NotSupportedException();
        public void ResetClip() => throw new NotSupportedException();
        public void Clear(SolidBrush brush) => throw new NotSupportedException();
    }

    /// <summary>Only system fonts; a font made without a size gets 12.</summary>
    sealed class FontHandler : WidgetHandler<Font>, Font.IHandler
    {
        public float Size { get; private set; }

        /// <summary>
        /// Eto gives a system font made without a size the platform's default size for that font,
        /// but this stub always uses 12. The decoration argument is dropped, whereas Eto applies it
        /// to the font.
        /// </summary>
        public void Create(SystemFont systemFont, float? size, FontDecoration decoration) => Size = size ?? 12f;

        public void Create(FontFamily family, float size, FontStyle style, FontDecoration decoration) => throw new NotSupportedException();
        public void Create(FontTypeface typeface, float size, FontDecoration decoration) => throw new NotSupportedException();
        public float XHeight => throw new NotSupportedException();
        public float Ascent => throw new NotSupportedException();
        public float Descent => throw new NotSupportedException();
        public float LineHeight => throw new NotSupportedException();
        public float Leading => throw new NotSupportedException();
        public float Baseline => throw new NotSupportedException();
        public float UnderlinePosition => throw new NotSupportedException();
        public float UnderlineThickness => throw new NotSupportedException();
        public string FamilyName => throw new NotSupportedException();
        public FontStyle FontStyle => throw new NotSupportedException();
        public FontDecoration FontDecoration => throw new NotSupportedException();
        public FontFamily Family => throw new NotSupportedException();
        public FontTypeface Typeface => throw new NotSupportedException();
        public SizeF MeasureString(string text) => throw new NotSupportedException();
    }

    /// <summary>The brush's control object is its colour.</summary>
    sealed class SolidBrushHandler : SolidBrush.IHandler
    {
        /// <summary>
        /// Eto platforms create a native brush here. The stub keeps the bare Color as the control
        /// object, which GetColor casts back.
        /// </summary>
        public object Create(Color color) => color;
        public Color GetColor(SolidBrush widget) => (Color)widget.ControlObject;
        /// <summary>
        /// Eto's SolidBrush.Color setter changes the brush's colour, but here it throws, so a brush
        /// keeps the colour it was made with.
        /// </summary>
        public void SetColor(SolidBrush widget, Color color) => throw new NotSupportedException();
    }
}
