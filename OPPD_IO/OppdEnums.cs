/*
 * Codes and option lists shared by the OPPD protocol code and the utility: command words for
 * request frames, parameter numbers, and small enums whose numeric values are positions in the
 * utility's semicolon-separated selection lists.
 */
namespace BELTEDOR.OPPD_IO
{
    /// <summary>
    /// OPPDコントローラのコマンドフレーム(英字1文字+サブ番号)
    /// </summary>
    public enum CommandFrame : ushort
    {
        /// <summary>
        /// Each value is an ASCII letter in the high byte and a sub-number in the low byte, as in
        /// the summary: 0x53 is 'S', so STAT is 'S' with 0, and BACC 0x4201 is 'B' with sub-number
        /// 1.
        /// </summary>
        STAT = 0x5300,  // 状態取得
        BACG = 0x4200,  // 保存値の読出し
        BACC = 0x4201,  // 現在値の読出し
        SAVG = 0x5700,  // 現在値と保存値の書込み
        SAVC = 0x5701,  // 現在値だけの書込み
        NETC = 0x4E00,  // ネットワーク設定
    }

    /// <summary>
    /// OPPDコントローラのパラメータ番号
    /// </summary>
    public enum ParamIndex : ushort
    {
        /// <summary>
        /// Numbers are not contiguous. The lamp 2 block mirrors lamp 1 shifted by 0x18: ランプ1幅1 0x18
        /// plus 0x18 gives ランプ2幅1 0x30.
        /// </summary>
        指令入力制御 = 0x01,
        操作ロック = 0x02,
        起動モード = 0x03,
        強制消灯 = 0x04,
        PWM周波数 = 0x05,
        指令入力フィルタ = 0x06,
        シーケンスL2リセット = 0x07,
        UDPポート = 0x08,
        ランプ1の要素数 = 0x09,

        ランプ1ポラリティ = 0x10,
        ランプ1幅単位 = 0x11,
        ランプ1遅延単位 = 0x12,
        ランプ1フィードバック = 0x13,
        ランプ1モニタ下限 = 0x14,
        ランプ1モニタ上限 = 0x15,
        ランプ1明るさ1 = 0x16,
        ランプ1Sel1 = 0x17,
        ランプ1幅1 = 0x18,
        ランプ1遅延 = 0x19,
        ランプ1明るさ2 = 0x1A,
        ランプ1Sel2 = 0x1B,
        ランプ1幅2 = 0x1C,
        ランプ1明るさ3 = 0x1D,
        ランプ1Sel3 = 0x1E,
        ランプ1幅3 = 0x1F,
        ランプ1明るさ4 = 0x20,
        ランプ1Sel4 = 0x21,
        ランプ1幅4 = 0x22,
        ランプ1Sel保持条件 = 0x23,
        ランプ1入力3以降の取扱い = 0x24,
        ランプ1Sel3ポラリティ反転 = 0x25,

        ランプ2ポラリティ = 0x28,
        ランプ2幅単位 = 0x29,
        ランプ2遅延単位 = 0x2A,
        ランプ2フィードバック = 0x2B,
        ランプ2モニタ下限 = 0x2C,
        ランプ2モニタ上限 = 0x2D,
        ランプ2明るさ1 = 0x2E,
        ランプ2Sel1 = 0x2F,
        ランプ2幅1 = 0x30,
        ランプ2遅延 = 0x31,
        ランプ2明るさ2 = 0x32,
        ランプ2Sel2 = 0x33,
        ランプ2幅2 = 0x34,
        ランプ2明るさ3 = 0x35,
        ランプ2Sel3 = 0x36,
        ランプ2幅3 = 0x37,
        ランプ2明るさ4 = 0x38,
        ランプ2Sel4 = 0x39,
        ランプ2幅4 = 0x3A,
        ランプ2Sel保持条件 = 0x3B,
        ランプ2入力3以降の取扱い = 0x3C,
        ランプ2Sel3ポラリティ反転 = 0x3D,

        ランプ1シリーズ = 0x40,
        ランプ2シリーズ = 0x4B,
        Software_Version = 0x4F,
        Software_SubVersion = 0x50,
    }

    /// <summary>
    /// 時間単位(TimeUnitSourceの並び)
    /// </summary>
    public enum TimeUnit : short
    {
        /// <summary>
        /// The two pairs are aliases sharing 0 and 1. Enum.GetNames therefore returns four names
        /// here, so TimeUnitSource can only be checked entry by entry, not by count.
        /// </summary>
        μs = 0,
        ms = 1,
        MICRO_SEC = 0,
        MILLI_SEC = 1,
    }

    /// <summary>
    /// PWM発振周波数(PwmFreqSourceの並び)
    /// </summary>
    public enum FreqUnit : short
    {
        /// <summary>
        /// Implicit values 0 to 3 are list positions in PwmFreqSource. Inserting or reordering
        /// members shifts what each selection means.
        /// </summary>
        F20kHz,
        F40kHz,
        F80kHz,
        F160kHz,
    }

    /// <summary>
    /// 指令入力フィルタ(InputFilterSourceの並び)
    /// </summary>
    public enum FilterUnit : short
    {
        F1us,
        F10us,
        F100us,
        F1ms,
    }

    /// <summary>
    /// フィードバックモード(OPPF FB 0..2)
    /// </summary>
    public enum FeedbackMode : short
    {
        /// <summary>
        /// Explicit 0 to 2, the range of the OPPF FB setting.
        /// </summary>
        モニタ = 0,
        フィードバック = 1,
        外部点灯制御 = 2,
    }

    /// <summary>
    /// 指令入力LOでの強制消灯
    /// </summary>
    public enum ForceTurn : short
    {
        禁止 = 0,
        LO一致で消灯 = 1,
    }
}
