namespace EvvaTix
{
    public class xAPI_URL
    {

        /// <summary>
        /// These flags are not read here. xValue returns ELVOZA_API_URL from the environment when
        /// it is set, else the production URL; xValueCGU always returns the production URL.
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
                string url = System.Environment.GetEnvironmentVariable("ELVOZA_API_URL");
                if (!string.IsNullOrEmpty(url))
                    return url;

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
