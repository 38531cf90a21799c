namespace LtfsApi10
{
    /// <summary>
    /// Main Object of this DLL that completes all LTFS Common API function.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("F9F8E26F-4B2C-4003-90AA-4C56599274B8")]
    public interface ILtfsObject
    {
        /**
         * @brief   get the error code of the operation just done by this object.
         * @param   nothing
         * @return  an int type error code returned by the LTFS Lib Management Layer.
         * @retval  LtfsDefs.LTFS_ERROR_CODE enum type.
         */
        int LastError { get; }

        /**
         * @brief   get the drive list.
         * @param   nothing
         * @return  object array containing all the available Drive Class(Attached Device).
         * @retval  a dynamic array of object containing all the Attached Device.
         */
        object[] Drives { get; }

        /**
         * @brief   get the rollback points on the mounting medium.
         * @param   nothing
         * @return  object array containing all the rollback point Class.
         * @retval  a dynamic array of  object containing all the Rollback Point Class.
         */
        object[] RollbackPoints { get; }
        ILtfsOperationResult OperationResult { get; }

        /**
         * @brief    assign a drive(tape device) to the specified drive letter.
         * @param    string strDriveLetter: the drive letter to be assigned.
         * @param    string strDriveAddress: the "PhysicalAddress" of the drive that is desired to get assigned.
         * @return   the LASTERROR after assign operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Assign(string strDriveLetter, string strDriveAddress);

        /**
         * @brief    undo a perform rollback action.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to get undo action.
         * @return   the LASTERROR after the operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int CancelRollback(string strDriveLetter);

        /**
         * @brief    probe whether or not the media on a tape drive is available for LTFS.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to probe whether or not the media of this drive is available.
         * @return   the LASTERROR after check operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Check(string strDriveLetter);

        /**
         * @brief    unload the media on a specified drive.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to unload it's media.
         * @return   the LASTERROR after eject operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Eject(string strDriveLetter);

        /**
         * @brief    format a medium on a drive in LTFS.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to format it's media.
         * @paran    object roOpt: specify the LtfsOpt.
         * @return   the LASTERROR after format operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Format(string strDriveLetter, object roOpt);

        /**
         * @brief    load the library and do some initialization.
         * @param    nothing.
         * @return   the LASTERROR after initialize operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Initialize();

        /**
         * @brief    mount a medium on a specified drive.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to mount   it's media.
         * @paran    nothing.
         * @return   the LASTERROR after mount operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Load(string strDriveLetter);

        /**
         * @brief    apply one of the LTFS existing version of data to all access manner.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to   finish rollback operation.
         * @param    int nGeneration: a number larger than 1 (one less than the latest data), specify the   version of the data to recover.
         * @param    bool flgEraseRecentGenerations: specify whether or not to erase some of the newer   versions of data that is newer than the one that're rolling back to.
         * @return   the LASTERROR after finish rollback operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int PerformRollback(string strDriveLetter, int nGeneration, bool flgEraseRecentGenerations);

        /**
         * @brief    set the access manner to all the LTFS existing version of data.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to   finish rollback operation.
         * @return   the LASTERROR after prepare rollback operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int PrepareRollback(string strDriveLetter);

        /**
         * @brief    unassign the drive and release all mess refer to the device.
         * @param    string strDriveLetter: the drive letter and "PhysicalAddress" that are desired to get unassigned.
         * @return   the LASTERROR after unassign operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Unassign(string strDriveLetter);

        /**
         * @brief    call it when app terminated by the users.
         * @param    nothing
         * @return   the LASTERROR after the operation.
         * @retval   enum type LTFS_ERROR_CODE.
         */
        int Terminate();
    }
}
