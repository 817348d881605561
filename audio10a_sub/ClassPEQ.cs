/*
 * Plots up to six parametric bands and their sum, and lets the user drag each band's point. Each
 * Band computes its own response from its type, frequency, gain and Q. The control sums the first
 * ShowFilter bands, then draws each band curve, the total, and a point on the total at each band's
 * frequency. Mouse down picks a point; moves rewrite that band's frequency and, for PEQ, its gain,
 * and ValueChange reports the band index.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace audio10a_sub
{
  /// <summary>
  /// 参量均衡图：每段的 PEQ/LPF/HPF 响应与总和，可拖动每段的点
  /// </summary>
  public class ClassPEQ : CGraph
  {
    public class Band
    {
      public float Q { get; set; } = 1;
      public float G { get; set; }
      public ushort F { get; set; } = 1000;
      /// <summary>
      /// 0 PEQ, 1 LPF, 2 HPF
      /// </summary>
      public byte T { get; set; }
      public bool En { get; set; } = true;
      /// <summary>
      /// 每种类型最后用的 Q
      /// </summary>
      public float tQ_PEQ = 1, tQ_HL = 0.707f;

      /// <summary>
      /// RBJ 双二阶滤波在 48 kHz 的幅度响应 (dB)
      /// </summary>
      public double Db(double f)
      {
        if (!En) return 0;
        // The frequency is capped at fs/2.1, about 22.9 kHz, and Q is floored at 0.1, so alpha
        // stays finite.
        double fs = 48000, w0 = 2 * Math.PI * Math.Min(F, fs / 2.1) / fs, alpha = Math.Sin(w0) / (2 * Math.Max(0.1, Q)), cw = Math.Cos(w0);
        double A = Math.Pow(10, G / 40), b0, b1, b2, a0, a1, a2;
        // Peaking section with A = 10^(G/40). At f = F the gain is A squared, so G = 6 gives 6 dB
        // at the band's frequency.
        if (T == 0)
        {
          b0 = 1 + alpha * A; b1 = -2 * cw; b2 = 1 - alpha * A;
          a0 = 1 + alpha / A; a1 = -2 * cw; a2 = 1 - alpha / A;
        }
        else
        {
          // T 1 takes the low-pass numerator and any other non-zero T takes the high-pass one; b0
          // = b2 = |b1|/2 in both.
          b1 = T == 1 ? 1 - cw : -(1 + cw);
          b0 = b2 = Math.Abs(b1) / 2;
          a0 = 1 + alpha; a1 = -2 * cw; a2 = 1 - alpha;
        }
        // z is e^{-jw}, so h is the transfer function evaluated on the unit circle.
        var z = System.Numerics.Complex.FromPolarCoordinates(1, -2 * Math.PI * f / fs);
        var h = (b0 + b1 * z + b2 * z * z) / (a0 + a1 * z + a2 * z * z);
        return 20 * Math.Log10(Math.Max(1e-12, h.Magnitude));
      }
    }

    readonly Band[] bands = Enumerable.Range(0, 6).Select(i => new Band { F = new ushort[] { 200, 500, 1000, 2000, 5000, 10000 }[i] }).ToArray();
    /// <summary>
    /// The number of leading bands that are drawn, summed and hit-tested; it must stay within 0..6.
    /// </summary>
    public int ShowFilter { get; set; } = 6;
    public float MaxGain { get; set; } = 6;
    public float MinGain { get; set; } = -12;
    public event EventHandler ValueChange;
    int drag = -1;

    public Band this[int i] => bands[i];

    public bool AllBypass
    {
      set
      {
        foreach (var b in bands) b.En = value;
        Invalidate();
      }
    }

    public void SetValue(int i, float q, float gain, ushort fc, byte type)
    {
      SetValue(i, q, gain, fc, bands[i].En, type);
    }

    public void SetValue(int i, float q, float gain, ushort fc, bool en, byte type)
    {
      var b = bands[i];
      // High- and low-pass Q is clamped to 0.4..2, while PEQ Q is kept as given.
      b.Q = type > 0 ? Math.Max(0.4f, Math.Min(2, q)) : q;
      b.G = gain;
      b.F = fc;
      b.En = en;
      b.T = type;
      if (type == 0) b.tQ_PEQ = b.Q; else b.tQ_HL = b.Q;
    }

    /// <summary>
    /// Repaints everything; SetValue does not repaint, so call this after it to show the change.
    /// </summary>
    public void ReDraw(int[] idx)
    {
      Invalidate();
    }

    double Sum(double f) => bands.Take(ShowFilter).Sum(b => b.Db(f));

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      using (var pen = new Pen(Color.Gray))
        for (int i = 0; i < ShowFilter; i++)
          DrawCurve(e.Graphics, pen, bands[i].Db);
      using (var pen = new Pen(Color.Gold, 2))
        DrawCurve(e.Graphics, pen, Sum);
      for (int i = 0; i < ShowFilter; i++)
        DrawPoint(e.Graphics, bands[i].En ? Color.Orange : Color.DimGray, bands[i].F, Sum(bands[i].F));
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      // The lowest-index band within 8 pixels wins; -1 means no drag.
      drag = Enumerable.Range(0, ShowFilter).Where(i => Near(e, bands[i].F, Sum(bands[i].F))).DefaultIfEmpty(-1).First();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (drag < 0 || e.Button != MouseButtons.Left) return;
      var b = bands[drag];
      // Frequency comes from the pointer's x, clamped to 20..20000 and rounded to whole Hz.
      b.F = (ushort)Math.Round(Math.Max(MIN_FC, Math.Min(MAX_FC, Freq(e.X))));
      if (b.T == 0)
        b.G = (float)Math.Round(Math.Max(MinGain, Math.Min(MaxGain, Db(e.Y))), 1);
      Invalidate();
      // The sender is the band index as a boxed byte, not this control.
      ValueChange?.Invoke((byte)drag, EventArgs.Empty);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      drag = -1;
    }
  }

  public class filterData
  {
    public int Index { get; set; }
    public float Q { get; set; }
    public float Gain { get; set; }
    public ushort Fc { get; set; }
    public int Type { get; set; }
    public bool En { get; set; }
    public filterData(int index, float q, float gain, ushort fc, int type, bool en)
    {
      Index = index;
      Q = q;
      Gain = gain;
      Fc = fc;
      Type = type;
      En = en;
    }
  }
}
