/*
 * Answers a device-list request by rebuilding the request's DeviceList from MgmtState.DeviceMap,
 * one new CLtfsDeviceInfo per map entry. Locking and pre-processing do nothing, so MainProcess
 * does all the work. When a registry flag is set, each device is listed twice, and the copy has a
 * shifted bus and no drive letter.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtLib.Requester;
using System.Collections.Generic;

namespace LtfsMgmtLib.Server.Processors.LE
{
    internal class CLeGetDeviceListProcessor : CLeMgmtProcessor
    {
        // Construction
        public static CMgmtProcessor Create()
        {
            return new CLeGetDeviceListProcessor();
        }

        // Properties
        public CLeGetDeviceListRequest Request
        {
            get { return (CLeGetDeviceListRequest)base.Request; }
        }

        // Operations
        protected override bool TryLock(out CRequesterID roOwner)
        {
            // The lock is granted unconditionally, and the request's own requester is reported as
            // owner.
            bool rv = true;
            roOwner = m_roProcessorState.Request.RequesterID;
            return rv;
        }

        protected override void ReleaseLock()
        {
            // Do nothing
        }

        protected override void PreProcess()
        {
            // Do nothing
        }

        protected override void MainProcess()
        {
            // Check ltfs registry fake path
            object reg = Microsoft.Win32.Registry.GetValue(InternalResources.REGKEY_LTFS_Management, InternalResources.REGVAL_FakeMultiPath, 0);
            // Registry.GetValue returns null if the key is missing and the default 0 if the value
            // is missing; only an int above zero turns the mode on.
            bool bFakeMultiPath = reg is int && 0 < (int)reg;

            // Refresh device list
            IList<CLtfsDeviceInfo> roDeviceList = Request.DeviceList;

            // Clearing first makes the list hold only the current map, with nothing left from
            // earlier calls.
            roDeviceList.Clear();
            foreach(var item in MgmtState.DeviceMap)
            {
                CLtfsDeviceInfo roDeviceInfo = new CLtfsDeviceInfo(item.Value);
                roDeviceList.Add(roDeviceInfo);

                // Enable fake multi-path mode for debug/test purpose
                if (bFakeMultiPath)
                {
                    CLtfsDeviceInfo roDeviceInfoFake = new CLtfsDeviceInfo(item.Value);
                    // Example: a device on bus 2 gets a twin on bus 102, which also has its drive
                    // letter emptied.
                    roDeviceInfoFake.Bus += 100;
                    roDeviceInfoFake.DriveLetter = "";
                    string s = roDeviceInfoFake.DottedScsiNotation;

                    roDeviceList.Add(roDeviceInfoFake);
                }
            }
        }
    }
}
