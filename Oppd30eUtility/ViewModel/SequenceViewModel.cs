/*
 * Supplies display values for a two-lamp sequence diagram, read from the OppdClass held in
 * Current: delay and width texts, volume texts, colours for outputs and trigger waveforms,
 * polarity flags and vertical offsets. Every getter reads Current afresh and nothing is cached, so
 * the view learns of changes only through notifications. Assigning Current raises them for the new
 * device. After SetParentViewModel, each change the parent reports is forwarded unchanged and also
 * expanded into the names of the derived properties that read the changed value.
 */
using System;
using System.Linq;
using System.Windows;
using BELTEDOR.OPPD_IO;

namespace BELTEDOR.Oppd30eUtility.ViewModel
{
    public class SequenceViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Backing field for Current; it stays null until Current is first read or assigned.
        /// </summary>
        private OppdClass _Current;

        public SequenceViewModel() : base()
        {
            // Fixed start points for the four waveform slots of each trigger, 200 apart on X at Y
            // 30. The private setters are used only here and raise no notification, so these
            // points stay as set for the object's lifetime.
            Trigger1Waveform1 = new Point( 0, 30);
            Trigger1Waveform2 = new Point(200, 30);
            Trigger1Waveform3 = new Point(400, 30);
            Trigger1Waveform4 = new Point(600, 30);
            Trigger2Waveform1 = new Point(0, 30);
            Trigger2Waveform2 = new Point(200, 30);
            Trigger2Waveform3 = new Point(400, 30);
            Trigger2Waveform4 = new Point(600, 30);
        }

        public void SetParentViewModel(GalaSoft.MvvmLight.ViewModelBase vm)
        {
            // Each call adds another handler and none is removed. Calling this twice for the same
            // parent delivers every notification twice, and the parent keeps this view model
            // referenced while it lives.
            vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(vm_PropertyChanged);
        }

