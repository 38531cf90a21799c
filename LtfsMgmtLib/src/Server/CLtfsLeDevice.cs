using System;
using System.Collections.Generic;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Server
{
    /// <summary>
    /// A drive of the tape library (LE). The changer library lists the drives; a drive letter is
    /// served by the LE LTFS program, run through CLtfsLeMainExe.
    /// </summary>
    public class CLtfsLeDevice : CLtfsDevice
    {
        private CLtfsLeMainExe m_roMainExe;

        protected CLtfsLeDevice( CScsiDeviceInfo roSrc )
            :base( roSrc )
        { }

        public override string LtfsExeName
        {
            get { return CLtfsLeMainExe.LtfsExeName; }
        }

        public static IList<CLtfsDevice> CreateLtfsDeviceList()
        {
            return CLtfsLibraryInterface.GetChangerDeviceList();
        }

        internal static CLtfsDevice GetLtfsDevice( string strDottedScsiNotation, CLtfsLibraryInterface.cc_changer_info_win roChangerInfo )
        {
            CScsiAddress roAddress = new CScsiAddress( strDottedScsiNotation );
            CLtfsLeDevice roDevice = new CLtfsLeDevice( new CScsiDeviceInfo(
                roAddress.Port, roAddress.Bus, roAddress.Target, roAddress.Lun,
                roChangerInfo.name, "MediumChangerPeripheral", roChangerInfo.model, roChangerInfo.serial_number ) );
            roDevice.DriveFirmware = roChangerInfo.firmware_version;
            roDevice.MediaState = EMediaState.UNKNOWN;
            return roDevice;
        }

        /// <summary>LTFS プロセスを起動します。</summary>
        protected override void StartLtfsProcess( string strDriveLetter, string[] astrOptionalArgs, COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null )
        {
            CLtfsLeMainExe roMainExe = new CLtfsLeMainExe( this );
            roMainExe.StartProcess( strDriveLetter, astrOptionalArgs, roStdoutReceivingState, roStderrReceivingState );

            m_roMainExe = roMainExe;
            DriveLetter = strDriveLetter;
            LtfsExePID = roMainExe.MainExeProcess.Id;
        }

        /// <summary>LTFS プロセスを終了します。</summary>
        protected override void StopLtfsProcess( COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null )
        {
            // A program attached after a restart of the service has no CLtfsLeMainExe yet.
            if( Object.ReferenceEquals( m_roMainExe, null ) )
            {
                m_roMainExe = new CLtfsLeMainExe( this );
            }
            m_roMainExe.StopLtfsProcess( roStdoutReceivingState, roStderrReceivingState );

            m_roMainExe = null;
            DriveLetter = "";
            LtfsExePID = 0;
        }

        /// <summary>
        /// The library's LTFS program loads and unloads the media itself; the changer library
        /// reports no medium per drive, so the state stays as the device list left it.
        /// </summary>
        public override void RefreshMediaState()
        {
        }
    }
}
