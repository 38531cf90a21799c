/*
 * Wraps a native changer library, loaded at runtime, to list medium-changer devices and read
 * per-device details for the management layer. The static constructor reads the DLL path from the
 * registry, loads it and copies its table of function pointers into delegates; any failure there
 * is stored and rethrown by every native-backed call later. GetDeviceList and GetChangerDeviceList
 * fill a caller-allocated array of cc_changer_info_win records, growing it once if the driver
 * reports more devices. GetInfo reads one device's slmain_device_info record, and
 * GetScsiDeviceInfo turns it into a CScsiDeviceInfo. Fixed "fake" variants return one hard-coded
 * device without touching the DLL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtRes.Properties;
using System.Diagnostics;

namespace LtfsMgmtLib.Server
{
    /// <summary>
    /// This class communicates with the library changer driver using PlatformInvoke.
    /// </summary>
    internal static class CLtfsLibraryInterface
    {
        /// <summary>
        /// Character capacities of the string fields in the native per-device record; each
        /// marshalled field reserves one more character for the terminator.
        /// </summary>
        const int SLMAIN_DEVNAME_LEN = 16;
        const int SLMAIN_MODNAME_LEN = 16;
        const int SLMAIN_VENNAME_LEN = 8;
        const int SLMAIN_FIRMWARE_LEN = 8;
        const int TAPE_SERIAL_LEN_MAX = 32;

        /// <summary>
        /// Character capacities of the native changer-list record, sized the same way with one
        /// extra for the terminator; the name field therefore spans 1024 characters.
        /// </summary>
        const int CHANGER_DEVNAME_LEN_MAX = 1023;
        const int CHANGER_MODEL_NAME_LEN_MAX = 16;
        const int CHANGER_SERIAL_LEN_MAX = 32;
        const int CHANGER_FIRMWARE_LEN_MAX = 8;

        /// <summary>
        /// Holds whatever the static constructor threw while loading the DLL, or null on success;
        /// native-backed methods rethrow it before touching sm_rsWinChangerOps, whose delegates are
        /// unset after a failed load.
        /// </summary>
        static private Exception sm_roInitialException = null;

        #region ************ IO resource initialization (in static constructor) ************
        /// <summary>
        /// Win32 module loader, used by the static constructor to load the changer DLL and resolve
        /// its single exported entry point.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hLibModule);

        /// <summary>
        /// Module handle of the loaded changer DLL; it is zero if loading failed.
        /// </summary>
        private static IntPtr sm_hLibDriver = new IntPtr(0);
        /// <summary>
        /// Function table copied from native memory; valid only when sm_roInitialException is null.
        /// </summary>
        private static win_changer_dev_ops sm_rsWinChangerOps;

        /// <summary>
        /// Signature of the DLL's one exported function, which returns a pointer to the native
        /// operations table.
        /// </summary>
        private delegate IntPtr Dchanger_dev_get_win_ops();
        /// <summary>
        /// get_device_list writes up to count records into buf and returns the number of devices
        /// found, or a negative error code.
        /// </summary>
        public delegate int Dget_device_list(IntPtr buf, int count);
        /// <summary>
        /// get_info fills the record at devinfo for the named device and returns 0 on success.
        /// </summary>
        public delegate int Dget_info(string devname, IntPtr devinfo);
        public delegate int Dget_info_items(string devname,
            out bool supported,
            StringBuilder deviceName,
            StringBuilder modelName,
            StringBuilder vendorName,
            StringBuilder firmVersion);

        /// <summary>
        /// Marshalled from the pointer returned by changer_dev_get_win_ops, so its field order must
        /// match the native table exactly; each function-pointer slot becomes a delegate of the
        /// declared type.
        /// </summary>
        private struct win_changer_dev_ops
        {
            public Dget_device_list get_device_list;
            public Dget_info get_info;
            public Dget_info_items get_info_items;
        }

        /// <summary>
        /// Sequential layout with the default ANSI character set, so the char field takes one byte
        /// and each string is an inline, terminated byte array matching the native record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct slmain_device_info
        {
            /// <summary>
            /// Nonzero means the device is supported; GetInfo turns any nonzero byte into true.
            /// </summary>
            public char   supported;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (SLMAIN_DEVNAME_LEN + 1))]
            public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (SLMAIN_MODNAME_LEN + 1))]
            public string modelName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (SLMAIN_VENNAME_LEN + 1))]
            public string vendorName;
            public int    internalDeviceNum;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (SLMAIN_FIRMWARE_LEN + 1))]
            public string firmVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (TAPE_SERIAL_LEN_MAX + 1))]
            public string serialNumber;
        }

        /// <summary>
        /// One entry of the array filled by get_device_list; the list methods step through the
        /// array using Marshal.SizeOf of this type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct cc_changer_info_win
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CHANGER_DEVNAME_LEN_MAX + 1)]
            public string name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CHANGER_MODEL_NAME_LEN_MAX + 1)]
            public string model;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CHANGER_SERIAL_LEN_MAX + 1)]
            public string serial_number;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CHANGER_FIRMWARE_LEN_MAX + 1)]
            public string firmware_version;
        }

        /// <summary>
        /// Runs once before first use of the class and never throws; it records failures in
        /// sm_roInitialException so each later call can report them.
        /// </summary>
        static CLtfsLibraryInterface()
        {
            try
            {
                string fnName = "changer_dev_get_win_ops";
                // Relative fallback path, used when the registry gives no value; LoadLibrary
                // resolves it through the normal DLL search order.
                string strDefLibraryInterfaceDll = @"ltfs\libchanger-scsilib.dll";
                string strLibraryInterfaceDllPath;
                object objLibraryInterface;

                #region ************ Initialize Interface Dll ************
                // Registry.GetValue returns the default when the key exists but the value does
                // not, and null when the key itself is missing, so both cases end up on the
                // default path.
                objLibraryInterface = Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\LTFS\Libraries",
                    "LibraryInterface",
                    strDefLibraryInterfaceDll);
                // A null result means the key was absent, so the default path is used.
                if (objLibraryInterface == null)
                {
                    strLibraryInterfaceDllPath = strDefLibraryInterfaceDll;
                }
                else
                {
                    // The cast throws if the registry value is not a string; the catch below
                    // records that as the initialization failure.
                    strLibraryInterfaceDllPath = (string)objLibraryInterface;
                }

                // A zero handle means the load failed; it is turned into an exception so the
                // failure is stored rather than leaving a dead handle.
                sm_hLibDriver = LoadLibrary(strLibraryInterfaceDllPath);
                if (IntPtr.Zero.Equals(sm_hLibDriver))
                {
                    string strErrMsg = String.Format("Failed to load library {0}", strLibraryInterfaceDllPath);
                    throw new Exception(strErrMsg);
                }

                // Resolves the single exported factory function by name; every other entry point
                // is reached through the table it returns.
                IntPtr ptr = GetProcAddress(sm_hLibDriver, fnName);
                if (IntPtr.Zero.Equals(ptr))
                {
                    string strErrMsg = 
                        String.Format("Failed to resolve proc address in library {0}", strLibraryInterfaceDllPath);
                    throw new Exception(strErrMsg);
                }

                Dchanger_dev_get_win_ops func = (Dchanger_dev_get_win_ops)Marshal.GetDelegateForFunctionPointer(
                    ptr,
                    typeof(Dchanger_dev_get_win_ops)
                );

                // Calls the factory and copies the table it points to; the delegates inside stay
                // valid only while the DLL stays loaded.
                IntPtr ptr_p = func();
                sm_rsWinChangerOps = (win_changer_dev_ops)Marshal.PtrToStructure(
                    ptr_p,
                    typeof(win_changer_dev_ops)
                );
                #endregion

                // Cleared explicitly so a successful load leaves no error behind.
                sm_roInitialException = null;
            }
            catch (Exception ex)
            {
                // Writes the failure to the console as well as storing it; nothing is rethrown
                // from the type initializer.
                Console.WriteLine("Caught exception:");
                Console.WriteLine(ex.Message);
                sm_roInitialException = ex;
            }
        }
        #endregion

        #region ************ Device list access ************
        /// <summary>
        /// Builds a single-entry list from GetFakeScsiDeviceInfo at the one address that
        /// GetFakeInfo accepts, then overrides the serial number the same way GetDeviceList does
        /// with the value from the list record.
        /// </summary>
        public static IList<CScsiDeviceInfo> GetFakeDeviceList()
        {
            List<CScsiDeviceInfo> lstTapeList = new List<CScsiDeviceInfo>();
            string strScsiAddress = "2.0.3.0";
            CScsiDeviceInfo rsTapeInfo = CLtfsLibraryInterface.GetFakeScsiDeviceInfo(strScsiAddress);
            rsTapeInfo.SerialNumber = "fake_serial";
            lstTapeList.Add(rsTapeInfo);
            return lstTapeList;
        }

        /// <summary>
        /// Returns one CScsiDeviceInfo per device reported by the driver; entries whose detailed
        /// lookup fails are left out, while a load error or a failing list call throws
        /// CLtfsDriveInterfaceException.
        /// </summary>
        public static IList<CScsiDeviceInfo> GetDeviceList()
        {
            List<CScsiDeviceInfo> lstTapeList = new List<CScsiDeviceInfo>();
            IntPtr ptrDevInfo = IntPtr.Zero;

            try
            {
                int nCountOrErr = 0;

                // Rethrows the stored load error; the general catch below wraps it as an
                // UNKNOWN_ERROR drive-interface exception.
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }

                // Starts with room for 10 records; if the driver reports more, the buffer is grown
                // once and the call repeated.
                int nCount = 10;
                int nSize  = System.Runtime.InteropServices.Marshal.SizeOf(typeof(cc_changer_info_win)) * nCount;
                ptrDevInfo = Marshal.AllocCoTaskMem(nSize);

                // The return value is either the device count or a negative error code.
                nCountOrErr = sm_rsWinChangerOps.get_device_list(ptrDevInfo, nCount);
                if (nCountOrErr < 0)
                {
                    string strErrMsg = string.Format(MessageResources.LTFS60201E, "get_device_list()", nCountOrErr.ToString());
                    CLtfsDriveInterfaceException ex = new CLtfsDriveInterfaceException(strErrMsg);
                    throw ex;
                }

                // Example: the first call returns 14, so the buffer is reallocated for 14 records
                // and listed again. If the second call reports 15, only the first 14 are read,
                // because num below takes the smaller value.
                if (nCount < nCountOrErr)
                {
                    nCount  = nCountOrErr;
                    nSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(cc_changer_info_win)) * nCount;
                    ptrDevInfo = Marshal.ReAllocCoTaskMem(ptrDevInfo, nSize);
                    nCountOrErr = sm_rsWinChangerOps.get_device_list(ptrDevInfo, nCount);
                    if (nCountOrErr < 0)
                    {
                        throw new CLtfsDriveInterfaceException(string.Format(MessageResources.LTFS60201E, "get_device_list()", nCountOrErr.ToString()));
                    }
                }

                // Reads no more records than the buffer holds and no more than the driver
                // reported; a count of 0 yields an empty list.
                int num = (nCount < nCountOrErr) ? nCount : nCountOrErr;
                for (int i = 0; i < num; ++i)
                {
                    // Address of record i: buffer start plus i times the marshalled record size,
                    // computed in 64 bits so it works on either pointer width.
                    IntPtr ptrResult = (IntPtr)(ptrDevInfo.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(typeof(cc_changer_info_win)) * i);
                    cc_changer_info_win roChangerInfo =
                        (cc_changer_info_win)System.Runtime.InteropServices.Marshal.PtrToStructure(ptrResult, typeof(cc_changer_info_win));

                    // The record's name is passed to GetScsiDeviceInfo as the dotted address, and
                    // the list record's serial number replaces the one from GetInfo.
                    try
                    {
                        CScsiDeviceInfo data = GetScsiDeviceInfo(roChangerInfo.name);
                        data.SerialNumber = roChangerInfo.serial_number;

                        lstTapeList.Add(data);
                    }
                    catch (Exception exEach)
                    {
                        // A failure for one device is only written to debug output, so one bad
                        // entry does not abort the whole listing.
                        Debug.WriteLine("Caught Exception: " + exEach.Message);
                    }
                }
            } // try
            catch (CLtfsDriveInterfaceException exNew)
            {
                // Drive-interface exceptions pass through unchanged; any other exception is
                // wrapped as UNKNOWN_ERROR with an empty address.
                throw exNew;
            }
            catch (Exception ex)
            {
                throw CLtfsDriveInterfaceException.Create(
                    "",
                    ex,
                    CLtfsDriveInterfaceException.CodeId.UNKNOWN_ERROR
                );
            }
            finally
            {
                // Frees the native buffer on every path, including after a reallocation, because
                // ptrDevInfo always holds the current block.
                if (!ptrDevInfo.Equals(IntPtr.Zero))
                {
                    Marshal.FreeCoTaskMem(ptrDevInfo);
                    ptrDevInfo = IntPtr.Zero;
                }
            }

            return lstTapeList;
        }
        #endregion

        #region ************ Device information access ************
        /// <summary>
        /// Get device information.
        /// </summary>
        /// <param name="strDottedScsiAddress">SCSI address string ("<PORT>.<BUS>.<TARGET>.<LUN>")</param>
        static public void GetInfo(
            string   strDottedScsiAddress,
            out bool isLtfsSupported,
            out string strDeviceName,
            out string strModelName,
            out string strVendorName,
            out string strFirmVersion,
            out string strSerialNumber
            )
        {
            // Allocated only after the init check, so the finally block frees it only if it was
            // actually allocated.
            IntPtr ptrDevInfo = IntPtr.Zero;
            try
            {
                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }

                // The buffer is exactly one native record in size; get_info writes into it and
                // PtrToStructure copies it into managed strings.
                int nSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(slmain_device_info));
                ptrDevInfo = Marshal.AllocCoTaskMem(nSize);
                // Any nonzero result is treated as failure, and the code is put into the message
                // text.
                int nApiResult = sm_rsWinChangerOps.get_info(strDottedScsiAddress, ptrDevInfo);
                if (nApiResult != 0)
                {
                    CLtfsDriveInterfaceException ex =
                        new CLtfsDriveInterfaceException(string.Format(MessageResources.LTFS60201E, "get_info()", nApiResult.ToString()));
                    throw ex;
                }
                slmain_device_info devinfo =
                    (slmain_device_info)Marshal.PtrToStructure(ptrDevInfo, typeof(slmain_device_info));

                // The out values are set only on success; every failure path leaves through the
                // throw below.
                isLtfsSupported = (devinfo.supported != '\0') ? true : false;
                strDeviceName   = devinfo.deviceName;
                strModelName    = devinfo.modelName;
                strVendorName   = devinfo.vendorName;
                strFirmVersion  = devinfo.firmVersion;
                strSerialNumber = devinfo.serialNumber;
            }
            catch (Exception ex)
            {
                // Every exception is wrapped here, including the drive-interface exception thrown
                // above and the stored load error, and the wrapper carries the requested address.
                CLtfsDriveInterfaceException exNew = CLtfsDriveInterfaceException.Create(
                    strDottedScsiAddress,
                    ex,
                    CLtfsDriveInterfaceException.CodeId.UNKNOWN_ERROR
                );
                exNew.SetDataByScsiAddress(strDottedScsiAddress);
                throw exNew;
            }
            finally
            {
                if (!ptrDevInfo.Equals(IntPtr.Zero))
                {
                    Marshal.FreeCoTaskMem(ptrDevInfo);
                    ptrDevInfo = IntPtr.Zero;
                }
            }
        } // GetInfo()

        /// <summary>
        /// Calls GetInfo for the device, then builds a CScsiDeviceInfo from the parsed address and
        /// the returned strings; the type is always set to "MediumChangerPeripheral".
        /// </summary>
        public static CScsiDeviceInfo GetScsiDeviceInfo(string strDottedScsiNotation)
        {
            bool   bIsLtfsSupported;
            string strDeviceName;
            string strModelName;
            string strVendorName;
            string strFirmVersion;
            string strSerialNumber;
            CScsiDeviceInfo data = null;

            try
            {
                GetInfo(
                    strDottedScsiNotation,
                    out bIsLtfsSupported,
                    out strDeviceName,
                    out strModelName,
                    out strVendorName,
                    out strFirmVersion,
                    out strSerialNumber
                );
                // The address is parsed only after GetInfo succeeds; a parse failure is wrapped as
                // UNKNOWN_ERROR by the general catch.
                CScsiAddress scsi = new CScsiAddress(strDottedScsiNotation);
                int    npPort    = scsi.Port;
                int    nuiBus    = scsi.Bus;
                int    ntTarget  = scsi.Target;
                int    nLun      = scsi.Lun;
                String strDevType = "MediumChangerPeripheral";
                // The product id is vendor, model and firmware joined with no separator, so any
                // padding inside the native fields is kept. Example: "V  ", "M " and "F" give "V
                // M F".
                string strProductId = String.Format(
                    "{0}{1}{2}",
                    strVendorName,
                    strModelName,
                    strFirmVersion
                );
    
                data = new CScsiDeviceInfo(
                    npPort,
                    nuiBus,
                    ntTarget,
                    nLun,
                    strDeviceName,
                    strDevType,
                    strProductId,
                    strSerialNumber
                );
            }
            catch (CLtfsDriveInterfaceException exNew)
            {
                throw exNew;
            }
            catch (Exception ex)
            {
                throw CLtfsDriveInterfaceException.Create(
                    "",
                    ex,
                    CLtfsDriveInterfaceException.CodeId.UNKNOWN_ERROR
                );
            }

            return data;
        }

        /// <summary>
        /// Same buffer sizing, growth and cleanup as GetDeviceList, but each record becomes a
        /// CLtfsDevice through CLtfsLeDevice.GetLtfsDevice, and the whole record is passed along
        /// with its name.
        /// </summary>
        public static IList<CLtfsDevice> GetChangerDeviceList()
        {
            List<CLtfsDevice> lstTapeList = new List<CLtfsDevice>();
            IntPtr ptrDevInfo = IntPtr.Zero;

            try
            {
                int nCountOrErr = 0;

                if (sm_roInitialException != null)
                {
                    throw sm_roInitialException;
                }

                int nCount = 10;
                int nSize  = System.Runtime.InteropServices.Marshal.SizeOf(typeof(cc_changer_info_win)) * nCount;
                ptrDevInfo = Marshal.AllocCoTaskMem(nSize);

                nCountOrErr = sm_rsWinChangerOps.get_device_list(ptrDevInfo, nCount);
                if (nCountOrErr < 0)
                {
                    CLtfsDriveInterfaceException ex = new CLtfsDriveInterfaceException(string.Format(MessageResources.LTFS60201E, "get_device_list()", nCountOrErr.ToString()));
                    throw ex;
                }

                if (nCount < nCountOrErr)
                {
                    nCount      = nCountOrErr;
                    nSize       = System.Runtime.InteropServices.Marshal.SizeOf(typeof(cc_changer_info_win)) * nCount;
                    ptrDevInfo  = Marshal.ReAllocCoTaskMem(ptrDevInfo, nSize);
                    nCountOrErr = sm_rsWinChangerOps.get_device_list(ptrDevInfo, nCount);
                    if (nCountOrErr < 0)
                    {
                        throw new CLtfsDriveInterfaceException(string.Format(MessageResources.LTFS60201E, "get_device_list()", nCountOrErr.ToString()));
                    }
                }

                int num = (nCount < nCountOrErr) ? nCount : nCountOrErr;
                // Unlike GetDeviceList there is no per-entry catch, so one failing entry makes the
                // whole call throw and no partial list is returned.
                for (int i = 0; i < num; ++i)
                {
                    IntPtr ptrResult = (IntPtr)(ptrDevInfo.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(typeof(cc_changer_info_win)) * i);
                    cc_changer_info_win roChangerInfo =
                        (cc_changer_info_win)System.Runtime.InteropServices.Marshal.PtrToStructure(ptrResult, typeof(cc_changer_info_win));

                    CLtfsDevice data = CLtfsLeDevice.GetLtfsDevice(roChangerInfo.name, roChangerInfo);

                    lstTapeList.Add(data);
                }
            } // try
            catch (CLtfsDriveInterfaceException exNew)
            {
                throw exNew;
            }
            catch (Exception ex)
            {
                throw CLtfsDriveInterfaceException.Create(
                    "",
                    ex,
                    CLtfsDriveInterfaceException.CodeId.UNKNOWN_ERROR
                );
            }
            finally
            {
                if (!ptrDevInfo.Equals(IntPtr.Zero))
                {
                    Marshal.FreeCoTaskMem(ptrDevInfo);
                    ptrDevInfo = IntPtr.Zero;
                }
            }

            return lstTapeList;
        }

        /// <summary>
        /// Mirrors GetInfo's signature and error wrapping, but returns fixed values and never calls
        /// the DLL or checks the load error.
        /// </summary>
        public static void GetFakeInfo( // for test
            string strDottedScsiAddress,
            out bool isLtfsSupported,
            out string strDeviceName,
            out string strModelName,
            out string strVendorName,
            out string strFirmVersion,
            out string strSerialNumber
            )
        {
            // The only address this method accepts; GetFakeDeviceList uses the same string.
            string strFakeMultiPath = "2.0.3.0";
            try
            {
                // Any other address fails with the NOT_FOUND code in the message, and the catch
                // then wraps it as UNKNOWN_ERROR with the address attached, just as GetInfo does.
                if (!strDottedScsiAddress.Equals(strFakeMultiPath))
                {
                    int nErrCode = (int)EDriveInterfaceErrorCode.NOT_FOUND;
                    CLtfsDriveInterfaceException ex = new CLtfsDriveInterfaceException(string.Format(MessageResources.LTFS60201E, "get_info()", nErrCode.ToString()));
                    throw ex;
                }

                // Model and vendor carry trailing spaces, as the fixed-width native fields would,
                // so the product id built from them keeps those spaces.
                isLtfsSupported = true;
                strDeviceName   = @"\\fake\device";
                strModelName    = "ULT3580-TD5     ";
                strVendorName   = "IBM     ";
                strFirmVersion  = "B6W0";
                strSerialNumber = "1234567890";
            }
            catch (Exception ex)
            {
                CLtfsDriveInterfaceException exNew = CLtfsDriveInterfaceException.Create(
                    strDottedScsiAddress,
                    ex,
                    CLtfsDriveInterfaceException.CodeId.UNKNOWN_ERROR
                );
                exNew.SetDataByScsiAddress(strDottedScsiAddress);
                throw exNew;
            }
        } // GetFakeInfo()

        public static CScsiDeviceInfo GetFakeScsiDeviceInfo(string strDottedScsiNotation)
        {
            bool   isLtfsSupported;
            string strDeviceName;
            string strModelName;
            string strVendorName;
            string strFirmVersion;
            string strSerialNumber;
            CScsiDeviceInfo data = null;

            try
            {
                // Exceptions from GetFakeInfo are already drive-interface exceptions and are
                // rethrown unchanged by the first catch.
                GetFakeInfo(
                    strDottedScsiNotation,
                    out isLtfsSupported,
                    out strDeviceName,
                    out strModelName,
                    out strVendorName,
                    out strFirmVersion,
                    out strSerialNumber
                );
                CScsiAddress scsi = new CScsiAddress(strDottedScsiNotation);
                int    npPort    = scsi.Port;
                int    nuiBus    = scsi.Bus;
                int    ntTarget  = scsi.Target;
                int    nLun      = scsi.Lun;
                String strDevType = "MediumChangerPeripheral";
                string strProductId = String.Format(
                    "{0}{1}{2}",
                    strVendorName,
                    strModelName,
                    strFirmVersion
                );
    
                data = new CScsiDeviceInfo(
                    npPort,
                    nuiBus,
                    ntTarget,
                    nLun,
                    strDeviceName,
                    strDevType,
                    strProductId,
                    strSerialNumber
                );
            }
            catch (CLtfsDriveInterfaceException exNew)
            {
                throw exNew;
            }
            catch (Exception ex)
            {
                throw CLtfsDriveInterfaceException.Create(
                    "",
                    ex,
                    CLtfsDriveInterfaceException.CodeId.UNKNOWN_ERROR
                );
            }

            return data;
        } // GetFakeScsiDeviceInfo()
        #endregion
    }
}
