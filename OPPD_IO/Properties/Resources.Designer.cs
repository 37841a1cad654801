namespace BELTEDOR.OPPD_IO.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BELTEDOR.OPPD_IO.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   「文字列はASCII文字配列である必要があります。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string AsciiString {
            get {
                return ResourceManager.GetString("AsciiString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「送信先アドレスバッファーの指定されたアドレスは有効な形式ではありません。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string BadAddressString {
            get {
                return ResourceManager.GetString("BadAddressString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ホストに、指定された名前はありません。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string BadHostName {
            get {
                return ResourceManager.GetString("BadHostName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「接続した先のホストが正しく応答しなかったので、接続できませんでした。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string ConnectTimeout {
            get {
                return ResourceManager.GetString("ConnectTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ネットワーク上で障害が発生しました。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string FailedNetwork {
            get {
                return ResourceManager.GetString("FailedNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「送信先アドレスバッファーの指定されたアドレスは有効な形式ではありません。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidAddressString {
            get {
                return ResourceManager.GetString("InvalidAddressString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「チェックサムが一致しません。デバイスにより使われたチェックサム:{0} 計算によって作られたチェックサム:{1}」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidChecksum {
            get {
                return ResourceManager.GetString("InvalidChecksum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「指定されたOPPFコマンドは使用できないコマンドです。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidOppfCommand {
            get {
                return ResourceManager.GetString("InvalidOppfCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「OPPFへ送信した値が正常ではありません。入力値:{0}」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidOppfValue {
            get {
                return ResourceManager.GetString("InvalidOppfValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「受信したコマンドにエラーがあります。受信コマンド:{0} 送信コマンド:{1}」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidRecvCommand {
            get {
                return ResourceManager.GetString("InvalidRecvCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「受信したデータの長さが規定外です。データ:{0} 期待された長さ:{1} 実際の長さ:{2}」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidRecvLength {
            get {
                return ResourceManager.GetString("InvalidRecvLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「状態データを受信できませんでした。受信データ:{0} OPPFステータス:{1}」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidRecvStatus {
            get {
                return ResourceManager.GetString("InvalidRecvStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「指定された引数{0}の長さが規定外です。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string InvalidStatusLength {
            get {
                return ResourceManager.GetString("InvalidStatusLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ホストアドレスが指定されていません。通信を開始できませんでした。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string LocalIPIsNull {
            get {
                return ResourceManager.GetString("LocalIPIsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「指定されたネットワークは使用できません。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string NetworkUnavailable {
            get {
                return ResourceManager.GetString("NetworkUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「指定されたIPアドレス:{0}のサブネットマスクを取得できませんでした。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string NotFoundSubnetMask {
            get {
                return ResourceManager.GetString("NotFoundSubnetMask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「キューを満たすことができないため、呼び出しが失敗しました。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string QueueFailed {
            get {
                return ResourceManager.GetString("QueueFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「操作が失敗しました。指定された応答時間内に応答がありませんでした。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string SocketTimedOut {
            get {
                return ResourceManager.GetString("SocketTimedOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「CreateHeader メソッドで受信バッファー:SubHeaderの処理中にエラーが発生しました。書き込み開始位置:{0} 差し替え長さ:{1} 置き換え:{2} 受信バッファー長:{3}」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string SubHeaderException {
            get {
                return ResourceManager.GetString("SubHeaderException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「指定されたプロパティは初期化されていません。」という型のローカライズされた文字列を取得します。
        /// </summary>
        internal static string UndefinedParameter {
            get {
                return ResourceManager.GetString("UndefinedParameter", resourceCulture);
            }
        }
    }
}
