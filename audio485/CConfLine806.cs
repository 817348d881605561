/*
 * Models the parameters of a one-input, three-output processor and converts them to and from a
 * flat byte list, a '#'-separated text form and a readable dump. The constructor gives each block
 * a data offset in one fixed order. The Bytes getter and setter walk the blocks in that same
 * order, so each offset matches the block's position in the full list. The input EQ bands form a
 * separate mode region, exposed through ModeBytes and placed between the output LPFs and the
 * output EQs.
 */
using Newtonsoft.Json;
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using XUtility;

namespace audio485
{
	/// <summary>
	/// 1進3出的8划參處理器
	/// 輸入端有
	///     1个前置Pink噪聲發生器
	///     1個8位VOL
	///     1個HPF
	///     6個EQ：20-->20k
	///     1個Limiter
	///     1個delay
	/// 輸出三個通道，每個通道都有：
	///     1個8位VOL
	///     1個HPF
	///     1個LPF
	///     6個EQ（低音通道4個）
	///     1個Limiter
	///     1個delay
	/// </summary>
	public class CConfLine806 : CConfLine
	{
		public string DevicePassword
		{
			get;
			set;
		} = "";//设备密码
		public string XoverPassword
		{
			get;
			set;
		} = "";//Xover密码

		public const int delay高 = 0, delay低 = 1, delay入 = 2;

		public ushort ModeByteLen;//模式数据字节长度

		//每个cline由 3部分组成，一个输入声部，一共最多3个输出cline。cline
		//输入端设计
		public CPink PinkNoice = new CPink(EInOut.In, 0, 10, -60, -60);//("粉红噪声"),
		/// <summary>
		/// The offset of 1 given here is replaced when the constructor assigns offsets.
		/// </summary>
		public CHlpf In1Hpf = new CHlpf(20, EInOut.In, 2, 1) { 数据偏移 = 1 };//("HPF"),
		public CEqs InEQ = new CEqs(EInOut.In, 0, new ushort[] { 200, 500, 1000, 2000, 5000, 10000 });//("EQ"),
		public CLimiter InLimiter = new CLimiter(EInOut.In, 0);
		public CDelay InDelay = new CDelay(EInOut.In, 0);//("DELAY"),

		public CLevel[] Levels = new CLevel[] {
			new CLevel(6,-80),
			new CLevel(6,-80),
			new CLevel(6,-80),
			new CLevel(6,-80),
			new CLevel(6,-6),
			new CLevel(80,0),
		};
		/// <summary>
		/// Output 2 is built with four EQ bands and the others with six, so each loop over an
		/// output's EQ uses that output's own AllEQ.Count.
		/// </summary>
		public CConfOut[] Out = new CConfOut[]
		{
			new CConfOut(6) ,
			new CConfOut(6) ,
			new CConfOut(4)//低音
		};


