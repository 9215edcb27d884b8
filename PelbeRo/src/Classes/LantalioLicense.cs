using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace PelbeRo.Classes
{
    /// <summary>
    /// A registration as the licence service takes it: the customer, the computer and user it is for, the licence
    /// type (Developer, Reader or Ewr), the version, and the access token built from them; LicenseKey is the key
    /// that the service gave, "" until it gives one.
    /// </summary>
    public class LantalioLicenseModel
    {
        public string CustomerNumber { get; set; }
        public string CustomerPin { get; set; }
        public string ComputerName { get; set; }
        public string CurrentUser { get; set; }
        public string LicenseType { get; set; }
        public string UserEmail { get; set; }
        public bool AcceptsEmail { get; set; }
        public string AccessToken { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseVersion { get; set; }
    }

    /// <summary>
    /// The calls to the licence service at the address of the local setting LicenseService: Eor for the add-in's
    /// licences (Developer, Reader), Ewr for the servers'; the actions register, reregister and unregister.
    /// </summary>
    public static class LantalioLicenseUtil
    {
        /// <summary>
        /// The SHA-256 of the four values, in hexadecimal.
        /// </summary>
        public static string BuildAccessTokenHash(string customerNumber, string customerPin, string currentUser, string licenseVersion)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", customerNumber, customerPin, currentUser, licenseVersion)));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        public static string CallRestServiceEor(string action, LantalioLicenseModel model, string service)
        {
            return CallRestService("eor", action, model, service);
        }

        public static string CallRestServiceEwr(string action, LantalioLicenseModel model, string service)
        {
            return CallRestService("ewr", action, model, service);
        }

        /// <summary>
        /// Posts the model as JSON to LicenseService + "service/product/action" and gives back the answer's text. An
        /// accepted call answers the licence key, which is also set in the model's LicenseKey; a refusal's text is
        /// given back and changes nothing. A service that does not answer throws.
        /// </summary>
        private static string CallRestService(string product, string action, LantalioLicenseModel model, string service)
        {
            // The manual tests call the service without the add-in: they get the default address.
            string address = (Globals.PelbeRo?.Settings ?? new Settings()).LicenseService;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    string answer = client.UploadString(new Uri(new Uri(address), service + "/" + product + "/" + action), JsonConvert.SerializeObject(model));
                    model.LicenseKey = answer;
                    return answer;
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
    }
}
