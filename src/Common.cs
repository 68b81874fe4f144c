/*
 * Enums whose integer values pass between activities as intent extras and select telco, camera
 * mode, ID type, network state, function and local page.
 */
using Android.OS;
using Android.Util;

namespace SIMRegister
{
    /// <summary>
    /// Explicit values match the ints written to and read from "TelComName" extras; a missing extra
    /// yields 0.
    /// </summary>
    public enum TELCOMNAME : int
    {
        TELCOMNAME_ETL = 0,
        TELCOMNAME_BEELINE = 1,
        TELCOMNAME_UNITEL = 2,
        TELCOMNAME_LAOTELCOM = 3,
    }

    public enum CAMERA_TYPE : int
    {
        CAMERA_SIM = 0,
        CAMERA_FACE = 1,
        CAMERA_IDENTIFIER = 2,
    }

    public enum ID_TYPE : int
    {
        /// <summary>
        /// No explicit values, so these run from 0 to 3 in order.
        /// </summary>
        ID_IDENTIFICATION,
        ID_PASSPORT,
        ID_RESIDENT_REG,
        ID_CERT_ADDRESS,
    }

    public enum NETWORK_TYPE : int
    {
        NETWORK_LOST = 0,
        NETWORK_WIFI = 1,
        NETWORK_CELL = 2,
    }

    public enum SELECTED_FUNCTION: int
    {
        FUNCTION_REGSIM = 0,
        FUNCTION_SEVAEDSIM = 1,
    }

    public enum LOCALWEBCONTENT_TYPE : int
    {
        WEB_TYPE_ABOUT = 0,
        WEB_TYPE_HELP = 1,
    }
}
