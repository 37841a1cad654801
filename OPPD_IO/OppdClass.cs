/*
 * Holds one controller's network identity, its device settings and two lamp setting sets, and
 * converts them to and from numbered parameters. GetAllIndex fixes the parameter order.
 * PackToUShort reads each parameter through GetParam, and UnpackFromBytes writes the (index,
 * value) pairs of a reply through SetParam. GetLampField maps a lamp parameter to its lamp and
 * field by its offset from that lamp's polarity index. IpAddress, Comment and IsConnected raise
 * PropertyChanged, while Clone and Equals work on values, including both lamps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace BELTEDOR.OPPD_IO
{
    /// <summary>
    /// OPPDコントローラ1台の接続情報と設定値
    /// </summary>
    [Serializable]
    public class OppdClass : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // ネットワーク

        public string MacAddress { get; set; }
        private string _IpAddress;
        public string IpAddress
        {
            get { return this._IpAddress; }
            set { this._IpAddress = value; this.OnPropertyChanged("IpAddress"); }
        }
        public string NetMask { get; set; }
        public string GateWay { get; set; }
        /// <summary>
        /// Comment starts empty rather than null, so a new object is not reported as having a bad
        /// comment.
        /// </summary>
        private string _Comment = string.Empty;
        public string Comment
        {
            get { return this._Comment; }
            set { this._Comment = value; this.OnPropertyChanged("Comment"); }
        }
        private bool _IsConnected;
        public bool IsConnected
        {
            get { return this._IsConnected; }
            set { this._IsConnected = value; this.OnPropertyChanged("IsConnected"); }
        }
        /// <summary>
        /// A null comment counts as not bad. This property raises no notification of its own, so
        /// callers call IsBadCommentPropertyChanged after changing Comment.
        /// </summary>
        public bool IsBadComment
        {
            get { return this.Comment != null && !OppdClient.IsAllowText(this.Comment); }
        }

        // デバイス設定

        public bool UseDhcp { get; set; }
        public int UdpPort { get; set; }
        public bool Lock { get; set; }
        public bool BootMode { get; set; }
        public ForceTurn ForceTurnOff { get; set; }
        public FreqUnit Freq { get; set; }
        public FilterUnit InputFilter { get; set; }
        public bool SeqL2Reset { get; set; }

        // ファームウェアバージョン

        public int SoftwareVersion { get; set; }
        public int SoftwareSubVersion { get; set; }

        // ランプ

        public OppdLampClass[] Lamp { get; set; }
        /// <summary>
        /// XmlIgnore keeps Lamp1 and Lamp2 out of XML, where only the Lamp array is written. After
        /// deserializing they still point into that array.
        /// </summary>
        [XmlIgnore]
        public OppdLampClass Lamp1 { get { return this.Lamp[0]; } }
        [XmlIgnore]
        public OppdLampClass Lamp2 { get { return this.Lamp[1]; } }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It also gives both lamps, so
        /// indexing into Lamp is valid from the start.
        /// </summary>
        public OppdClass()
        {
            this.MacAddress = "000000000000";
            this.IpAddress = "0.0.0.0";
            this.NetMask = "0.0.0.0";
            this.GateWay = "0.0.0.0";
            this.Lamp = new OppdLampClass[] { new OppdLampClass(), new OppdLampClass() };
        }

        /// <summary>
        /// ip must not be null, because it is converted to text at once. A null mac keeps the zero
        /// MAC.
        /// </summary>
        public OppdClass(IPAddress ip, PhysicalAddress mac, bool isConnected) : this()
        {
            this.IpAddress = ip.ToString();
            if (mac != null)
                this.MacAddress = mac.ToString();
            this.IsConnected = isConnected;
        }

        public IPAddress GetIpAddress()
        {
            // This throws if IpAddress is not valid address text.
            return IPAddress.Parse(this.IpAddress);
        }

        public PhysicalAddress GetMacAddress()
        {
            return PhysicalAddress.Parse(this.MacAddress);
        }

        public void IsBadCommentPropertyChanged()
        {
            this.OnPropertyChanged("IsBadComment");
        }

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #region バージョン
        public static string GetVersion(int major, int minor)
        {
            return string.Format("{0}.{1}", major, minor);
        }

        public string GetVersion()
        {
            return GetVersion(this.SoftwareVersion, this.SoftwareSubVersion);
        }

        /// <summary>
        /// True when the firmware is at or above major.minor. For version 4.3: (4, 3) is true
        /// because the versions are equal, (3, 9) is true because the major is higher, and (4, 4)
        /// is false.
        /// </summary>
        public bool IsLaterVersion(int major, int minor)
        {
            return this.SoftwareVersion > major || (this.SoftwareVersion == major && this.SoftwareSubVersion >= minor);
        }
        #endregion

        #region 複製と比較
        public object Clone()
        {
            // MemberwiseClone also copies the event delegate, so it is cleared here to keep the
            // original's subscribers from hearing the clone's changes. The lamps are copied, so
            // editing one copy leaves the other alone.
            var obj = (OppdClass)this.MemberwiseClone();
            obj.PropertyChanged = null;
            obj.Lamp = new OppdLampClass[] { new OppdLampClass(this.Lamp[0]), new OppdLampClass(this.Lamp[1]) };
            return obj;
        }

        /// <summary>
        /// IsConnected is not compared, so two objects that differ only in connection state are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var op = obj as OppdClass;
            if (op == null)
                return false;

            return this.MacAddress == op.MacAddress && this.IpAddress == op.IpAddress &&
                this.NetMask == op.NetMask && this.GateWay == op.GateWay && this.Comment == op.Comment &&
                this.UseDhcp == op.UseDhcp && this.UdpPort == op.UdpPort && this.Lock == op.Lock &&
                this.BootMode == op.BootMode && this.ForceTurnOff == op.ForceTurnOff && this.Freq == op.Freq &&
                this.InputFilter == op.InputFilter && this.SeqL2Reset == op.SeqL2Reset &&
                this.SoftwareVersion == op.SoftwareVersion && this.SoftwareSubVersion == op.SoftwareSubVersion &&
                this.Lamp[0].Equals(op.Lamp[0]) && this.Lamp[1].Equals(op.Lamp[1]);
        }

        public override int GetHashCode()
        {
            // Only MacAddress feeds the hash, which agrees with Equals because MacAddress is
            // compared there. The hash changes if MacAddress is changed while the object sits in a
            // hash set.
            return this.MacAddress == null ? 0 : this.MacAddress.GetHashCode();
        }
        #endregion

        #region パラメータ変換
        private const int Lamp1Base = (int)ParamIndex.ランプ1ポラリティ;
        private const int Lamp2Base = (int)ParamIndex.ランプ2ポラリティ;
        /// <summary>
        /// The number of lamp parameters, from polarity up to and including the fourth width.
        /// GetParam and SetParam handle field offsets 0 to 18.
        /// </summary>
        private const int LampFields = ParamIndex.ランプ1幅4 - ParamIndex.ランプ1ポラリティ + 1;

        /// <summary>
        /// 全バックアップ・全リストアで扱うパラメータ番号(先頭はランプ1、ランプ2のポラリティ)
        /// </summary>
        public static ParamIndex[] GetAllIndex()
        {
            var list = new List<ParamIndex>
            {
                ParamIndex.ランプ1ポラリティ, ParamIndex.ランプ2ポラリティ,
                ParamIndex.操作ロック, ParamIndex.起動モード, ParamIndex.強制消灯, ParamIndex.PWM周波数,
                ParamIndex.指令入力フィルタ, ParamIndex.シーケンスL2リセット, ParamIndex.UDPポート, ParamIndex.ランプ1の要素数
            };
            // The loops start at offset 1 because both polarities are already at the front of the
            // list. There is no lamp 2 element count, because the lamp 1 count sets both lamps.
            for (int i = 1; i < LampFields; i++)
                list.Add((ParamIndex)(Lamp1Base + i));
            for (int i = 1; i < LampFields; i++)
                list.Add((ParamIndex)(Lamp2Base + i));
            return list.ToArray();
        }

        public ushort[] PackToUShort()
        {
            var indexes = GetAllIndex();
            var values = new ushort[indexes.Length];
            for (int i = 0; i < indexes.Length; i++)
                values[i] = (ushort)this.GetParam(indexes[i]);
            return values;
        }

        /// <summary>
        /// BACG/BACC応答の(番号, 値)の組をoffsetから取り込む。フィールドの無い番号は読み飛ばす。
        /// </summary>
        public void UnpackFromBytes(byte[] data, int offset)
        {
            // Each group is a big-endian index followed by a big-endian value. The i + 3 check
            // drops a trailing partial group. Bytes 12 34 00 2A set index 0x1234 to 42. An index
            // with no field matches no case in SetParam and is skipped.
            for (int i = offset; i + 3 < data.Length; i += 4)
                this.SetParam((ParamIndex)((data[i] << 8) | data[i + 1]), (data[i + 2] << 8) | data[i + 3]);
        }

        /// <summary>
        /// BACG/BACC応答の(番号, 値)の組から値だけを順に取り出す。
        /// </summary>
        public static ushort[] BytesToUShort(byte[] data, int offset)
        {
            // Any incomplete trailing group is dropped. With 10 data bytes and offset 2 there are
            // two values, taken from bytes 4–5 and 8–9.
            var values = new ushort[(data.Length - offset) / 4];
            for (int i = 0; i < values.Length; i++)
                values[i] = (ushort)((data[offset + i * 4 + 2] << 8) | data[offset + i * 4 + 3]);
            return values;
        }

        private int GetParam(ParamIndex index)
        {
            // Device-level indexes are checked first. Anything else is tried as a lamp field, and
            // an index that is neither throws.
            switch (index)
            {
                case ParamIndex.操作ロック: return this.Lock ? 1 : 0;
                case ParamIndex.起動モード: return this.BootMode ? 1 : 0;
                case ParamIndex.強制消灯: return (int)this.ForceTurnOff;
                case ParamIndex.PWM周波数: return (int)this.Freq;
                case ParamIndex.指令入力フィルタ: return (int)this.InputFilter;
                case ParamIndex.シーケンスL2リセット: return this.SeqL2Reset ? 1 : 0;
                case ParamIndex.UDPポート: return this.UdpPort;
                case ParamIndex.ランプ1の要素数: return this.Lamp[0].Length;
                case ParamIndex.Software_Version: return this.SoftwareVersion;
                case ParamIndex.Software_SubVersion: return this.SoftwareSubVersion;
            }

            OppdLampClass lamp;
            switch (this.GetLampField(index, out lamp))
            {
                case 0: return lamp.Polarity ? 1 : 0;
                case 1: return (int)lamp.WidthUnit;
                case 2: return (int)lamp.DelayUnit;
                case 3: return (int)lamp.Feedback;
                case 4: return lamp.MonitorLow;
                case 5: return lamp.MonitorHigh;
                case 6: return lamp.Light;
                case 7: return lamp.Select ? 1 : 0;
                case 8: return lamp.Width;
                case 9: return lamp.Delay;
                case 10: return lamp.Light2;
                case 11: return lamp.Select2 ? 1 : 0;
                case 12: return lamp.Width2;
                case 13: return lamp.Light3;
                case 14: return lamp.Select3 ? 1 : 0;
                case 15: return lamp.Width3;
                case 16: return lamp.Light4;
                case 17: return lamp.Select4 ? 1 : 0;
                case 18: return lamp.Width4;
                default: throw new ArgumentException(Properties.Resources.UndefinedParameter, "index");
            }
        }

        private void SetParam(ParamIndex index, int value)
        {
            switch (index)
            {
                case ParamIndex.操作ロック: this.Lock = value != 0; return;
                case ParamIndex.起動モード: this.BootMode = value != 0; return;
                case ParamIndex.強制消灯: this.ForceTurnOff = (ForceTurn)value; return;
                case ParamIndex.PWM周波数: this.Freq = (FreqUnit)value; return;
                case ParamIndex.指令入力フィルタ: this.InputFilter = (FilterUnit)value; return;
                case ParamIndex.シーケンスL2リセット: this.SeqL2Reset = value != 0; return;
                case ParamIndex.UDPポート: this.UdpPort = value; return;
                // The controller keeps one element count, so it is written into both lamps.
                case ParamIndex.ランプ1の要素数: this.Lamp[0].Length = value; this.Lamp[1].Length = value; return;
                case ParamIndex.Software_Version: this.SoftwareVersion = value; return;
                case ParamIndex.Software_SubVersion: this.SoftwareSubVersion = value; return;
            }

            OppdLampClass lamp;
            // GetLampField returns -1 for an unknown index, so no case matches and the value is
            // ignored.
            switch (this.GetLampField(index, out lamp))
            {
                case 0: lamp.Polarity = value != 0; break;
                case 1: lamp.WidthUnit = (TimeUnit)value; break;
                case 2: lamp.DelayUnit = (TimeUnit)value; break;
                case 3: lamp.Feedback = (FeedbackMode)value; break;
                case 4: lamp.MonitorLow = value; break;
                case 5: lamp.MonitorHigh = value; break;
                case 6: lamp.Light = value; break;
                case 7: lamp.Select = value != 0; break;
                case 8: lamp.Width = value; break;
                case 9: lamp.Delay = value; break;
                case 10: lamp.Light2 = value; break;
                case 11: lamp.Select2 = value != 0; break;
                case 12: lamp.Width2 = value; break;
                case 13: lamp.Light3 = value; break;
                case 14: lamp.Select3 = value != 0; break;
                case 15: lamp.Width3 = value; break;
                case 16: lamp.Light4 = value; break;
                case 17: lamp.Select4 = value != 0; break;
                case 18: lamp.Width4 = value; break;
            }
        }

        /// <summary>
        /// ランプのパラメータ番号からランプとフィールド番号を求める。ランプのフィールドでなければ-1。
        /// </summary>
        private int GetLampField(ParamIndex index, out OppdLampClass lamp)
        {
            // Worked example: index Lamp1Base + 6 falls inside the first range and gives lamp 0
            // with field 6, which GetParam and SetParam treat as Light.
            var value = (int)index;
            lamp = null;
            if (value >= Lamp1Base && value < Lamp1Base + LampFields)
            {
                lamp = this.Lamp[0];
                return value - Lamp1Base;
            }
            if (value >= Lamp2Base && value < Lamp2Base + LampFields)
            {
                lamp = this.Lamp[1];
                return value - Lamp2Base;
            }
            return -1;
        }
        #endregion
    }
}
