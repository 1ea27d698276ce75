namespace EvvaTix
{
    public class xAPI_URL
    {

        /// <summary>
        /// These flags are not read here. xValue and xValueCGU always return the production URLs
        /// whatever the flags say.
        /// </summary>
        public const bool IS_DEV = false;
        public const bool IS_REC = false;
        public const bool IS_PROD = true;

        private static readonly string API_URL_DEV = "http://192.168.0.162/api/";
        private static readonly string API_URL_REC = "http://rec.service.example/api";
        private static readonly string API_URL_PROD = "https://www.service.example/api";


        private static readonly string CGU_URL_DEV = "http://192.168.0.162/api/html/cgu";
        private static readonly string CGU_URL_REC = "http://rec.service.example/api/html/cgu";
        private static readonly string CGU_URL_PROD = "http://www.service.example/api/html/cgu";


        /// <summary>
        /// Read once through Config.API_URL, a static readonly field, so a changed value only takes
        /// effect after a restart.
        /// </summary>
        public static string xValue
        {
            get
            {

                return API_URL_PROD;
            }
        }
        public static string xValueCGU
        {
            get
            {

                return CGU_URL_PROD;
            }
        }
    }
}
