/*
 * Holds the three text values of a wait form: its title, a message and a status line. Each one
 * defaults to the empty string when the constructor gets no argument.
 */
namespace LtfsMgmtLib.Requester
{
    public class CWaitFormState
    {
        public CWaitFormState(string strFormTitle = "", string strMessage="",string strState="")
        {
            FormTitle = strFormTitle;
            MesssageField = strMessage;
            StatusField = strState;
        }

        //------------------------------------------
        // Properties
        //------------------------------------------
        public string StatusField { get; set; }
        public string MesssageField { get; set; }
        public string FormTitle { get; set; }
    }
}
