/*
 * Loads a native tape driver library once per process and exposes its operations as static
 * wrappers. The static constructor reads the library path from a registry value, falling back to a
 * relative default, loads the library, calls its exported tape_dev_get_win_ops function and copies
 * the returned table of function pointers into sm_rsWinTapeOps as delegates. Any failure during
 * that setup is stored rather than thrown, and every wrapper rethrows it on each call. Each
 * wrapper passes a dotted SCSI address string to one table entry and turns any exception into a
 * CLtfsDriveInterfaceException built from the device object or the address.
 */
using System;
using System.Runtime.InteropServices;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Server
{
    ///********************************************************************
    /// <summary>
    /// ＰＩＮＶＯＫＥ、ＣＨＥＣＫドライバDLL(WINDOWS用)<br/>
    /// プロセス内で一度しかロードしない前提のシングルトン。<br/>
    /// Ｃ＃版mingwdll_interface_cs<br/>
    /// mingw用dllをコールするためのC#ラッパー<br/>
    /// Win32APIはInternalのラッパー(ファイル内でpublicだと文法エラー)、dllは本クラスがラップするかたち<br/>
    /// </summary>
    ///********************************************************************
    internal static class CLtfsDriverInterface
    {
        #region Delegate

        #region procs
        /// <summary>
        /// Signatures of entries in the native operations table; each takes the device as a dotted
        /// SCSI address string and returns an int status, which the wrappers that inspect it treat
        /// as success when it is 0.
        /// </summary>
        public delegate int DProcEject(
            string  device
            );
        public delegate int DProcCheck(
            string  device
            );
        public delegate int DProcGetInfo(
            string   devname,
            IntPtr   devinfo
            );
        /// <summary>
        /// Type of the exported function that returns a pointer to the operations table; only the
        /// static constructor uses it.
        /// </summary>
        private delegate IntPtr DTapeDevGetWinOps();
        /// <summary>
        /// The bool is passed by reference so the native side can write the current mode into the
        /// caller's variable.
        /// </summary>
        public delegate int DProcGetAppendOnlyMode(
            string device,
            ref bool enabled
            );
        public delegate int DProcSetAppendOnlyMode(
            string device,
            bool enable
            );
        #endregion
        #endregion

        #region structure bank
        // slmain_device_info 構造体定義
        public struct slmain_device_info 
        {
            /// <summary>
            /// Fields are marshalled in declaration order, so their order and buffer sizes must
            /// match the native struct; a non-zero value here means the drive supports LTFS.
            /// </summary>
            public char supported;

            /// <summary>
            /// ByValTStr embeds a fixed inline buffer: SLMAIN_DEVNAME_LEN 16 plus 1 gives 17
            /// characters, the extra one for the terminating null, and the marshalled string ends
            /// at the first null.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = SLMAIN_DEVNAME_LEN + 1)] 
			public String deviceName;

            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = SLMAIN_MODNAME_LEN + 1)]
            public String modelName;

            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = SLMAIN_VENNAME_LEN + 1)]
            public String vendorName;


            /// <summary>
            /// GetInfo never reads this value, but the field must stay so that the fields after it
            /// keep their offsets.
            /// </summary>
            public int internalDeviceNum;

            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = SLMAIN_FIRMWARE_LEN + 1)]
            public String firmVersion;

            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = TAPE_SERIAL_LEN_MAX + 1)]
            public String serialNumber;
        }
        // win_tape_ops 構造体定義
        public struct win_tape_ops
        {
            /// <summary>
            /// Each delegate field is filled by marshalling a native function pointer from the
            /// table, so the field order must match the native table slot by slot.
            /// </summary>
            public DProcEject eject;
            public DProcCheck check;
            public DProcGetInfo get_info;
            /// <summary>
            /// No wrapper calls this slot, but it takes up a pointer-sized position; removing it
            /// would shift get_append_only_mode and set_append_only_mode onto the wrong entries.
            /// </summary>
            public IntPtr tmp;
            public DProcGetAppendOnlyMode get_append_only_mode;
            public DProcSetAppendOnlyMode set_append_only_mode;
        }
        #endregion

        #region デリゲート定義
        //=========================================
        /// <summary>
        /// win_tape_ops 取得関数のデリゲート
        /// </summary>
        //=========================================
        private delegate IntPtr WIN_TAPE_OPS();
        #endregion

        #region 定数
        /// <summary>
        /// Maximum string lengths without the terminator; the struct buffers add 1, so
        /// TAPE_SERIAL_LEN_MAX 32 gives a 33-character serialNumber buffer.
        /// </summary>
        const int SLMAIN_DEVNAME_LEN   = 16;
        const int SLMAIN_MODNAME_LEN   = 16;
        const int SLMAIN_VENNAME_LEN   = 8;
        const int SLMAIN_FIRMWARE_LEN  = 8;
        const int TAPE_SERIAL_LEN_MAX  = 32;
        #endregion

        #region メタ変数
        /// <summary>
        /// Copy of the native operations table, filled once by the static constructor; it keeps
        /// null delegates when setup fails, which is why every wrapper checks sm_roInitialException
        /// first.
        /// </summary>
        static win_tape_ops sm_rsWinTapeOps;
        /// <summary>
        /// Null after a successful setup; otherwise it holds the exception raised during loading,
        /// and each wrapper rethrows it.
        /// </summary>
        static Exception sm_roInitialException;
        #endregion

        #region win32api
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr hModule,string lpProcName);
        [DllImport ("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hLibModule);
        #endregion

        #region メタ変数
        /// <summary>
        /// Module handle of the loaded library; IntPtr.Zero means loading failed.
        /// </summary>
        static IntPtr sm_hLibDriver = new IntPtr(0);
        #endregion

        #region 静的コンストラクタ
        //=========================================
        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        //=========================================
        static CLtfsDriverInterface()
        {
            // Catching here stops the static constructor from failing the type itself, which would
            // otherwise surface as a TypeInitializationException on every later use of the class.
            try
            {
                string strDriverPath = "ltfs\\libtape-scsilib.dll";

                // Registry.GetValue returns the supplied default when the value is missing under
                // an existing key, and null when the key itself is missing; both cases end up at
                // the relative default path.
                Object objDriverPath = Microsoft.Win32.Registry.GetValue(
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\IBM\\LTFS\\Libraries", "DriveInterface", strDriverPath);
                // The cast assumes the registry value is a string; a value of another type throws
                // InvalidCastException, which the catch stores as the setup failure.
                string strLoadingPath = ReferenceEquals(objDriverPath, null) ? strDriverPath : (string)objDriverPath;

                // A relative path such as the default is resolved through the standard Windows DLL
                // search order.
                sm_hLibDriver = CLtfsDriverInterface.LoadLibrary(strLoadingPath);
                if (IntPtr.Zero.Equals(sm_hLibDriver))
                {
                    throw new CLtfsDriveInterfaceException(
                        string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60029E,
                                        String.Format("Failed to load library {0}", strLoadingPath)));
                }

                // procアドレスを解決する
                IntPtr procAddrTapeDevGetWinOps = CLtfsDriverInterface.GetProcAddress(sm_hLibDriver, "tape_dev_get_win_ops");
                if (IntPtr.Zero.Equals(procAddrTapeDevGetWinOps))
                {
                    throw new CLtfsDriveInterfaceException(
                        string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60029E,
                                        String.Format("Failed to resolve proc address in library {0}", strLoadingPath)));
                }

                // Wrapping the export as a delegate lets it be called like a managed method; it is
                // called once, right after.
                var fnTapeDevGetWinOps = (
                    Marshal.GetDelegateForFunctionPointer(procAddrTapeDevGetWinOps, typeof(DTapeDevGetWinOps)) as DTapeDevGetWinOps);
                var ptrWinTapeOps = fnTapeDevGetWinOps();
                // PtrToStructure copies the table into managed memory and turns each function
                // pointer into a delegate, so later calls go through these delegates and never
                // read the native table again.
                sm_rsWinTapeOps = (win_tape_ops)Marshal.PtrToStructure(ptrWinTapeOps, typeof(win_tape_ops));
                sm_roInitialException = null;
            }
            catch (Exception e)
            {
                // Nothing is thrown here; the stored exception is raised by the first wrapper
                // called and again by every later one.
                sm_roInitialException = e;
            }
        }
        #endregion
        
        #region テープメカのマニュアル・イジェクトのAPIラッパ
        /// <summary>
        /// テープメカのマニュアル・イジェクト
        /// </summary>
        /// <param name="roDeviceInfo">対象装置オブジェクト</param>
        /// <returns></returns>
        public static int Eject(CLtfsDeviceInfo roDeviceInfo)
        {
            try
            {
                // Rethrowing inside the try sends the setup failure through the same catch, so it
                // also reaches the caller wrapped in a CLtfsDriveInterfaceException.
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }
                
                // The native status is returned unchanged; a non-zero value does not become an
                // exception.
                int iRet = sm_rsWinTapeOps.eject(roDeviceInfo.DottedScsiNotation);
                return iRet;
            }
            catch (Exception e)
            {
                // Every exception from the try, whether the stored setup failure or an error in
                // the native call, is passed to the factory together with the device object.
                CLtfsDriveInterfaceException orException = 
                    CLtfsDriveInterfaceException.Create(roDeviceInfo, e, 1);
                throw orException;
            }
        }
        #endregion

        #region テープメカのデバイス状態チェックのAPIラッパ
        /// <summary>
        /// テープメカのデバイス状態チェック
        /// </summary>
        /// <param name="roDeviceInfo">対象装置オブジェクト</param>
        /// <returns></returns>
        //=========================================
        public static int Check(CLtfsDeviceInfo roDeviceInfo)
        {
            try
            {
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }
                // Makes the same native call as CheckCartridgeLoaded, but returns the raw status
                // instead of a media state.
                int iRet = sm_rsWinTapeOps.check(roDeviceInfo.DottedScsiNotation);
                return iRet;
            }
            catch (Exception e)
            {
                CLtfsDriveInterfaceException orException =
                    CLtfsDriveInterfaceException.Create(roDeviceInfo, e, 1);
                throw orException;
            }
        }
        #endregion

        #region テープメカのデバイス情報取得のAPIラッパ
        /// <summary>
        /// テープメカのデバイス情報取得
        /// </summary>
        /// <param name="isLtfsSupported">out パラメータ：ドライブがＬＴＦＳ対応ドライブか</param>
        /// <param name="strDeviceName">out パラメータ：デバイス名</param>
        /// <param name="strModelName">out パラメータ：モデル名</param>
        /// <param name="strVendorName">out パラメータ：ベンダ名</param>
        /// <param name="strFirmVersion">out パラメータ：ファームウェアバージョン</param>
        /// <param name="strSerialNumber">out パラメータ：シリアル番号</param>
        /// <param name="strDottedScsiAddress">対象のSCSIアドレス</param>
        /// <returns>
        /// 0 : 成功
        /// -1 : 失敗
        /// </returns>
        //=========================================
        public static int GetInfo(
            string strDottedScsiAddress, 
            out bool isLtfsSupported, 
            out string strDeviceName,
            out string strModelName,
            out string strVendorName,
            out string strFirmVersion,
            out string strSerialNumber
            )
        {
            int iRet = 0;
            IntPtr pStMem = IntPtr.Zero;
            try
            {
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }
                // The buffer size comes from the managed description of the struct, so it matches
                // what PtrToStructure reads back.
                int num = Marshal.SizeOf(typeof(slmain_device_info));
                pStMem = Marshal.AllocCoTaskMem(num);

                iRet = sm_rsWinTapeOps.get_info(strDottedScsiAddress,pStMem);
                // The buffer is read back before the status is checked, but its contents reach the
                // out parameters only when the status is 0.
                var sDeviceInfo = (slmain_device_info)Marshal.PtrToStructure(pStMem, typeof(slmain_device_info));

                // On any non-zero status, for example -1, the outputs become false and empty
                // strings, so every out parameter is assigned, and the status is returned instead
                // of thrown.
                if (iRet != 0)
                {
                    isLtfsSupported = false;
                    strDeviceName = "";
                    strModelName = "";
                    strVendorName = "";
                    strFirmVersion = "";
                    strSerialNumber = "";
                }
                else
                {
                    // Compares with the NUL character, so any non-zero value counts as supported.
                    isLtfsSupported = (sDeviceInfo.supported == (char)0) ? false : true;
                    strDeviceName = sDeviceInfo.deviceName;
                    strModelName = sDeviceInfo.modelName;
                    strVendorName = sDeviceInfo.vendorName;
                    strFirmVersion = sDeviceInfo.firmVersion;
                    strSerialNumber = sDeviceInfo.serialNumber;
                }
            }
            catch (Exception e)
            {
                // This wrapper has only the address string, so the exception is built from it, and
                // address data is attached through SetDataByScsiAddress.
                var oException = CLtfsDriveInterfaceException.Create(strDottedScsiAddress, e, 1);
                oException.SetDataByScsiAddress(strDottedScsiAddress);
				throw oException;
			}
			finally
            {
                // Runs on success and on the rethrow path, so the unmanaged buffer is freed in
                // both; the zero check covers a failure that happens before allocation.
                if (!IntPtr.Zero.Equals(pStMem))
                {
                    Marshal.FreeCoTaskMem(pStMem);
                    pStMem = IntPtr.Zero;
                }
            }
            return iRet;
        }
        #endregion

        #region アペンド・オンリー・モードの状態取得のAPIラッパ
        //=========================================
        /// <summary>
        /// アペンド・オンリー・モードの状態取得
        /// </summary>
        /// <param name="roDeviceInfo">対象装置オブジェクト</param>
        /// <param name="bAppendOnly">out パラメータ：アペンド・オンリー・モード</param>
        /// <returns>
        /// 0 : 成功
        /// -1 : 失敗
        /// </returns>
        //=========================================
        public static int GetAppendOnlyMode(CLtfsDeviceInfo roDeviceInfo, out bool bAppendOnly)
        {
            int iRet;
            try
            {
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }

                bool bEnable = false;
                iRet = sm_rsWinTapeOps.get_append_only_mode(roDeviceInfo.DottedScsiNotation,ref bEnable);
                // The native value is used only on status 0; otherwise the out parameter reports
                // false, so only the return value tells "off" apart from a failed query.
                bAppendOnly = (iRet == 0) ? bEnable : false;
            }
            catch (Exception e)
            {
                var oException = CLtfsDriveInterfaceException.Create(roDeviceInfo, e, 1);
                throw oException;
            }
            return iRet;
        }
        #endregion

        #region アペンド・オンリー・モードの変更のAPIラッパ
        //=========================================
        /// <summary>
        /// アペンド・オンリー・モードの変更
        /// </summary>
        /// <param name="roDeviceInfo">対象装置オブジェクト</param>
        /// <param name="bEnable">ON/OFF</param>
        /// <returns>
        /// 0 : 成功
        /// -1 : 失敗
        /// </returns>
        //=========================================
        public static int SetAppendOnlyMode(CLtfsDeviceInfo roDeviceInfo, bool bEnable)
        {
            int iRet;
            try
            {
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }
                
                // The native status is returned unchanged; the new mode is not read back to
                // confirm it.
                iRet = sm_rsWinTapeOps.set_append_only_mode(roDeviceInfo.DottedScsiNotation,bEnable);
            }
            catch (Exception e)
            {
                var oException = CLtfsDriveInterfaceException.Create(roDeviceInfo, e, 1);
                throw oException;
            }
            return iRet;
        }
        #endregion

        #region メディアローディング状態のAPIラッパ
        /// <summary>
        /// メディアローディング状態
        /// </summary>
        /// <param name="roDeviceInfo">入力：対象装置オブジェクト</param>
        /// <returns>メディアローディング状態が判別できない場合は UNKNOWN を返す</returns>
        //=========================================
        public static EMediaState CheckCartridgeLoaded(CLtfsDeviceInfo roDeviceInfo)
        {
            // Starts as UNKNOWN, so any status other than the three mapped below, such as -1,
            // gives UNKNOWN.
            EMediaState eState = EMediaState.UNKNOWN;
            try
            {
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }

                int iRet = sm_rsWinTapeOps.check(roDeviceInfo.DottedScsiNotation);
                // Status 0 gives LOAD, the NEEDINIT code gives NEED_INIT and the NOMEDIA code
                // gives NO_MEDIA; no default branch is needed because eState is preset.
                switch (iRet)
                {
                    case 0              : eState = EMediaState.LOAD     ; break;
                    case (int)EDriveInterfaceErrorCode.NEEDINIT : eState = EMediaState.NEED_INIT; break;
                    case (int)EDriveInterfaceErrorCode.NOMEDIA  : eState = EMediaState.NO_MEDIA ; break;
                }
            }
            catch (Exception e)
            {
                // Unlike an unrecognized status, an exception, including the stored setup failure,
                // is not mapped to UNKNOWN but rethrown in wrapped form.
                var orException = CLtfsDriveInterfaceException.Create(roDeviceInfo, e, 1);
                throw orException;
            }
            return eState;
        }
        #endregion
    }
}
