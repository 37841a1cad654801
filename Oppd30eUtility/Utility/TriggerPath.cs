/*
 * Holds a waveform start point and a polarity flag. Both properties are settable, so the
 * constructor values can be replaced later.
 */
using System.Windows;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// トリガー波形の開始位置と極性(TriggerPathConverterで波形に変換する)
    /// </summary>
    public class TriggerPath
    {
        public TriggerPath(double x, double y, bool polarity)
        {
            Pt = new Point(x, y);
            Polarity = polarity;
        }

        public Point Pt { get; set; }
        public bool Polarity { get; set; }
    }
}
