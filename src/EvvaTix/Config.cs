/*
 * Holds app-wide constants. The two URLs are read from xAPI_URL once, when Config is first used,
 * so later changes to the environment are not picked up.
 */
using EvvaTix;

namespace EvvaTix
{
    public class Config
    {
        public static readonly string API_URL = xAPI_URL.xValue;

        public static readonly string URL_CGU = xAPI_URL.xValueCGU;

        public const double DefaultTarifMin = 2.0;

        public const string TOKEN_ANONYMOUS = "ANONYMOUS_TOKEN_PLACEHOLDER";

        public const string DefaultPlatformCallNumber = "+33100000000";

        public const int TimerRefreshPsys = 60;

    }
}
