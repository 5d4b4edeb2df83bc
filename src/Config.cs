using System.Configuration;

namespace UHFSDK
{
    /// <summary>
    /// The server addresses, read from the appSettings keys of the same names.
    /// </summary>
    public static class Config
    {
        public static string Url
        {
            get { return ConfigurationManager.AppSettings["Url"]; }
        }

        public static string Urljy
        {
            get { return ConfigurationManager.AppSettings["Urljy"]; }
        }

        public static string Urlyc
        {
            get { return ConfigurationManager.AppSettings["Urlyc"]; }
        }
    }
}