		/// <summary>
		/// 數據模式
		/// </summary>
		public CConfLine806() : base(EInOut.In, 0, 0)
		{
			// InVol is created before the offset pass because that pass reads InVol.Bytes.Count.
			InVol = new CGain(EInOut.In, 0, 20, -40, 0);
			//默认低通滤波200
			Out[2].Xover.Lpf.Fc.Value = 200;
			Out[0].Xover.Hpf.Fc.Value = 2000;
			//--------------------字节顺序
			ushort offset = 0;

			// Each block takes the running offset, then the offset grows by that block's byte
			// count, so the blocks sit back to back. For example, if the pink block held 4 bytes,
			// InVol would start at 4. This order must stay identical to the Bytes getter.
			PinkNoice.数据偏移 = offset; offset += (ushort)(PinkNoice.Bytes.Count);
			InVol.数据偏移 = offset; offset += (ushort)(InVol.Bytes.Count);

			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				Out[输出端].Vol.数据偏移 = offset; offset += (ushort)(Out[输出端].Vol.Bytes.Count);
			}
			In1Hpf.数据偏移 = offset; offset += (ushort)(In1Hpf.Bytes.Count);
			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				Out[输出端].Xover.Hpf.数据偏移 = offset; offset += (ushort)(Out[输出端].Xover.Hpf.Bytes.Count);
			}
			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				Out[输出端].Xover.Lpf.数据偏移 = offset; offset += (ushort)(Out[输出端].Xover.Lpf.Bytes.Count);
			}
			/*
			模式处理区
			 */
			for (int InEQIndex = 0; InEQIndex < InEQ.AllEQ.Count; InEQIndex++)
			{
				// The input EQ bands get the offsets where the getter inserts ModeBytes, right
				// after the output LPFs.
				InEQ.AllEQ[InEQIndex].数据偏移 = offset; offset += (ushort)InEQ.AllEQ[InEQIndex].Bytes.Count;
			}
			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				for (int EQIndex = 0; EQIndex < Out[输出端].EQ.AllEQ.Count; EQIndex++)
				{
					Out[输出端].EQ.AllEQ[EQIndex].数据偏移 = offset; offset +=(ushort)(Out[输出端].EQ.AllEQ[EQIndex].Bytes.Count);
				}
			}
			InDelay.数据偏移 = offset; offset += (ushort)(InDelay.Bytes.Count);
			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				Out[输出端].Delay.数据偏移 = offset; offset += (ushort)(Out[输出端].Delay.Bytes.Count);
			}
			InLimiter.数据偏移 = offset; offset += (ushort)(InLimiter.Bytes.Count);
			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				Out[输出端].Limiter.数据偏移 = offset; offset += (ushort)(Out[输出端].Limiter.Bytes.Count);
			}
		}
		/// <summary>
		/// Re-bases the input EQ offsets to count from zero, so they index into the ModeBytes list
		/// alone, and stores that list's length in ModeByteLen. After this call these bands no
		/// longer hold their full-layout offsets. Returns the same instance so the call can be
		/// chained.
		/// </summary>
		public CConfLine806 Mode()
		{
			ushort offset = 0;

			for (int InEQIndex = 0; InEQIndex < InEQ.AllEQ.Count; InEQIndex++)
			{
				InEQ.AllEQ[InEQIndex].数据偏移 = offset; offset += (ushort)InEQ.AllEQ[InEQIndex].Bytes.Count;
			}
			ModeByteLen = offset;
			return this;
		}
		/// <summary>
		/// 直接返回有关的数值
		/// </summary>
		public override List<byte> Bytes
		{
			get
			{
				List<byte> bytes = new List<byte>();
				bytes.AddRange(PinkNoice.Bytes);
				bytes.AddRange(InVol.Bytes);
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					bytes.AddRange(Out[输出端].Vol.Bytes);
				}
				bytes.AddRange(In1Hpf.Bytes);
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					bytes.AddRange(Out[输出端].Xover.Hpf.Bytes);
				}
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					bytes.AddRange(Out[输出端].Xover.Lpf.Bytes);
				}
				bytes.AddRange(ModeBytes.ToArray());
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					for (int EQIndex = 0; EQIndex < Out[输出端].EQ.AllEQ.Count; EQIndex++)
					{
						bytes.AddRange(Out[输出端].EQ.AllEQ[EQIndex].Bytes);
					}
				}
				bytes.AddRange(InDelay.Bytes);
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					bytes.AddRange(Out[输出端].Delay.Bytes);
				}
				bytes.AddRange(InLimiter.Bytes);
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					bytes.AddRange(Out[输出端].Limiter.Bytes);
				}
				return bytes;
			}
			set
			{
				// Input shorter than the current full length is ignored without error. The check
				// rebuilds the whole list through the getter.
				if (value.Count < Bytes.Count) { return; }
				// Every block receives the whole list rather than a slice, so each block's offset
				// must match its position in the getter's layout.
				PinkNoice.Bytes = value;
				InVol.Bytes = value;
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					Out[输出端].Vol.Bytes = value;
				}
				In1Hpf.Bytes = value;
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					Out[输出端].Xover.Hpf.Bytes = value;
				}
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					Out[输出端].Xover.Lpf.Bytes = value;
				}

				ModeBytes = value;
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					for (int EQIndex = 0; EQIndex < Out[输出端].EQ.AllEQ.Count; EQIndex++)
					{
						Out[输出端].EQ.AllEQ[EQIndex].Bytes = value;
					}
				}
				InDelay.Bytes = value;
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					Out[输出端].Delay.Bytes = value;
				}
				InLimiter.Bytes = value;
				for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
				{
					Out[输出端].Limiter.Bytes = value;
				}
				CFile.WriteLog("完成同步", false);
			}
		}

		public override List<byte> ModeBytes
		{
			get
			{
				List<byte> bytes = new List<byte>();
				for (int EQIndex = 0; EQIndex < InEQ.AllEQ.Count; EQIndex++)
				{
					bytes.AddRange(InEQ.AllEQ[EQIndex].Bytes);
				}
				return bytes;
			}
			set
			{
				for (int EQIndex = 0; EQIndex < InEQ.AllEQ.Count; EQIndex++)
				{
					InEQ.AllEQ[EQIndex].Bytes = value;
				}
			}
		}

		/// <summary>
		/// Copies only the input EQ bands, band by band. The target must have at least as many
		/// input bands. Outputs, levels and passwords are not copied.
		/// </summary>
		public void CopyModeTo(CConfLine806 me)
		{
			for (int EQIndex = 0; EQIndex < InEQ.AllEQ.Count; EQIndex++)
			{
				InEQ.AllEQ[EQIndex].CopyTo(me.InEQ.AllEQ[EQIndex]);
			}
		}
		/// <summary>
		/// 返回内部数据
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Six input pieces come first, then the outputs, all joined with '#'. The total piece
			// count depends on what CConfOut.ToString writes.
			return string.Join("#",
			new string[]
			{
				PinkNoice.ToString(),
				InVol.ToString() ,
				In1Hpf.ToString() ,
				InEQ.ToString(),
				InLimiter.ToString(),
				InDelay.ToString(),
				string.Join("#",Out.ToList()),
			});
		}
		public void FromString(string ini)
		{
			var 块 = ini.Split('#');
			// i starts at -1 and is pre-incremented in each test, so the six input blocks read
			// pieces 0 to 5, and a missing piece leaves its block unchanged. For "a#b#c", pink,
			// InVol and HPF are set, and the remaining tests still step i to 5.
			int i = -1;
			if (块.Length > ++i)
			{
				PinkNoice.FromString(块[i]);
			}
			if (块.Length > ++i)
			{
				InVol.FromString(块[i]);
			}
			if (块.Length > ++i)
			{
				In1Hpf.FromString(块[i]);
			}
			if (块.Length > ++i)
			{
				InEQ.FromString(块[i]);
			}
			if (块.Length > ++i)
			{
				InLimiter.FromString(块[i]);
			}
			if (块.Length > ++i)
			{
				InDelay.FromString(块[i]);
			}
			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				// Each output gets the piece array and the current index and returns the index the
				// next output continues from.
				i = Out[输出端].FromString(块, i);
			}
		}
		public override string ToHumanString()
		{
			List<string> strs = new List<string>();
			strs.Add("Pink\t" + PinkNoice.ToHumanString());
			strs.Add("InVol\t" + InVol.ToHumanString());
			strs.Add("InHpf\t" + In1Hpf.ToHumanString());
			for (int EQIndex = 0; EQIndex < InEQ.AllEQ.Count; EQIndex++)
			{
				strs.Add($"InEQ[{EQIndex}]\t" + InEQ.AllEQ[EQIndex].ToHumanString());
			}
			strs.Add("InLimit\t" + InLimiter.ToHumanString());
			strs.Add("InDelay\t" + InDelay.ToHumanString());
			for (int 输出端 = 0; 输出端 < Out.Length; 输出端++)
			{
				strs.Add($"Out[{输出端}]");
				strs.Add(Out[输出端].ToHumanString());
			}
			return string.Join("\n", strs.ToArray());
		}
	}
}
