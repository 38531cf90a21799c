using System;

namespace LtfsMgmtLib.Base
{
    /// <summary>
    /// Common Interface for library Global classes.
    /// </summary>
    public interface IBase : ILogging
    {
        void HandleException( Exception roExc, int nSkipStackFrame = 0 );
    }
}
