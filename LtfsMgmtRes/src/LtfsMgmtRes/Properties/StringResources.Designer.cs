namespace LtfsMgmtRes.Properties {
    /// <summary>
    ///   レソース参照などの操作を行う、型指定されたレソース クラス。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LtfsMgmtRes.Properties.StringResources", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、現在のスレッドの CurrentUICulture
        ///   プロパティをすべての資源参照に対してオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string cmdAssign_Help_Description {
            get {
                return ResourceManager.GetString("cmdAssign_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdAssign_Help_Summary {
            get {
                return ResourceManager.GetString("cmdAssign_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdAssign_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdAssign_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdCheck_Help_Description {
            get {
                return ResourceManager.GetString("cmdCheck_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdCheck_Help_Summary {
            get {
                return ResourceManager.GetString("cmdCheck_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdCheck_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdCheck_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdDrives_Header_Address {
            get {
                return ResourceManager.GetString("cmdDrives_Header_Address", resourceCulture);
            }
        }
        
        public static string cmdDrives_Header_Assigned {
            get {
                return ResourceManager.GetString("cmdDrives_Header_Assigned", resourceCulture);
            }
        }
        
        public static string cmdDrives_Header_Separator {
            get {
                return ResourceManager.GetString("cmdDrives_Header_Separator", resourceCulture);
            }
        }
        
        public static string cmdDrives_Header_Serial {
            get {
                return ResourceManager.GetString("cmdDrives_Header_Serial", resourceCulture);
            }
        }
        
        public static string cmdDrives_Header_Status {
            get {
                return ResourceManager.GetString("cmdDrives_Header_Status", resourceCulture);
            }
        }
        
        public static string cmdDrives_Help_Description {
            get {
                return ResourceManager.GetString("cmdDrives_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdDrives_Help_Summary {
            get {
                return ResourceManager.GetString("cmdDrives_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdDrives_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdDrives_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdDrives_Line_Format {
            get {
                return ResourceManager.GetString("cmdDrives_Line_Format", resourceCulture);
            }
        }
        
        public static string cmdEject_Help_Description {
            get {
                return ResourceManager.GetString("cmdEject_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdEject_Help_Summary {
            get {
                return ResourceManager.GetString("cmdEject_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdEject_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdEject_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdFormat_Help_Description {
            get {
                return ResourceManager.GetString("cmdFormat_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdFormat_Help_Summary {
            get {
                return ResourceManager.GetString("cmdFormat_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdFormat_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdFormat_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdLeDrives_Header_Separator {
            get {
                return ResourceManager.GetString("cmdLeDrives_Header_Separator", resourceCulture);
            }
        }
        
        public static string cmdLeDrives_Help_Description {
            get {
                return ResourceManager.GetString("cmdLeDrives_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdLeDrives_Help_Summary {
            get {
                return ResourceManager.GetString("cmdLeDrives_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdLeDrives_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdLeDrives_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdLeUnmount_Help_Description {
            get {
                return ResourceManager.GetString("cmdLeUnmount_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdLeUnmount_Help_Summary {
            get {
                return ResourceManager.GetString("cmdLeUnmount_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdLeUnmount_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdLeUnmount_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdLoad_Help_Description {
            get {
                return ResourceManager.GetString("cmdLoad_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdLoad_Help_Summary {
            get {
                return ResourceManager.GetString("cmdLoad_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdLoad_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdLoad_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdRollback_Header_DateTime {
            get {
                return ResourceManager.GetString("cmdRollback_Header_DateTime", resourceCulture);
            }
        }
        
        public static string cmdRollback_Header_Generations {
            get {
                return ResourceManager.GetString("cmdRollback_Header_Generations", resourceCulture);
            }
        }
        
        public static string cmdRollback_Header_Separator {
            get {
                return ResourceManager.GetString("cmdRollback_Header_Separator", resourceCulture);
            }
        }
        
        public static string cmdRollback_Help_Description {
            get {
                return ResourceManager.GetString("cmdRollback_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdRollback_Help_Summary {
            get {
                return ResourceManager.GetString("cmdRollback_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdRollback_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdRollback_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdRollback_Line_Format {
            get {
                return ResourceManager.GetString("cmdRollback_Line_Format", resourceCulture);
            }
        }
        
        public static string cmdUnassign_Help_Description {
            get {
                return ResourceManager.GetString("cmdUnassign_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdUnassign_Help_Summary {
            get {
                return ResourceManager.GetString("cmdUnassign_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdUnassign_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdUnassign_Help_Syntax", resourceCulture);
            }
        }
        
        public static string cmdUnformat_Help_Description {
            get {
                return ResourceManager.GetString("cmdUnformat_Help_Description", resourceCulture);
            }
        }
        
        public static string cmdUnformat_Help_Summary {
            get {
                return ResourceManager.GetString("cmdUnformat_Help_Summary", resourceCulture);
            }
        }
        
        public static string cmdUnformat_Help_Syntax {
            get {
                return ResourceManager.GetString("cmdUnformat_Help_Syntax", resourceCulture);
            }
        }
        
        public static string ErrMsgBoxCaption {
            get {
                return ResourceManager.GetString("ErrMsgBoxCaption", resourceCulture);
            }
        }
        
        public static string formCancelShutdown_WarnMedia_Text {
            get {
                return ResourceManager.GetString("formCancelShutdown_WarnMedia_Text", resourceCulture);
            }
        }
        
        public static string formCancelShutdown_WarnMount_Text {
            get {
                return ResourceManager.GetString("formCancelShutdown_WarnMount_Text", resourceCulture);
            }
        }
        
        public static string formCheck_BaseFirmwareLevel {
            get {
                return ResourceManager.GetString("formCheck_BaseFirmwareLevel", resourceCulture);
            }
        }
        
        public static string formCheck_Date_Label {
            get {
                return ResourceManager.GetString("formCheck_Date_Label", resourceCulture);
            }
        }
        
        public static string formCheck_Status_Consistent {
            get {
                return ResourceManager.GetString("formCheck_Status_Consistent", resourceCulture);
            }
        }
        
        public static string formCheck_Status_Fail {
            get {
                return ResourceManager.GetString("formCheck_Status_Fail", resourceCulture);
            }
        }
        
        public static string formCheck_Status_Repaired {
            get {
                return ResourceManager.GetString("formCheck_Status_Repaired", resourceCulture);
            }
        }
        
        public static string formComplete_CloseButton_Text {
            get {
                return ResourceManager.GetString("formComplete_CloseButton_Text", resourceCulture);
            }
        }
        
        public static string formComplete_Format_Label1 {
            get {
                return ResourceManager.GetString("formComplete_Format_Label1", resourceCulture);
            }
        }
        
        public static string formComplete_Format_Text1 {
            get {
                return ResourceManager.GetString("formComplete_Format_Text1", resourceCulture);
            }
        }
        
        public static string formComplete_Format_Text2 {
            get {
                return ResourceManager.GetString("formComplete_Format_Text2", resourceCulture);
            }
        }
        
        public static string formComplete_Format_Title {
            get {
                return ResourceManager.GetString("formComplete_Format_Title", resourceCulture);
            }
        }
        
        public static string formComplete_OKButton_Text {
            get {
                return ResourceManager.GetString("formComplete_OKButton_Text", resourceCulture);
            }
        }
        
        public static string formComplete_Rollback_Text {
            get {
                return ResourceManager.GetString("formComplete_Rollback_Text", resourceCulture);
            }
        }
        
        public static string formComplete_Rollback_Title {
            get {
                return ResourceManager.GetString("formComplete_Rollback_Title", resourceCulture);
            }
        }
        
        public static string formComplete_Unformat_Label1 {
            get {
                return ResourceManager.GetString("formComplete_Unformat_Label1", resourceCulture);
            }
        }
        
        public static string formConfigure_DriveState_In_use {
            get {
                return ResourceManager.GetString("formConfigure_DriveState_In_use", resourceCulture);
            }
        }
        
        public static string formConfigure_DriveState_MultiPath {
            get {
                return ResourceManager.GetString("formConfigure_DriveState_MultiPath", resourceCulture);
            }
        }
        
        public static string formConfigure_DriveState_New {
            get {
                return ResourceManager.GetString("formConfigure_DriveState_New", resourceCulture);
            }
        }
        
        public static string formConfigure_Label1_1 {
            get {
                return ResourceManager.GetString("formConfigure_Label1_1", resourceCulture);
            }
        }
        
        public static string formConfigure_Label1_2 {
            get {
                return ResourceManager.GetString("formConfigure_Label1_2", resourceCulture);
            }
        }
        
        public static string formConfigure_WarnDup_Text {
            get {
                return ResourceManager.GetString("formConfigure_WarnDup_Text", resourceCulture);
            }
        }
        
        public static string formConfigure_WarnReserved_Text {
            get {
                return ResourceManager.GetString("formConfigure_WarnReserved_Text", resourceCulture);
            }
        }
        
        public static string formConfirm_Check_Text {
            get {
                return ResourceManager.GetString("formConfirm_Check_Text", resourceCulture);
            }
        }
        
        public static string formConfirm_Check_Title {
            get {
                return ResourceManager.GetString("formConfirm_Check_Title", resourceCulture);
            }
        }
        
        public static string formConfirm_CheckEODMissing_Text {
            get {
                return ResourceManager.GetString("formConfirm_CheckEODMissing_Text", resourceCulture);
            }
        }
        
        public static string formConfirm_CheckVersion_Text {
            get {
                return ResourceManager.GetString("formConfirm_CheckVersion_Text", resourceCulture);
            }
        }
        
        public static string formConfirm_Default_Status {
            get {
                return ResourceManager.GetString("formConfirm_Default_Status", resourceCulture);
            }
        }
        
        public static string formConfirm_Eject_Text {
            get {
                return ResourceManager.GetString("formConfirm_Eject_Text", resourceCulture);
            }
        }
        
        public static string formConfirm_Eject_Title {
            get {
                return ResourceManager.GetString("formConfirm_Eject_Title", resourceCulture);
            }
        }
        
        public static string formConfirm_Format_Text {
            get {
                return ResourceManager.GetString("formConfirm_Format_Text", resourceCulture);
            }
        }
        
        public static string formConfirm_Format_Title {
            get {
                return ResourceManager.GetString("formConfirm_Format_Title", resourceCulture);
            }
        }
        
        public static string formConfirm_Rollback_Title {
            get {
                return ResourceManager.GetString("formConfirm_Rollback_Title", resourceCulture);
            }
        }
        
        public static string formConfirm_RollbackStart_Text {
            get {
                return ResourceManager.GetString("formConfirm_RollbackStart_Text", resourceCulture);
            }
        }
        
        public static string formConfirm_RollbackUnmount_Text {
            get {
                return ResourceManager.GetString("formConfirm_RollbackUnmount_Text", resourceCulture);
            }
        }
        
        public static string formEject_UsageText {
            get {
                return ResourceManager.GetString("formEject_UsageText", resourceCulture);
            }
        }
        
        public static string formEject_UsageTitle {
            get {
                return ResourceManager.GetString("formEject_UsageTitle", resourceCulture);
            }
        }
        
        public static string formFormat_WarnFilterLength_Text {
            get {
                return ResourceManager.GetString("formFormat_WarnFilterLength_Text", resourceCulture);
            }
        }
        
        public static string formFormat_WarnFilterLength_Title {
            get {
                return ResourceManager.GetString("formFormat_WarnFilterLength_Title", resourceCulture);
            }
        }
        
        public static string formFormat_WarnInvalidSerial_Text {
            get {
                return ResourceManager.GetString("formFormat_WarnInvalidSerial_Text", resourceCulture);
            }
        }
        
        public static string formFormat_WarnInvalidSerial_Title {
            get {
                return ResourceManager.GetString("formFormat_WarnInvalidSerial_Title", resourceCulture);
            }
        }
        
        public static string formFormat_WarnInvalidSizeFilter_Text {
            get {
                return ResourceManager.GetString("formFormat_WarnInvalidSizeFilter_Text", resourceCulture);
            }
        }
        
        public static string formFormat_WarnInvalidSizeFilter_Title {
            get {
                return ResourceManager.GetString("formFormat_WarnInvalidSizeFilter_Title", resourceCulture);
            }
        }
        
        public static string formFormat_WarnInvalidVolume_Text {
            get {
                return ResourceManager.GetString("formFormat_WarnInvalidVolume_Text", resourceCulture);
            }
        }
        
        public static string formFormat_WarnInvalidVolume_Title {
            get {
                return ResourceManager.GetString("formFormat_WarnInvalidVolume_Title", resourceCulture);
            }
        }
        
        public static string formFormat_WarnNameFilterNoSize_Text {
            get {
                return ResourceManager.GetString("formFormat_WarnNameFilterNoSize_Text", resourceCulture);
            }
        }
        
        public static string formFormat_WarnNameFilterNoSize_Title {
            get {
                return ResourceManager.GetString("formFormat_WarnNameFilterNoSize_Title", resourceCulture);
            }
        }
        
        public static string formFormat_WarnTooLongNameFilter_Text {
            get {
                return ResourceManager.GetString("formFormat_WarnTooLongNameFilter_Text", resourceCulture);
            }
        }
        
        public static string formFormat_WarnTooLongNameFilter_Title {
            get {
                return ResourceManager.GetString("formFormat_WarnTooLongNameFilter_Title", resourceCulture);
            }
        }
        
        public static string formLoad_UsageText {
            get {
                return ResourceManager.GetString("formLoad_UsageText", resourceCulture);
            }
        }
        
        public static string formLoad_UsageTitle {
            get {
                return ResourceManager.GetString("formLoad_UsageTitle", resourceCulture);
            }
        }
        
        public static string formUsage_1_Text {
            get {
                return ResourceManager.GetString("formUsage_1_Text", resourceCulture);
            }
        }
        
        public static string formUsage_1_Title {
            get {
                return ResourceManager.GetString("formUsage_1_Title", resourceCulture);
            }
        }
        
        public static string formWait_Check_Checking_Status {
            get {
                return ResourceManager.GetString("formWait_Check_Checking_Status", resourceCulture);
            }
        }
        
        public static string formWait_Check_Checking_Text {
            get {
                return ResourceManager.GetString("formWait_Check_Checking_Text", resourceCulture);
            }
        }
        
        public static string formWait_Check_Checking_Title {
            get {
                return ResourceManager.GetString("formWait_Check_Checking_Title", resourceCulture);
            }
        }
        
        public static string formWait_Configure_Applying_Text {
            get {
                return ResourceManager.GetString("formWait_Configure_Applying_Text", resourceCulture);
            }
        }
        
        public static string formWait_Configure_Applying_Title {
            get {
                return ResourceManager.GetString("formWait_Configure_Applying_Title", resourceCulture);
            }
        }
        
        public static string formWait_Configure_Retrieving_Text {
            get {
                return ResourceManager.GetString("formWait_Configure_Retrieving_Text", resourceCulture);
            }
        }
        
        public static string formWait_Configure_Retrieving_Title {
            get {
                return ResourceManager.GetString("formWait_Configure_Retrieving_Title", resourceCulture);
            }
        }
        
        public static string formWait_Ejecting_Status {
            get {
                return ResourceManager.GetString("formWait_Ejecting_Status", resourceCulture);
            }
        }
        
        public static string formWait_Ejecting_Text {
            get {
                return ResourceManager.GetString("formWait_Ejecting_Text", resourceCulture);
            }
        }
        
        public static string formWait_Ejecting_Title {
            get {
                return ResourceManager.GetString("formWait_Ejecting_Title", resourceCulture);
            }
        }
        
        public static string formWait_Format_Formatting_Status {
            get {
                return ResourceManager.GetString("formWait_Format_Formatting_Status", resourceCulture);
            }
        }
        
        public static string formWait_Format_Formatting_Text {
            get {
                return ResourceManager.GetString("formWait_Format_Formatting_Text", resourceCulture);
            }
        }
        
        public static string formWait_Format_Formatting_Title {
            get {
                return ResourceManager.GetString("formWait_Format_Formatting_Title", resourceCulture);
            }
        }
        
        public static string formWait_Initializing_Status {
            get {
                return ResourceManager.GetString("formWait_Initializing_Status", resourceCulture);
            }
        }
        
        public static string formWait_Loading_Text {
            get {
                return ResourceManager.GetString("formWait_Loading_Text", resourceCulture);
            }
        }
        
        public static string formWait_Loading_Title {
            get {
                return ResourceManager.GetString("formWait_Loading_Title", resourceCulture);
            }
        }
        
        public static string formWait_Mounting_Status {
            get {
                return ResourceManager.GetString("formWait_Mounting_Status", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Canceling_Text {
            get {
                return ResourceManager.GetString("formWait_Rollback_Canceling_Text", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Canceling_Titile {
            get {
                return ResourceManager.GetString("formWait_Rollback_Canceling_Titile", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Retrieving_Status {
            get {
                return ResourceManager.GetString("formWait_Rollback_Retrieving_Status", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Retrieving_Text {
            get {
                return ResourceManager.GetString("formWait_Rollback_Retrieving_Text", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Retrieving_Titile {
            get {
                return ResourceManager.GetString("formWait_Rollback_Retrieving_Titile", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Rollingback_Status {
            get {
                return ResourceManager.GetString("formWait_Rollback_Rollingback_Status", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Rollingback_Text {
            get {
                return ResourceManager.GetString("formWait_Rollback_Rollingback_Text", resourceCulture);
            }
        }
        
        public static string formWait_Rollback_Rollingback_Title {
            get {
                return ResourceManager.GetString("formWait_Rollback_Rollingback_Title", resourceCulture);
            }
        }
        
        public static string formWait_Unmounting_Status {
            get {
                return ResourceManager.GetString("formWait_Unmounting_Status", resourceCulture);
            }
        }
        
        public static string FriendlyDeviceName {
            get {
                return ResourceManager.GetString("FriendlyDeviceName", resourceCulture);
            }
        }
        
        public static string operationCheck {
            get {
                return ResourceManager.GetString("operationCheck", resourceCulture);
            }
        }
        
        public static string operationEject {
            get {
                return ResourceManager.GetString("operationEject", resourceCulture);
            }
        }
        
        public static string operationFormat {
            get {
                return ResourceManager.GetString("operationFormat", resourceCulture);
            }
        }
        
        public static string operationRollback {
            get {
                return ResourceManager.GetString("operationRollback", resourceCulture);
            }
        }
        
        public static string operationUnformat {
            get {
                return ResourceManager.GetString("operationUnformat", resourceCulture);
            }
        }
    }
}
