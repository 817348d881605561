/*
 * A base control for frequency-response plots. It maps 20 Hz to 20 kHz on a log scale across the
 * width, maps BottomDb..TopDb down the height, and draws the grid. Derived graphs use the same
 * mapping through DrawCurve, DrawPoint and Near, and PolyDb gives the analog filter responses they
 * plot.
 */
using System;
using System.Drawing;
using System.Numerics;
using System.Windows.Forms;

namespace audio10a_sub
{
  /// <summary>
  /// 对数频率 (20..20k) 与 dB 坐标的曲线图底板：网格、坐标换算、拖点
  /// </summary>
  public class CGraph : UserControl
  {
    public const int MAX_FC = 20000, MIN_FC = 20;
    protected float TopDb = 15, BottomDb = -30;
    protected Pen GridPen = new Pen(Color.FromArgb(60, 60, 60));

    public CGraph()
    {
      DoubleBuffered = true;
      BackColor = Color.FromArgb(24, 24, 24);
      ResizeRedraw = true;
    }

    /// <summary>
    /// 20 Hz maps to x 0, 20 kHz maps to Width-1, and about 632 Hz, their geometric mean, maps to
    /// the middle.
    /// </summary>
    protected float X(double f) => (float)((Math.Log10(f) - Math.Log10(MIN_FC)) / (Math.Log10(MAX_FC) - Math.Log10(MIN_FC)) * (Width - 1));
    protected double Freq(float x) => Math.Pow(10, Math.Log10(MIN_FC) + x / Math.Max(1, Width - 1) * (Math.Log10(MAX_FC) - Math.Log10(MIN_FC)));
    /// <summary>
    /// dB is clamped to BottomDb..TopDb before mapping, so 15 dB is y 0 and -7.5 dB is the middle.
    /// </summary>
    protected float Y(double db) => (float)((TopDb - Math.Max(BottomDb, Math.Min(TopDb, db))) / (TopDb - BottomDb) * (Height - 1));
    protected double Db(float y) => TopDb - y / Math.Max(1, Height - 1) * (TopDb - BottomDb);

    /// <summary>
    /// 画出 db(f) 的曲线
    /// </summary>
    protected void DrawCurve(Graphics g, Pen pen, Func<double, double> db)
    {
      // One sample per pixel column, with at least two because DrawLines needs two points.
      var pts = new PointF[Math.Max(2, Width)];
      for (int x = 0; x < pts.Length; x++)
        pts[x] = new PointF(x, Y(db(Freq(x))));
      g.DrawLines(pen, pts);
    }

    protected void DrawPoint(Graphics g, Color c, double f, double db)
    {
      using (var b = new SolidBrush(c))
        g.FillEllipse(b, X(f) - 5, Y(db) - 5, 10, 10);
    }

    protected bool Near(MouseEventArgs e, double f, double db)
    {
      // The hit box is a square of ±8 pixels around the drawn point.
      return Math.Abs(e.X - X(f)) < 8 && Math.Abs(e.Y - Y(db)) < 8;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      foreach (int f in new[] { 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000 })
        e.Graphics.DrawLine(GridPen, X(f), 0, X(f), Height);
      for (float db = BottomDb; db <= TopDb; db += 5)
        e.Graphics.DrawLine(GridPen, 0, Y(db), Width, Y(db));
    }

    /// <summary>
    /// 多项式 a0/(a0 + a1 s + ... ) 在 s = jw 处的幅度 (dB)
    /// </summary>
    protected static double PolyDb(double[] a, double w)
    {
      Complex s = new Complex(0, w), p = Complex.Zero, k = Complex.One;
      foreach (double x in a)
      {
        p += x * k;
        k *= s;
      }
      // Example: a = {1, 1.4142, 1} at w = 1 gives p = 1.4142j and about -3 dB.
      return 20 * Math.Log10(a[0] / Math.Max(1e-12, p.Magnitude));
    }
  }
}
