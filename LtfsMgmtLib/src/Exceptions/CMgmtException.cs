/*
 * Defines the library's base exception, which carries diagnostic details in the standard
 * Exception.Data dictionary under string keys built from EDataKey names with a fixed prefix. The
 * static Create overloads construct the exception and immediately record the calling method and
 * its class from the stack, while SetDataByDeviceInfo and SetDataByScsiAddress add drive details
 * on request. Each setter assigns through the Data indexer, so a later call replaces an earlier
 * value under the same key. GetDataKeyName lets readers build the same keys to look the values up.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Exceptions
{
    /// <summary>
    /// Exception class to indicate LTFS Management Library
    /// </summary>
    public class CMgmtException : Exception
    {
        /// <summary>
        /// fix prefix of key name for Data of Exception class.
        /// </summary>
        private const string sm_strDataKeyPrefix = "LtfsMgmtLib.";

        /// <summary>
        /// Inner fault object
        /// </summary>
        private CMgmtFault m_roInnerFault;

        /// <summary>
        /// Key ID of Data stored in Exception object
        /// </summary>
        public enum EDataKey : int
        {
            /// <summary> SCSI Address </summary>
            ScsiAddress,
            /// <summary> Device Name </summary>
            DeviceName,
            /// <summary> Drive Serial </summary>
            DriveSerial,
            /// <summary> Drive Letter </summary>
            DriveLetter,
            /// <summary> Method Name </summary>
            MethodName,
            /// <summary> Class Name (type name). </summary>
            TypeName,
            /// <summary> LtfsCmdOperation exit code. </summary>
            ExitCode
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public CMgmtException() : base()
        {
        }

        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="strMsg">Message of this Exception.</param>
        public CMgmtException(string strMsg) : base(strMsg)
        {
        }

        /// <summary>
        /// Constructor with serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CMgmtException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Constructor which receives inner exception
        /// </summary>
        /// <param name="strMsg">Message of this Exception.</param>
        /// <param name="roInner">Inner Exception</param>
        public CMgmtException(string strMsg, Exception roInner) : base(strMsg, roInner)
        {
        }

        /// <summary>
        /// Inner fault object
        /// </summary>
        public CMgmtFault InnerFault
        {
            get
            {
                // Holds a fault object separate from InnerException; it stays null unless a caller
                // assigns it, since no constructor sets it.
                return m_roInnerFault;
            }
            set
            {
                m_roInnerFault = value;
            }
        }

        /// <summary>
        /// Set method name and class name of call origin.
        /// </summary>
        /// <param name="nSkipStackFrame">Stack depth to skip. Use default when you want method name of caller of this function.</param>
        public void SetDataByStackFrame(int nSkipStackFrame = 1)
        {
            // Frame 0 here is this method itself, so the default of 1 selects its caller; true
            // asks for file and line information as well.
            StackFrame roSf = new StackFrame(nSkipStackFrame, true);

            // Only the bare method name is stored, with no parameter list, so overloads sharing a
            // name cannot be told apart.
            Data[GetDataKeyName(EDataKey.MethodName)] = roSf.GetMethod().Name;
            // Stores the declaring type's short name, without its namespace.
            Data[GetDataKeyName(EDataKey.TypeName)] = roSf.GetMethod().DeclaringType.Name;
        }

        /// <summary>
        /// Set Data by Device Information.
        /// </summary>
        /// <param name="roDevInf">Device Information</param>
        public void SetDataByDeviceInfo(CLtfsDeviceInfo roDevInf)
        {
            // Stores the device's dotted SCSI notation, name, serial and drive letter; roDevInf
            // must not be null, since each property is read from it directly.
            Data[GetDataKeyName(EDataKey.ScsiAddress)] = roDevInf.DottedScsiNotation;
            Data[GetDataKeyName(EDataKey.DeviceName)] = roDevInf.DeviceName;
            Data[GetDataKeyName(EDataKey.DriveSerial)] = roDevInf.DriveSerial;
            Data[GetDataKeyName(EDataKey.DriveLetter)] = roDevInf.DriveLetter;
        }

        /// <summary>
        /// Set ScsiAddress by string type
        /// </summary>
        /// <param name="strScsiAddress">Scsi Address</param>
        public void SetDataByScsiAddress(string strScsiAddress)
        {
            // Writes the same key as SetDataByDeviceInfo, so whichever of the two runs last
            // decides the stored address.
            Data[GetDataKeyName(EDataKey.ScsiAddress)] = strScsiAddress;
        }

        /// <summary>
        /// Get key name of Data to store in Exception object from enum.
        /// </summary>
        /// <param name="eDataKey">Data key ID</param>
        /// <returns>String of the key name</returns>
        public static string GetDataKeyName(EDataKey eDataKey)
        {
            // For example, EDataKey.DriveSerial gives "LtfsMgmtLib.DriveSerial", since an enum's
            // ToString returns the member name.
            return sm_strDataKeyPrefix + eDataKey.ToString();
        }

        /// <summary>
        /// Create Exception object.
        /// </summary>
        /// <param name="strMsg">Message of Exception object.</param>
        /// <param name="nSkipStackFrame">Stack depth to skip. Use default when you want method name of caller of this function.</param>
        /// <returns>CMgmtException object.</returns>
        public static CMgmtException Create(string strMsg, Int32 nSkipStackFrame = 1)
        {
            CMgmtException roEx = new CMgmtException(strMsg);
            // One is added because Create's own frame lies in between: with the default 1, frame 0
            // is SetDataByStackFrame, frame 1 is Create, and frame 2, the code that called Create,
            // is recorded.
            roEx.SetDataByStackFrame(nSkipStackFrame + 1);
            return roEx;
        }
        /// <summary>
        /// Create Exception with Inner Exception object.
        /// </summary>
        /// <param name="strMsg">Message in Exception object.</param>
        /// <param name="roInner">Inner Exception object.</param>
        /// <param name="nSkipStackFrame">Stack depth to skip. Use default when you want method name of caller of this function.</param>
        /// <returns>CMgmtException object.</returns>
        public static CMgmtException Create(string strMsg, Exception roInner, Int32 nSkipStackFrame = 1)
        {
            CMgmtException roEx = new CMgmtException(strMsg, roInner);
            // Uses the same offset as the other overload, so the recorded method is the caller of
            // Create rather than Create itself.
            roEx.SetDataByStackFrame(nSkipStackFrame + 1);
            return roEx;
        }
    }
}
