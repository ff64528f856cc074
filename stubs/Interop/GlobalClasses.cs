// Stand-in for two COM servers of the host program, found by COMWrapper through their ProgId (no COM here).
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.WACyGlobalValues
{
    [ProgId("WACyGlobalValues.CGlobalValues")]
    public class CGlobalValues
    {
        /// <summary>Global value by number; 96 = archive connection present (env ELROVIA_ARCHIV_CONNECTED, default on: the archive stand-in is a folder). Others are unknown here: null.</summary>
        [IndexerName("DRAVABEX_pvGlobalValue")]
        public object this[int number, string key]
        {
            get { return number == 96 ? (object)DRAVABEX.EnvSwitch.Get("ELROVIA_ARCHIV_CONNECTED", true) : null; }
        }
    }
}

namespace Interop.srvBS
{
    [ProgId("srvBS.BSGlobalClass")]
    public class BSGlobalClass
    {
        private static int _mitIdLogin;

        /// <summary>Staff id of the login, shared by all instances (one server).</summary>
        public int BS_plMitIdLogin
        {
            get { return _mitIdLogin; }
            set { _mitIdLogin = value; }
        }
    }
}
