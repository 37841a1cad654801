/*
 * Holds one lamp's settings as twenty plain properties: shared values (length, polarity, width and
 * delay time units, feedback mode, monitor low and high), then a light, select and width value for
 * each of four LEDs, with a delay only on the first. The copy constructor, Clone and Equals each
 * list the same twenty properties by hand. A property added to the class must therefore be added
 * to all three, or copies will drop it and comparisons will ignore it.
 */
using System;
using System.Linq;

namespace BELTEDOR.OPPD_IO
{
    [Serializable]
    public class OppdLampClass : ICloneable
    {
        // Special UI Value

        public int Length { get; set; }

        // Lamp Type

        public bool Polarity { get; set; }

        // Width

        public TimeUnit WidthUnit { get; set; }

        // Delay

        public TimeUnit DelayUnit { get; set; }

        // Feedback

        public FeedbackMode Feedback { get; set; }
        public int MonitorLow { get; set; }
        public int MonitorHigh { get; set; }

        // LED-1

        public int Light { get; set; }
        public bool Select { get; set; }
        public int Width { get; set; }
        public int Delay { get; set; }

        // LED-2

        // LED-2 has only Width

        public int Light2 { get; set; }
        public bool Select2 { get; set; }
        public int Width2 { get; set; }

        // LED-3
        
        // LED-3 has only Width

        public int Light3 { get; set; }
        public bool Select3 { get; set; }
        public int Width3 { get; set; }


        // LED-4
        
        // LED-4 has only Width

        public int Light4 { get; set; }
        public bool Select4 { get; set; }
        public int Width4 { get; set; }

        public OppdLampClass() { }

        /// <summary>
        /// Copies each property by plain assignment, in declaration order. A null obj throws
        /// NullReferenceException at the first read.
        /// </summary>
        public OppdLampClass(OppdLampClass obj)
        {
            Length = obj.Length;
            Polarity = obj.Polarity;
            WidthUnit = obj.WidthUnit;
            DelayUnit = obj.DelayUnit;
            Feedback = obj.Feedback;
            MonitorLow = obj.MonitorLow;
            MonitorHigh = obj.MonitorHigh;
            Light = obj.Light;
            Select = obj.Select;
            Width = obj.Width;
            Delay = obj.Delay;
            Light2 = obj.Light2;
            Select2 = obj.Select2;
            Width2 = obj.Width2;
            Light3 = obj.Light3;
            Select3 = obj.Select3;
            Width3 = obj.Width3;
            Light4 = obj.Light4;
            Select4 = obj.Select4;
            Width4 = obj.Width4;
        }

        /// <summary>
        /// Returns a new, separate instance filled by the copy constructor. Callers get an object
        /// and must cast it back to OppdLampClass.
        /// </summary>
        public object Clone()
        {
            return new OppdLampClass(this);
        }

        /// <summary>
        /// GetType compares exact runtime types, so a subclass instance never equals a base
        /// instance. That check also guarantees the as-cast below cannot yield null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            OppdLampClass op = obj as OppdLampClass;
            // Counts properties that differ. Every check runs even after the first mismatch; for
            // example, lamps differing only in Width2 and Delay end with a count of 2.
            int cmpCounter = 0;

            if (Length != op.Length)
            {
                ++cmpCounter;
            }

            if (Polarity != op.Polarity)
            {
                ++cmpCounter;
            }

            if (WidthUnit != op.WidthUnit)
            {
                ++cmpCounter;
            }

            if (DelayUnit != op.DelayUnit)
            {
                ++cmpCounter;
            }

            if (Feedback != op.Feedback)
            {
                ++cmpCounter;
            }

            if (MonitorLow != op.MonitorLow)
            {
                ++cmpCounter;
            }

            if (MonitorHigh != op.MonitorHigh)
            {
                ++cmpCounter;
            }

            if (Light != op.Light)
            {
                ++cmpCounter;
            }

            if (Select != op.Select)
            {
                ++cmpCounter;
            }

            if (Width != op.Width)
            {
                ++cmpCounter;
            }

            if (Delay != op.Delay)
            {
                ++cmpCounter;
            }

            if (Light2 != op.Light2)
            {
                ++cmpCounter;
            }

            if (Select2 != op.Select2)
            {
                ++cmpCounter;
            }

            if (Width2 != op.Width2)
            {
                ++cmpCounter;
            }

            if (Light3 != op.Light3)
            {
                ++cmpCounter;
            }

            if (Select3 != op.Select3)
            {
                ++cmpCounter;
            }

            if (Width3 != op.Width3)
            {
                ++cmpCounter;
            }

            if (Light4 != op.Light4)
            {
                ++cmpCounter;
            }

            if (Select4 != op.Select4)
            {
                ++cmpCounter;
            }

            if (Width4 != op.Width4)
            {
                ++cmpCounter;
            }

            // True only when none of the twenty comparisons found a difference.
            return cmpCounter == 0;
        }
    }
}
