/*
 * Declares CCon, the message panels pass as event sender to name the touched section and channel,
 * and CSlider, a Slider carrying two bound properties.
 */
using Newtonsoft.Json;
using System.Windows.Controls;

using WpfUI;

using Control = audio485.CCon.EControl;

namespace audio485
{
    class CCon
    {
        public enum EControl
        {
            None,
            InHpf,
            InEQ,
            InLimit,
            InDelay,
            OutXover,
            OutEQ,
            OutLimit,
            OutDelay
        }
        public EControl T;
        /// <summary>
        /// Defaults to 0, so a CCon built without Ch means channel 0.
        /// </summary>
        public int Ch;
    }

    class CSlider :Slider
    {
        /// <summary>
        /// Only stored here; no clamping to LBound or UBound is done by this class.
        /// </summary>
        public double LBound { get; set; }

        public double UBound { get; set; }
    }
}
