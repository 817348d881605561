/*
 * Draws a crossover: each channel in DataDraws (three to start) has a high-pass, a low-pass and a
 * gain, plotted in its own colour with draggable points. XFilter looks up an analog prototype
 * polynomial by type code and evaluates it through PolyDb; XChannel adds both filters and its
 * gain. Dragging changes only that filter's Fc within its bounds, then raises HighChange for a
 * high-pass or LowChange for a low-pass with the channel's index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace audio10a_sub
{
  /// <summary>
  /// 分频图：每个通道的高通与低通响应，可拖动滤波点
  /// </summary>
  public class ClassXover : CGraph
  {
    public class XFilter
    {
      public int Fc { get; set; }
      public bool En { get; set; } = true;
      /// <summary>
      /// 2,3,4 = BW12/18/24; 7,8,9 = LR12/18/24; 13,14,15 = BS12/18/24
      /// </summary>
      public int Type { get; set; } = 2;
      public int LBound { get; set; } = MIN_FC;
      public int UBound { get; set; } = MAX_FC;
      public bool ShowPoint { get; set; } = true;
      public XFilter(int fc) { Fc = fc; }

      /// <summary>
      /// Coefficients in ascending powers of s, constant term first, as PolyDb expects.
      /// </summary>
      static readonly Dictionary<int, double[]> Poly = new Dictionary<int, double[]>
      {
        { 2, new[] { 1, 1.4142, 1 } },
        { 3, new[] { 1, 2, 2, 1.0 } },
        { 4, new[] { 1, 2.6131, 3.4142, 2.6131, 1 } },
        { 7, new[] { 1, 2, 1.0 } },
        { 8, new[] { 1, 3, 3, 1.0 } },
        { 9, new[] { 1, 2.8284, 4, 2.8284, 1 } },
        { 13, new[] { 3, 3, 1.0 } },
        { 14, new[] { 15, 15, 6, 1.0 } },
        { 15, new[] { 105, 105, 45, 10, 1.0 } },
      };

      /// <summary>
      /// 响应 (dB)；关着的滤波为 0
      /// </summary>
      public double Db(double f, bool hpf)
      {
        // A type code without an entry also gives 0 dB.
        if (!En || !Poly.TryGetValue(Type, out double[] a)) return 0;
        // The high-pass uses Fc/f, the low-to-high transform of the same prototype. At f = Fc,
        // type 7 gives p = 2j and about -6 dB, and type 2 gives about -3 dB.
        return PolyDb(a, hpf ? Fc / f : f / Fc);
      }
    }

    public class XChannel
    {
      public XFilter Lpf = new XFilter(MAX_FC);
      public XFilter Hpf = new XFilter(MIN_FC);
      public float Gain { get; set; }
      public bool Pol_ { get; set; }
      public bool Draw { get; set; } = true;
      /// <summary>
      /// Sum in dB of both filters and the flat Gain; Pol_ does not enter the magnitude.
      /// </summary>
      public double Db(double f) => Hpf.Db(f, true) + Lpf.Db(f, false) + Gain;
    }

    /// <summary>
    /// Low, Mid, High
    /// </summary>
    public List<XChannel> DataDraws = new List<XChannel> { new XChannel(), new XChannel(), new XChannel() };
    public bool AutoEnabled { get; }
    public event EventHandler HighChange, LowChange;

    Color[] colors = { Color.Red, Color.Lime, Color.DeepSkyBlue };
    /// <summary>
    /// Transparent until SetBrush is called, so no border shows by default.
    /// </summary>
    Pen framePen = Pens.Transparent;
    XChannel drag;
    bool dragHpf;

    public void ReDraw(bool hpf, bool lpf, int ch)
    {
      Invalidate();
    }

    public void SetBrush(Pen frame, Color low, Color mid, Color high)
    {
      framePen = frame;
      colors = new[] { low, mid, high };
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      e.Graphics.DrawRectangle(framePen, 0, 0, Width - 1, Height - 1);
      for (int i = 0; i < DataDraws.Count; i++)
      {
        var c = DataDraws[i];
        if (!c.Draw) continue;
        // Colours follow list position and wrap when there are more channels than colours.
        Color color = colors[i % colors.Length];
        using (var pen = new Pen(color, 2))
          DrawCurve(e.Graphics, pen, c.Db);
        foreach (var (f, hpf) in new[] { (c.Hpf, true), (c.Lpf, false) })
          if (f.ShowPoint && f.En)
            DrawPoint(e.Graphics, color, f.Fc, c.Db(f.Fc));
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      // Channels in list order, high-pass before low-pass; the first hit starts the drag.
      foreach (var c in DataDraws.Where(x => x.Draw))
        foreach (var (f, hpf) in new[] { (c.Hpf, true), (c.Lpf, false) })
          if (f.ShowPoint && f.En && Near(e, f.Fc, c.Db(f.Fc)))
          {
            drag = c;
            dragHpf = hpf;
            return;
          }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (drag == null || e.Button != MouseButtons.Left) return;
      var f = dragHpf ? drag.Hpf : drag.Lpf;
      // Clamped to this filter's own LBound..UBound and rounded to whole Hz.
      f.Fc = (int)Math.Round(Math.Max(f.LBound, Math.Min(f.UBound, Freq(e.X))));
      // Repaint, then report the channel's index in DataDraws as the sender.
      Invalidate();
      (dragHpf ? HighChange : LowChange)?.Invoke(DataDraws.IndexOf(drag), EventArgs.Empty);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      // Releasing ends the drag; until a new hit, moves do nothing.
      drag = null;
    }
  }
}