        void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Re-raises the parent's event with this object as sender and the same property name,
            // so bindings here to a property of that name refresh. With no subscribers the
            // null-conditional call does nothing.
            base.PropertyChangedHandler?.Invoke(this, e);
            // Maps a raw parent property to the derived properties here that read it. For example,
            // "Light1Select" changes slot 1 of lamp 1: its output colour, both trigger waveform
            // colours and its output offset. Names not listed are only forwarded.
            switch (e.PropertyName)
            {
                case "Light1Polarity":
                    {
                        RaisePropertyChanged(() => Trigger1Polarity);
                        break;
                    }
                case "Light1Select":
                    {
                        RaisePropertyChanged(() => Light1SelectBrush);
                        RaisePropertyChanged(() => Light1Trigger1Waveform1Brush);
                        RaisePropertyChanged(() => Light1Trigger2Waveform1Brush);
                        RaisePropertyChanged(() => Light1Waveform1Trigger);
                        break;
                    }
                case "Light1Select2":
                    {
                        RaisePropertyChanged(() => Light1Select2Brush);
                        RaisePropertyChanged(() => Light1Trigger1Waveform2Brush);
                        RaisePropertyChanged(() => Light1Trigger2Waveform2Brush);
                        RaisePropertyChanged(() => Light1Waveform2Trigger);
                        break;
                    }
                case "Light1Select3":
                    {
                        RaisePropertyChanged(() => Light1Select3Brush);
                        RaisePropertyChanged(() => Light1Trigger1Waveform3Brush);
                        RaisePropertyChanged(() => Light1Trigger2Waveform3Brush);
                        RaisePropertyChanged(() => Light1Waveform3Trigger);
                        break;
                    }
                case "Light1Select4":
                    {
                        RaisePropertyChanged(() => Light1Select4Brush);
                        RaisePropertyChanged(() => Light1Trigger1Waveform4Brush);
                        RaisePropertyChanged(() => Light1Trigger2Waveform4Brush);
                        RaisePropertyChanged(() => Light1Waveform4Trigger);
                        break;
                    }
                case "Light1DelayUnit":
                    {
                        RaisePropertyChanged(() => Light1Delay);
                        break;
                    }
                // One WidthUnit is shared by all four widths of a lamp, so all four texts are
                // refreshed. DelayUnit affects only the single delay text.
                case "Light1WidthUnit":
                    {
                        RaisePropertyChanged(() => Light1Width);
                        RaisePropertyChanged(() => Light1Width2);
                        RaisePropertyChanged(() => Light1Width3);
                        RaisePropertyChanged(() => Light1Width4);
                        break;
                    }
                case "Light2Polarity":
                    {
                        RaisePropertyChanged(() => Trigger2Polarity);
                        break;
                    }
                case "Light2Select":
                    {
                        RaisePropertyChanged(() => Light2SelectBrush);
                        RaisePropertyChanged(() => Light2Trigger1Waveform1Brush);
                        RaisePropertyChanged(() => Light2Trigger2Waveform1Brush);
                        RaisePropertyChanged(() => Light2Waveform1Trigger);
                        break;
                    }
                case "Light2Select2":
                    {
                        RaisePropertyChanged(() => Light2Select2Brush);
                        RaisePropertyChanged(() => Light2Trigger1Waveform2Brush);
                        RaisePropertyChanged(() => Light2Trigger2Waveform2Brush);
                        RaisePropertyChanged(() => Light2Waveform2Trigger);
                        break;
                    }
                case "Light2Select3":
                    {
                        RaisePropertyChanged(() => Light2Select3Brush);
                        RaisePropertyChanged(() => Light2Trigger1Waveform3Brush);
                        RaisePropertyChanged(() => Light2Trigger2Waveform3Brush);
                        RaisePropertyChanged(() => Light2Waveform3Trigger);
                        break;
                    }
                case "Light2Select4":
                    {
                        RaisePropertyChanged(() => Light2Select4Brush);
                        RaisePropertyChanged(() => Light2Trigger1Waveform4Brush);
                        RaisePropertyChanged(() => Light2Trigger2Waveform4Brush);
                        RaisePropertyChanged(() => Light2Waveform4Trigger);
                        break;
                    }
                case "Light2DelayUnit":
                    {
                        RaisePropertyChanged(() => Light2Delay);
                        break;
                    }
                case "Light2WidthUnit":
                    {
                        RaisePropertyChanged(() => Light2Width);
                        RaisePropertyChanged(() => Light2Width2);
                        RaisePropertyChanged(() => Light2Width3);
                        RaisePropertyChanged(() => Light2Width4);
                        break;
                    }
            }
        }

        public OppdClass Current
        {
            get
            {
                // Creates a default device on first read, so the getters never dereference null.
                // Assigning null makes the next read create a fresh default one.
                if (_Current == null)
                {
                    _Current = new OPPD_IO.OppdClass();
                }
                return _Current;
            }
            set
            {
                // There is no equality check, so every assignment raises all notifications, even
                // when the same object is assigned again. The empty property name raised last is
                // the INotifyPropertyChanged convention for "all properties", which makes WPF
                // re-read every binding on this object.
                _Current = value;
                RaisePropertyChanged(() => Light1Delay);
                RaisePropertyChanged(() => Light1Volume);
                RaisePropertyChanged(() => Light1Volume2);
                RaisePropertyChanged(() => Light1Volume3);
                RaisePropertyChanged(() => Light1Volume4);
                RaisePropertyChanged(() => Light1Width);
                RaisePropertyChanged(() => Light1Width2);
                RaisePropertyChanged(() => Light1Width3);
                RaisePropertyChanged(() => Light1Width4);
                RaisePropertyChanged(() => Light2Delay);
                RaisePropertyChanged(() => Light2Volume);
                RaisePropertyChanged(() => Light2Volume2);
                RaisePropertyChanged(() => Light2Volume3);
                RaisePropertyChanged(() => Light2Volume4);
                RaisePropertyChanged(() => Light2Width);
                RaisePropertyChanged(() => Light2Width2);
                RaisePropertyChanged(() => Light2Width3);
                RaisePropertyChanged(() => Light2Width4);
                // 極性・選択・トリガー・波形の表示も新しい機器の値にする
                RaisePropertyChanged(string.Empty);
            }
        }

        // ライト端子の色を取得
        private System.Windows.Media.Brush GetLightOutputBrush(bool select)
        {
            // Output terminal colour: DarkMagenta when the select flag is true, DarkCyan when it
            // is false.
            if (select == false)
            {
                return System.Windows.Media.Brushes.DarkCyan;
            }
            else
            {
                return System.Windows.Media.Brushes.DarkMagenta;
            }
        }

        // トリガー/スタートの色を取得
        private System.Windows.Media.Brush GetTriggerBrush(bool select)
        {
            // Black when the flag is true, LightGray when it is false. Callers pass Select for the
            // TRIG IN2 waveform and !Select for TRIG IN1, so exactly one of a slot's two trigger
            // waveforms is black at a time.
            if (select == false)
            {
                return System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                return System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Vertical offset bound to a slot's output: -30 when the select flag is true and -130 when
        /// it is false, 100 units apart.
        /// </summary>
        private int GetLightOutputLine(bool select)
        {
            if (select == false)
            {
                return -130;
            }
            else
            {
                return -30;
            }
        }

        // 時間単位を表現する文字列を返す(適当)
        private string DelayTimeToString(int value, TimeUnit unit)
        {
            string unitString;
            // Builds the number followed by a unit suffix. For MICRO_SEC a positive value gets an
            // extra "0" before the suffix, so 5 becomes "50μs", while 0 gives "0μs" and -3 gives
            // "-3μs". MILLI_SEC only appends "ms", so 5 becomes "5ms".
            switch (unit)
            {
                case TimeUnit.MICRO_SEC:
                    unitString = (value > 0 ? "0" : "") + "μs";
                    break;
                case TimeUnit.MILLI_SEC:
                    unitString = "ms";
                    break;
                default:
                    // Any other unit throws ArgumentException, which escapes from the display
                    // property getter that called this method.
                    throw new ArgumentException();
            }
            return value.ToString() + unitString;
        }

        // 時間単位となることもある値を時間単位表現にして返す(ほんとに適当)
        private string WidthTimeToString(int value, TimeUnit unit)
        {
            // Zero shows as "Free" whatever the unit. Any other value is formatted like a delay,
            // so 12 in MICRO_SEC shows as "120μs".
            if (value == 0)
            {
                return "Free";
            }
            else
            {
                return DelayTimeToString(value, unit);
            }
        }

        // 表示用プロパティ
        public string Light1Delay
        {
            get
            {
                // The delay uses its own DelayUnit, unlike the widths, which share WidthUnit.
                return DelayTimeToString(Current.Lamp1.Delay, Current.Lamp1.DelayUnit);
            }
        }
        public string Light1Volume
        {
            get
            {
                // The volume texts are plain ToString of the lamp values, with no unit added.
                return Current.Lamp1.Light.ToString();
            }
        }
        public string Light1Width
        {
            get
            {
                // Each of the four width texts pairs its own Width field with the lamp's shared
                // WidthUnit.
                return WidthTimeToString(Current.Lamp1.Width, Current.Lamp1.WidthUnit);
            }
        }
        public string Light1Volume2
        {
            get
            {
                return Current.Lamp1.Light2.ToString();
            }
        }
        public string Light1Width2
        {
            get
            {
                return WidthTimeToString(Current.Lamp1.Width2, Current.Lamp1.WidthUnit);
            }
        }
        public string Light1Volume3
        {
            get
            {
                return Current.Lamp1.Light3.ToString();
            }
        }
        public string Light1Width3
        {
            get
            {
                return WidthTimeToString(Current.Lamp1.Width3, Current.Lamp1.WidthUnit);
            }
        }
        public string Light1Volume4
        {
            get
            {
                return Current.Lamp1.Light4.ToString();
            }
        }
        public string Light1Width4
        {
            get
            {
                return WidthTimeToString(Current.Lamp1.Width4, Current.Lamp1.WidthUnit);
            }
        }
        public System.Windows.Media.Brush Light1SelectBrush
        {
            get
            {
                // Colour of slot 1's output. Slots 2 to 4 read Select2 to Select4 in the same way.
                return GetLightOutputBrush(Current.Lamp1.Select);
            }
        }
        public System.Windows.Media.Brush Light1Select2Brush
        {
            get
            {
                return GetLightOutputBrush(Current.Lamp1.Select2);
            }
        }
        public System.Windows.Media.Brush Light1Select3Brush
        {
            get
            {
                return GetLightOutputBrush(Current.Lamp1.Select3);
            }
        }
        public System.Windows.Media.Brush Light1Select4Brush {
            get
            {
                return GetLightOutputBrush(Current.Lamp1.Select4);
            }
        }
        public string Light2Delay
        {
            get
            {
                // The lamp 2 properties mirror lamp 1, reading Lamp2 instead of Lamp1.
                return DelayTimeToString(Current.Lamp2.Delay, Current.Lamp2.DelayUnit);
            }
        }

        public string Light2Volume
        {
            get
            {
                return Current.Lamp2.Light.ToString();
            }
        }
        
        public string Light2Width
        {
            get
            {
                return WidthTimeToString(Current.Lamp2.Width, Current.Lamp2.WidthUnit);
            }
        }
        public string Light2Volume2
        {
            get
            {
                return Current.Lamp2.Light2.ToString();
            }
        }
        public string Light2Width2
        {
            get
            {
                return WidthTimeToString(Current.Lamp2.Width2, Current.Lamp2.WidthUnit);
            }
        }
        public string Light2Volume3
        {
            get
            {
                return Current.Lamp2.Light3.ToString();
            }
        }
        public string Light2Width3
        {
            get
            {
                return WidthTimeToString(Current.Lamp2.Width3, Current.Lamp2.WidthUnit);
            }
        }
        public string Light2Volume4
        {
            get
            {
                return Current.Lamp2.Light4.ToString();
            }
        }
        public string Light2Width4
        {
            get
            {
                return WidthTimeToString(Current.Lamp2.Width4, Current.Lamp2.WidthUnit);
            }
        }
        public System.Windows.Media.Brush Light2SelectBrush
        {
            get
            {
                return GetLightOutputBrush(Current.Lamp2.Select);
            }
        }
        public System.Windows.Media.Brush Light2Select2Brush
        {
            get
            {
                return GetLightOutputBrush(Current.Lamp2.Select2);
            }
        }
        public System.Windows.Media.Brush Light2Select3Brush
        {
            get
            {
                return GetLightOutputBrush(Current.Lamp2.Select3);
            }
        }
        public System.Windows.Media.Brush Light2Select4Brush
        {
            get
            {
                return GetLightOutputBrush(Current.Lamp2.Select4);
            }
        }

        // ウィンドウタイトル
        public string SequenceWindowTitle
        {
            get
            {
                // Read from the resources on every get, so it follows the culture in effect when
                // the binding reads it.
                return Properties.Resources.SequenceWindowTitle;
            }
        }

        // トリガー極性
        public bool Trigger1Polarity
        {
            get
            {
                // Refreshed when the parent reports Light1Polarity or when Current is assigned.
                return Current.Lamp1.Polarity;
            }
        }
        /// <summary>
        /// Start points of trigger 1's four waveforms; they are set once in the constructor.
        /// </summary>
        public System.Windows.Point Trigger1Waveform1 { get; private set; }
        public System.Windows.Point Trigger1Waveform2 { get; private set; }
        public System.Windows.Point Trigger1Waveform3 { get; private set; }
        public System.Windows.Point Trigger1Waveform4 { get; private set; }

        // トリガー極性
        public bool Trigger2Polarity
        {
            get
            {
                return Current.Lamp2.Polarity;
            }
        }
        public System.Windows.Point Trigger2Waveform1 { get; private set; }
        public System.Windows.Point Trigger2Waveform2 { get; private set; }
        public System.Windows.Point Trigger2Waveform3 { get; private set; }
        public System.Windows.Point Trigger2Waveform4 { get; private set; }

        // TRIG IN1の波形
        public System.Windows.Media.Brush Light1Trigger1Waveform1Brush
        {
            get
            {
                // The flag is negated, so TRIG IN1's waveform is black when Select is false.
                return GetTriggerBrush(!Current.Lamp1.Select);
            }
        }
        public System.Windows.Media.Brush Light1Trigger1Waveform2Brush
        {
            get
            {
                return GetTriggerBrush(!Current.Lamp1.Select2);
            }
        }
        public System.Windows.Media.Brush Light1Trigger1Waveform3Brush
        {
            get
            {
                return GetTriggerBrush(!Current.Lamp1.Select3);
            }
        }
        public System.Windows.Media.Brush Light1Trigger1Waveform4Brush
        {
            get
            {
                return GetTriggerBrush(!Current.Lamp1.Select4);
            }
        }

        // TRIG IN2の波形
        public System.Windows.Media.Brush Light1Trigger2Waveform1Brush
        {
            get
            {
                // The flag is not negated, so TRIG IN2's waveform is black when Select is true.
                return GetTriggerBrush(Current.Lamp1.Select);
            }
        }
        public System.Windows.Media.Brush Light1Trigger2Waveform2Brush
        {
            get
            {
                return GetTriggerBrush(Current.Lamp1.Select2);
            }
        }
        public System.Windows.Media.Brush Light1Trigger2Waveform3Brush
        {
            get
            {
                return GetTriggerBrush(Current.Lamp1.Select3);
            }
        }
        public System.Windows.Media.Brush Light1Trigger2Waveform4Brush
        {
            get
            {
                return GetTriggerBrush(Current.Lamp1.Select4);
            }
        }

        // TRIG IN1の波形
        public System.Windows.Media.Brush Light2Trigger1Waveform1Brush
        {
            get
            {
                return GetTriggerBrush(!Current.Lamp2.Select);
            }
        }
        public System.Windows.Media.Brush Light2Trigger1Waveform2Brush
        {
            get
            {
                return GetTriggerBrush(!Current.Lamp2.Select2);
            }
        }
        public System.Windows.Media.Brush Light2Trigger1Waveform3Brush
        {
            get
            {
                return GetTriggerBrush(!Current.Lamp2.Select3);
            }
        }
        public System.Windows.Media.Brush Light2Trigger1Waveform4Brush
        {
            get
            {
                return GetTriggerBrush(!Current.Lamp2.Select4);
            }
        }

        // TRIG IN2の波形
        public System.Windows.Media.Brush Light2Trigger2Waveform1Brush
        {
            get
            {
                return GetTriggerBrush(Current.Lamp2.Select);
            }
        }
        public System.Windows.Media.Brush Light2Trigger2Waveform2Brush
        {
            get
            {
                return GetTriggerBrush(Current.Lamp2.Select2);
            }
        }
        public System.Windows.Media.Brush Light2Trigger2Waveform3Brush
        {
            get
            {
                return GetTriggerBrush(Current.Lamp2.Select3);
            }
        }
        public System.Windows.Media.Brush Light2Trigger2Waveform4Brush
        {
            get
            {
                return GetTriggerBrush(Current.Lamp2.Select4);
            }
        }

        public int Light1Waveform1Trigger
        {
            get
            {
                // Reads the same flag as Light1SelectBrush, so a slot's colour and offset change
                // together; "Light1Select" refreshes both.
                return GetLightOutputLine(Current.Lamp1.Select);
            }
        }
        public int Light1Waveform2Trigger
        {
            get
            {
                return GetLightOutputLine(Current.Lamp1.Select2);
            }
        }
        public int Light1Waveform3Trigger
        {
            get
            {
                return GetLightOutputLine(Current.Lamp1.Select3);
            }
        }
        public int Light1Waveform4Trigger
        {
            get
            {
                return GetLightOutputLine(Current.Lamp1.Select4);
            }
        }

        /// <summary>
        /// Lamp 2 offsets follow the same mapping, driven by Select to Select4 of Lamp2.
        /// </summary>
        public int Light2Waveform1Trigger
        {
            get
            {
                return GetLightOutputLine(Current.Lamp2.Select);
            }
        }
        public int Light2Waveform2Trigger
        {
            get
            {
                return GetLightOutputLine(Current.Lamp2.Select2);
            }
        }
        public int Light2Waveform3Trigger
        {
            get
            {
                return GetLightOutputLine(Current.Lamp2.Select3);
            }
        }
        public int Light2Waveform4Trigger
        {
            get
            {
                return GetLightOutputLine(Current.Lamp2.Select4);
            }
        }
    }
}
