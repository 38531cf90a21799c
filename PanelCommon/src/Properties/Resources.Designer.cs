namespace PanelCommon.Properties {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PanelCommon.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   リソースルックアップで使用する上書きするカレント スレッドの CurrentUICulture プロパティ。
        ///   指定したカルチャのテキストを検索します。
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
        ///   「重大(回復)」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string CheckFail_operational {
            get {
                return ResourceManager.GetString("CheckFail_operational", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「重大(回復不可能)」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string CheckFail_uncorrected {
            get {
                return ResourceManager.GetString("CheckFail_uncorrected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ｼｽﾃﾑﾘｿｰｽ不足」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string DriveInterface_1 {
            get {
                return ResourceManager.GetString("DriveInterface_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「軽度(クリーニング困難)」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string DriveInterface_2 {
            get {
                return ResourceManager.GetString("DriveInterface_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「LTFS ファイルシステムのバージョンが未定です。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60100 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「NamedPipe の Open に失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60110 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60110", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「NamedPipe への ConnectNamedPipe() に失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60111 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60111", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「NamedPipe への SetNamedPipeHandleState() に失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60113 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60113", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「NamedPipe への ReadFile に失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60114 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60114", resourceCulture);
            }
        }
        
        internal static string LogReport_MessageMap_60115 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60115", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「NamedPipe への WriteFile に失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60116 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60116", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「LTFSコンフィギュレーションパネルの設定値に異常があります。パネルを起動できません。詳細 {0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60120 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60120", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Peek Namepipe から読込んだデータが不正です。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60125 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60125", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Namepipe に対してハンドルの確保に失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60126 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60126", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Peek Namepipe の読み込みバッファ確保に失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60127 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60127", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Peek Namepipe の読み込みが失敗しました。{0} {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60128 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60128", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルでのFormat中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60130 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60130", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Formatパネルから受取ったExit値が成功値ではありません。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60131 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60131", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「FormatパネルへのExit値の通知が無いため異常終了しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60132 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60132", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルでのmkltfs中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60135 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60135", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「MK-LTFSパネルから受取ったExit値が成功値ではありません。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60136 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60136", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「MK-LTFSパネルへのExit値の通知が無いため異常終了しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60137 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60137", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルでのCheck中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60150 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60150", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Checkパネルから受取ったExit値が成功値ではありません。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60155 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60155", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「CheckパネルへのExit値の通知が無いため異常終了しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60160 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60160", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルからマウントコンポーネントへのデータ送信に失敗しました。{0} [{1}]」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60165 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60165", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「アンマウントコンポーネントへのデータ送信に失敗しました。{0} [{1}]」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60166 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60166", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルでのAdd/Edit中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60170 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60170", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Add/Editパネルから受取ったExit値が成功値ではありません。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60171 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60171", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Add/EditパネルへのExit値の通知が無いため異常終了しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60172 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60172", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルでの電源再投入起動中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60173 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60173", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「電源再投入起動パネルから受取ったExit値が成功値ではありません。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60174 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60174", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「電源再投入起動パネルへのExit値の通知が無いため異常終了しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60175 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60175", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルでのEject中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60180 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60180", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Ejectパネルから受取ったExit値が成功値ではありません。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60181 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60181", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「EjectパネルへのExit値の通知が無いため異常終了しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60182 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60182", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パネルでのBackup Proper中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60190 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60190", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Backup Properパネルから受取ったExit値が成功値ではありません。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60191 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60191", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Backup ProperパネルへのExit値の通知が無いため異常終了しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LogReport_MessageMap_60192 {
            get {
                return ResourceManager.GetString("LogReport_MessageMap_60192", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「メディアのマウントを要求しました。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsExeMessage_MountMedia {
            get {
                return ResourceManager.GetString("LtfsExeMessage_MountMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ドライブのシャットダウンを要求しました。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsExeMessage_TerminateDrive {
            get {
                return ResourceManager.GetString("LtfsExeMessage_TerminateDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「メディアのアンマウントを要求しました。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsExeMessage_UnmountMedia {
            get {
                return ResourceManager.GetString("LtfsExeMessage_UnmountMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「メディアのアンマウントを要求しました。メディアを自動的にイジェクトします。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsExeMessage_UnmountMedia4Eject {
            get {
                return ResourceManager.GetString("LtfsExeMessage_UnmountMedia4Eject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Check中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsTools_CheckError {
            get {
                return ResourceManager.GetString("LtfsTools_CheckError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Format中のエラーです。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsTools_FormatError {
            get {
                return ResourceManager.GetString("LtfsTools_FormatError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「{0}(ticket {1}, Exit値 {2})」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsTools_Kick {
            get {
                return ResourceManager.GetString("LtfsTools_Kick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfsck.exeの起動に失敗しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsTools_KickCheckExe_1 {
            get {
                return ResourceManager.GetString("LtfsTools_KickCheckExe_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「mkltfs.exeの起動に失敗しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsTools_KickFormatExe_1 {
            get {
                return ResourceManager.GetString("LtfsTools_KickFormatExe_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「戻り値がNullです。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string LtfsTools_NullReturn {
            get {
                return ResourceManager.GetString("LtfsTools_NullReturn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「NamedPipe {0} へのサーバーとしての接続を開始できません。バックエンドプロセスを再起動してください。詳細：ERROR_PIPE_BUSY」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string NamedPipe_OpenClient_1 {
            get {
                return ResourceManager.GetString("NamedPipe_OpenClient_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「IBM LTFS バックエンド」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_Backend_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_Backend_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「HPE LTFS バックエンド」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_Backend_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_Backend_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfsck.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_CheckExe_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_CheckExe_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「mkltfs.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_CheckExe_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_CheckExe_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfspkg.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_CheckPanel_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_CheckPanel_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfspkg.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_CheckPanel_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_CheckPanel_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「設定値の[BackendType]にIBM(ibm) と HPE(hpe) 以外が設定されています。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_ConfigPanel_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_ConfigPanel_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「設定値の[BackendType]からバックエンド名を取得できませんでした。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_ConfigPanel_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_ConfigPanel_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Cleaned」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_DeleteDeviceX {
            get {
                return ResourceManager.GetString("RegistryAccess_DeleteDeviceX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「デバイスタイプから型番を取得できませんでした。デバイスタイプ:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_DeviceName {
            get {
                return ResourceManager.GetString("RegistryAccess_DeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「設定値のデバイス情報から対応するデバイス型番を取得できませんでした。設定値のインターフェイス情報:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_DeviceTable_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_DeviceTable_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「SCSI/SAS」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_DriveInterface_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_DriveInterface_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「FC」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_DriveInterface_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_DriveInterface_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「mkltfs.exe の取得に失敗しました。詳細:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_FormatExe_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_FormatExe_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「mkltfs.exe の取得に失敗しました。詳細:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_FormatExe_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_FormatExe_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パッケージバージョンの読み込みに失敗しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_FormatVersion_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_FormatVersion_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「パッケージバージョンの読み込みに失敗しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_FormatVersion_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_FormatVersion_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ドライブレターの取得に失敗しました。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_GetDeviceIndex {
            get {
                return ResourceManager.GetString("RegistryAccess_GetDeviceIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「TapeVolumeInfoの取得に失敗しました。デバイスシリアル:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_GetTapeVolumeInfo {
            get {
                return ResourceManager.GetString("RegistryAccess_GetTapeVolumeInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「IBM LTFSで0行目,HPE LTFSで4行目を定義ファイルから抽出しました。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_InconsistencyReason_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_InconsistencyReason_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「プロダクトIDとベンダID[IBM LTFS(2.4.0.0) または HPE LTFS(3.5.0.0)]が見つかりません。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_InconsistencyReason_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_InconsistencyReason_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfs.exe の取得に失敗しました。詳細:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LibraryVersion_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_LibraryVersion_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfs.exe の取得に失敗しました。詳細:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LibraryVersion_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_LibraryVersion_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「設定値の読み込みに失敗しました。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LoadPanel_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_LoadPanel_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「設定値の読み込みに失敗しました。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LoadPanel_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_LoadPanel_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ログインユーザーと他のパネルのデバイス選択状態が―致しません。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LoginUser_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_LoginUser_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ログインユーザーと他のパネルのデバイス選択状態が―致しません。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LoginUser_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_LoginUser_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfs.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LtfsExe_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_LtfsExe_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfs.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LtfsExe_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_LtfsExe_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「LTFSバージョンの読み込みに失敗しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LtfsVersion_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_LtfsVersion_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「LTFSバージョンの読み込みに失敗しました。{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_LtfsVersion_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_LtfsVersion_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「メディアの状態の取得に失敗しました。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_MediaPresence_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_MediaPresence_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「メディアの状態の取得に失敗しました。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_MediaPresence_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_MediaPresence_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「登録データが空です。Add/Edit パネルで登録してください。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_NumOfDevices_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_NumOfDevices_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「[Device {0}] - {1}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_ReadDeviceX {
            get {
                return ResourceManager.GetString("RegistryAccess_ReadDeviceX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「RecentLogLevel にデフォルト値を設定できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_RecentLogLevel_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_RecentLogLevel_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「RecentLogLevel にデフォルト値を設定できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_RecentLogLevel_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_RecentLogLevel_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「RecentLog にデフォルト値を設定できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_RecentLogs_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_RecentLogs_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「RecentLog にデフォルト値を設定できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_RecentLogs_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_RecentLogs_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Rollbackパネルの起動に失敗しました。Rollbackパネルの条件を満たしていません。ミドルウェアの保存値が以下と一致する必要があります。デバイスがTS3310 HPE LTFS、TS1140、LTOです。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_RollbackPanel_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_RollbackPanel_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Rollbackパネルの起動に失敗しました。Rollbackパネルの条件を満たしていません。ミドルウェアの保存値が以下と一致する必要があります。デバイスがTS3310 HPE LTFS、TS1140、LTOです。」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_RollbackPanel_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_RollbackPanel_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「LTFS Configurator の現在のバージョンを取得できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_VersionPanel_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_VersionPanel_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「LTFS Configurator の現在のバージョンを取得できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_VersionPanel_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_VersionPanel_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfsweb.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_WebBrowser_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_WebBrowser_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「ltfsweb.exe」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_WebBrowser_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_WebBrowser_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「WorkDirectory にデフォルト値を設定できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_WorkDirectory_1 {
            get {
                return ResourceManager.GetString("RegistryAccess_WorkDirectory_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「WorkDirectory にデフォルト値を設定できませんでした。ドライブレター:{0}」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_WorkDirectory_2 {
            get {
                return ResourceManager.GetString("RegistryAccess_WorkDirectory_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「使用可」 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string RegistryAccess_WriteDeviceX {
            get {
                return ResourceManager.GetString("RegistryAccess_WriteDeviceX", resourceCulture);
            }
        }
    }
}
