/*
 * Carries two flags for an unformat request, LongErase and EjectAfterFormat, both false by
 * default. The copy constructor and CopyValuesFrom copy the same two fields, so a new option must
 * be added to both and to ToString. ToString renders, for example,
 * CUnformatOptions{LongErase=True,EjectAfterFormat=False,} with a trailing comma.
 */
using System.Text;

namespace LtfsMgmtLib.Requests {
    public class CUnformatOptions {
        public CUnformatOptions() {
            LongErase        = false;
            EjectAfterFormat = false;
        }

        public CUnformatOptions( CUnformatOptions roSrc ) {
            LongErase        = roSrc.LongErase;
            EjectAfterFormat = roSrc.EjectAfterFormat;
        }

        public bool LongErase {
            get;
            set;
        }

        public bool EjectAfterFormat {
            get;
            set;
        }

        public override string ToString() {
            StringBuilder           roSB;
            roSB = new StringBuilder( );
            roSB.Append( this.GetType().Name );
            roSB.Append( "{" );
            roSB.AppendFormat( "{0}={1}," , "LongErase"       , LongErase        );
            roSB.AppendFormat( "{0}={1}," , "EjectAfterFormat", EjectAfterFormat );
            roSB.Append( "}" );

            return roSB.ToString();
        }

        public void CopyValuesFrom( CUnformatOptions roSrc ) {
            LongErase        = roSrc.LongErase;
            EjectAfterFormat = roSrc.EjectAfterFormat;
        }
    }

}
