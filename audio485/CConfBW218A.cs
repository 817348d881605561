/*
 * Holds one input line's settings (pink noise, input gain, crossover filters, six EQ bands, delay,
 * limiter) and converts them to and from a flat byte list and a '#'-joined text. The constructor
 * gives each block a consecutive offset (数据偏移) in the order that Bytes concatenates them, with the
 * EQ bands supplied through ModeBytes. On write, the same full list is passed to every block, so
 * the offsets and the getter's order must stay in step. The text form uses its own order, with the
 * limiter before the delay.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using XUtility;

namespace audio485
{
    public class CConfBW218A : CConfLine
    {
        /// <summary>
        ///     粉红噪
        /// </summary>
        public CPink PinkNoice = new CPink(EInOut.In, 0, 10f, -60f, -60f);

        /// <summary>
        ///     分音器
        /// </summary>
        public CXover InXover = new CXover(EInOut.In, 0);

        /// <summary>
        ///     均衡1~6
        /// </summary>
        public CEqs InEQ = new CEqs(EInOut.In, 0, new ushort[] { 200, 500, 1000, 2000, 5000, 10000 });

        /// <summary>
        ///     限制器
        /// </summary>
        public CLimiter InLimiter = new CLimiter(EInOut.In, 0);

        /// <summary>
        ///     延时
        /// </summary>
        public CDelay InDelay = new CDelay(EInOut.In, 0);

        public CLevel[] Levels = new CLevel[]
        {
            new CLevel(6f, -80f),
            new CLevel(6f, -80f),
            new CLevel(6f, -80f),
            new CLevel(6f, -80f),
            new CLevel(150f, 80f),
            new CLevel(80f, 0f),
        };

        public CConfBW218A() : base(EInOut.In, 0, 0)
        {
            // InVol is created before any offsets are set, because its byte length decides where
            // the crossover and every later block start.
            InVol = new CGain(EInOut.In, 0, 20f, -40f, 0f);
            ushort startIndex = 0;
            PinkNoice.数据偏移 = startIndex;
            // Each offset is the running sum of the lengths before it, so if pink noise takes N
            // bytes the gain starts at N. The ushort cast wraps if the total passes 65535.
            startIndex = (ushort)(startIndex + PinkNoice.Bytes.Count);
            InVol.数据偏移 = startIndex;
            startIndex = (ushort)(startIndex + InVol.Bytes.Count);
            InXover.Hpf.数据偏移 = startIndex;
            startIndex = (ushort)(startIndex + InXover.Hpf.Bytes.Count);
            InXover.Lpf.数据偏移 = startIndex;
            startIndex = (ushort)(startIndex + InXover.Lpf.Bytes.Count);
            // Bands get offsets in list order (200 Hz to 10 kHz), the same order ModeBytes reads
            // and writes them.
            for (int i = 0; i < InEQ.AllEQ.Count; i++)
            {
                InEQ.AllEQ[i].数据偏移 = startIndex;
                startIndex = (ushort)(startIndex + InEQ.AllEQ[i].Bytes.Count);
            }

            InDelay.数据偏移 = startIndex;
            startIndex = (ushort)(startIndex + InDelay.Bytes.Count);
            InLimiter.数据偏移 = startIndex;
            startIndex = (ushort)(startIndex + InLimiter.Bytes.Count);
        }

        public override List<byte> Bytes
        {
            get
            {
                List<byte> r = new List<byte>();
                r.AddRange(PinkNoice.Bytes);
                r.AddRange(InVol.Bytes);

                r.AddRange(InXover.Hpf.Bytes);
                r.AddRange(InXover.Lpf.Bytes);

                // The EQ bands sit between the low-pass filter and the delay, matching the offsets
                // assigned in the constructor.
                r.AddRange(this.ModeBytes.ToArray());

                r.AddRange(InDelay.Bytes);
                r.AddRange(InLimiter.Bytes);
                return r;
            }
            set
            {
                // A list shorter than the current serialized length is ignored and no block
                // changes. If Bytes is 100 bytes long, a 99-byte list leaves every setting as it
                // was.
                if (value.Count < this.Bytes.Count)
                {
                    return;
                }
                this.PinkNoice.Bytes = value;
                this.InVol.Bytes = value;

                this.InXover.Hpf.Bytes = value;
                this.InXover.Lpf.Bytes = value;

                // This routes the whole list to each EQ band through the ModeBytes setter.
                this.ModeBytes = value;

                this.InDelay.Bytes = value;
                this.InLimiter.Bytes = value;

            }
        }

        public override List<byte> ModeBytes
        {
            get
            {
                List<byte> r = new List<byte>();
                for (int i = 0; i < InEQ.AllEQ.Count; i++)
                {
                    r.AddRange(InEQ.AllEQ[i].Bytes);
                }
                return r;
            }
            set
            {
                for (int i = 0; i < InEQ.AllEQ.Count; i++)
                {
                    // Every band receives the whole list rather than a slice, relying on the
                    // offset set in the constructor.
                    InEQ.AllEQ[i].Bytes = value;
                }
            }
        }

        public override string ToString()
        {
            List<string> r = new List<string>();
            r.Add(PinkNoice.ToString());
            r.Add(InVol.ToString());

            r.Add(InXover.ToString());
            r.Add(InEQ.ToString());

            r.Add(InLimiter.ToString());
            r.Add(InDelay.ToString());

            // Sections come in a fixed order that FromString reads back by position, so reordering
            // one side breaks the other.
            return string.Join("#", r);
        }

        public void FromString(string ini)
        {
            string[] conftext = ini.Split('#');
            // Starting at -1 with a pre-increment makes the first test check element 0. Missing
            // trailing sections are skipped, so "a#b" sets only pink noise and gain.
            int index = -1;

            if (conftext.Length > ++index)
            {
                PinkNoice.FromString(conftext[index]);
            }
            if (conftext.Length > ++index)
            {
                InVol.FromString(conftext[index]);
            }

            if (conftext.Length > ++index)
            {
                InXover.FromString(conftext[index]);
            }
            if (conftext.Length > ++index)
            {
                InEQ.FromString(conftext[index]);
            }

            if (conftext.Length > ++index)
            {
                InLimiter.FromString(conftext[index]);
            }
            if (conftext.Length > ++index)
            {
                InDelay.FromString(conftext[index]);
            }
        }
    }
}
