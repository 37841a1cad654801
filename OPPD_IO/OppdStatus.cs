/*
 * Holds one status snapshot from a lamp controller with up to two lamp channels: temperature,
 * light volume, monitor and LED temperature readings, version bytes, and a 32-bit Info word of
 * flags. Each read-only flag property tests one bit of Info, and Connected1 and Connected2 read
 * the lamp version bytes instead. Report turns the snapshot into one log line for a given IP
 * string.
 */
using System;

namespace BELTEDOR.OPPD_IO
{
    public class OppdStatus
    {
        /// <summary>
        /// The timestamp is taken when the object is created, not when the readings are assigned,
        /// so Report shows construction time.
        /// </summary>
        public OppdStatus()
        {
            Date = DateTime.Now;
            

        }
        
        public ushort Status { get; set; }
        public DateTime Date { get; set; }
        public byte SoftVersion { get; set; }
        public byte FpgaVersion { get; set; }
        public byte LampVersion1 { get; set; }
        public byte LampVersion2 { get; set; }
        public short Temperature { get; set; }
        public short Light1 { get; set; }
        public short Monitor1 { get; set; }
        public short LedTempr1 { get; set; }
        public short CorrLight1 { get; set; }
        public short Light2 { get; set; }
        public short Monitor2 { get; set; }
        public short LedTempr2 { get; set; }
        public short CorrLight2 { get; set; }
        /// <summary>
        /// Flag word for both channels: bits 0x01 to 0x20 are controller-wide, 0x40 and 0x80 are
        /// the feedback errors of lamp 1 and lamp 2, 0x0100 to 0x0800 belong to lamp 1 and 0x1000
        /// to 0x8000 to lamp 2.
        /// </summary>
        public UInt32 Info { get; set; }

        public bool CircuitError
        {
            get
            {
                return (Info & 0x00000001) != 0;
            }
        }
        public bool TempError
        {
            get
            {
                return (Info & 0x00000002) != 0;
            }
        }
        public bool EEPROMError
        {
            get
            {
                return (Info & 0x00000004) != 0;
            }
        }
        /// <summary>
        /// Unlike the other flags, this one is true when its bit 0x08 is clear, so Info = 0 reports
        /// low voltage.
        /// </summary>
        public bool LowVoltage
        {
            get
            {
                return (Info & 0x00000008) == 0;
            }
        }
        public bool IPConflict
        {
            get
            {
                return (Info & 0x00000010) != 0;
            }
        }
        public bool DhcpError
        {
            get
            {
                return (Info & 0x00000020) != 0;
            }
        }
        public bool FeedbackError1
        {
            get
            {
                return (Info & 0x00000040) != 0;
            }
        }
        /// <summary>
        /// A lamp version byte of 255 marks the channel as not connected; any value from 0 to 254
        /// counts as connected.
        /// </summary>
        public bool Connected1
        {
            get
            {
                //0xFF = 接続エラー(1以上ある製品以外、LampVersion）
                return LampVersion1 < 255;
            }
        }
        public bool Supply6V1
        {
            get
            {
                return (Info & 0x00000100) != 0;
            }
        }
	    public bool Alarm1
        {
            get
            {
                return (Info & 0x00000200) != 0;
            }
        }
        public bool OverCurrent1
        {
            get
            {
                return (Info & 0x00000400) != 0;
            }
        }

        public bool OutputStop1
        {
            get
            {
                return (Info & 0x00000800) != 0;
            }
        }
        public bool FeedbackError2
        {
            get
            {
                return (Info & 0x00000080) != 0;
            }
        }
        public bool Connected2
        {
            get
            {
                return LampVersion2 < 255;
            }
        }
        public bool Supply6V2
        {
            get
            {
                return (Info & 0x00001000) != 0;
            }
        }
	    public bool Alarm2
        {
            get
            {
                return (Info & 0x00002000) != 0;
            }
        }
        public bool OverCurrent2
        {
            get
            {
                return (Info & 0x00004000) != 0;
            }
        }

        public bool OutputStop2
        {
            get
            {
                return (Info & 0x00008000) != 0;
            }
        }

        /// <summary>
        /// For each lamp the volume is followed by the corrected light value in parentheses. Info
        /// is printed as at least four hex digits: Info = 0x201 gives "Status=0x0201 L1 Alart",
        /// since bit 0x200 sets Alarm1 and bit 0x001 adds no text.
        /// </summary>
        public string Report(string ip)
        {
            String r;

            r = Date.ToString() + " > " + ip;
            r += String.Format(" t={0}", Temperature);
            r += String.Format(" L1(volume={0}({3}) monitor={1} temp={2})", Light1, Monitor1, LedTempr1, CorrLight1);
            r += String.Format(" L2(volume={0}({3}) monitor={1} temp={2})", Light2, Monitor2, LedTempr2, CorrLight2);
            r += String.Format(" Status=0x{0}", Info.ToString("X4"));
            // Per lamp an alarm hides a feedback error, so at most one of the two words is
            // appended.
            if (Alarm1)
                r += " L1 Alart";
            else if (FeedbackError1)
                r += " L1 FbError";
            if (Alarm2)
                r += " L2 Alart";
            else if (FeedbackError2)
                r += " L2 FbError";
            // The stopped text is added independently of the alarm text, so one lamp can show
            // both.
            if (OverCurrent1 || OutputStop1)
                r += " L1 Stopped";
            if (OverCurrent2 || OutputStop2)
                r += " L2 Stopped";
            return r;
        }
    }
}
