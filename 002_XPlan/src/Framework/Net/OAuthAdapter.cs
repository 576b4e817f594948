/*
 * Carries out the request-token step of OAuth 1.0. FetchRequestToken builds the oauth_* parameters
 * from the public fields, signs them with HMAC-SHA1 using the consumer secret, sends them in an
 * Authorization header, and parses the form-encoded reply. ConsumerKey, ConsumerSecret and
 * Callback must be set before the call. The request is synchronous and returns only the
 * oauth_token value from the reply.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Framework.Net
{
    public class OAuthAdapter
    {
        public const string DefaultSignatureMethod = "HMAC-SHA1";
        public const string DefaultVersion = "1.0";

        public string SignatureMethod = OAuthAdapter.DefaultSignatureMethod;
        public string Version = OAuthAdapter.DefaultVersion;

        public string ConsumerKey;
        public string ConsumerSecret;
        public string Callback;

        /// <summary>
        /// Unix time in whole seconds, as decimal text.
        /// </summary>
        private static string GenerateTimeStamp()
        {
            return ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }

        /// <summary>
        /// The nonce is the Base64 of the timestamp text, so it depends only on the current second.
        /// </summary>
        private static string GenerateNonce(string timeStamp)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(timeStamp));
        }

        public string FetchRequestToken(string method, string url)
        {
            // The URL is lowercased both for the request and in the signature base, so the two
            // agree.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url.ToLower());

            request.Method = method;

            string timeStamp = OAuthAdapter.GenerateTimeStamp();

            #region Calculate OAuth Signature

            Common.ParametersDictionary parameters = new Common.ParametersDictionary();

            // Each value is percent-encoded as it is added, and the joined parameter string is
            // encoded once more inside the signature base.
            parameters.Add("oauth_callback", Uri.EscapeDataString(this.Callback));
            parameters.Add("oauth_consumer_key", Uri.EscapeDataString(this.ConsumerKey));
            parameters.Add("oauth_nonce", Uri.EscapeDataString(OAuthAdapter.GenerateNonce(timeStamp)));
            // The signature base lists the parameters sorted by name.
            parameters.Add("oauth_signature_method", Uri.EscapeDataString(this.SignatureMethod));
            parameters.Add("oauth_timestamp", Uri.EscapeDataString(timeStamp));
            parameters.Add("oauth_version", Uri.EscapeDataString(this.Version));

            // The signature base is the uppercase method, the encoded URL and the encoded
            // parameter string, joined by "&".
            string signatureBase = request.Method.ToUpper() + "&" + Uri.EscapeDataString(url.ToLower()) + "&" + Uri.EscapeDataString(parameters.ToString("&", "="));

            ASCIIEncoding encoding = new ASCIIEncoding();

            // The signing key is the consumer secret followed by "&" and nothing else, because no
            // token secret exists yet at this step.
            byte[] key = (encoding.GetBytes(this.ConsumerSecret + "&"));
            byte[] value = (encoding.GetBytes(signatureBase));
            string signature;

            using (HMACSHA1 hmacsha1 = new HMACSHA1(key))
            {
                signature = Convert.ToBase64String(hmacsha1.ComputeHash(value));
            }

            // The Base64 signature can contain '+', '/' and '=', so it is percent-encoded like the
            // other header values.
            signature = Uri.EscapeDataString(signature);

            #endregion

            #region Build authorization header for request

            parameters.Add("oauth_signature", signature);

            // The parameters are joined with commas, and their values are not quoted.
            string authorizationHeader = "OAuth " + parameters.ToString(",", "=");

            request.Headers.Add(HttpRequestHeader.Authorization, authorizationHeader);

            #endregion

            #region Execute request

            // GetResponse throws a WebException for an HTTP error status, so a failed request
            // surfaces here as an exception.
            WebResponse response = request.GetResponse();
            StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string responseText = streamReader.ReadToEnd();

            streamReader.Close();
            response.Close();

            #endregion

            #region Analyse response
            //-----------------------------------------
            //
            // Response format:
            //
            //   oauth_callback_confirmed=true&oauth_token=AAAAxxxxxxxxx&oauth_token_secret=BBBBxxxxxxx
            //
            //-----------------------------------------

            Common.ParametersDictionary responseParameters = new Common.ParametersDictionary();
            string callback;
            string token;

            responseParameters.Parse(responseText, new string[] { "&" }, new string[] { "=" }, false);

            // A missing oauth_callback_confirmed, or a value other than "true" in any letter case,
            // throws an ApplicationException; so does a missing oauth_token.
            if (false == responseParameters.TryGetValue("oauth_callback_confirmed", out callback))
                throw new ApplicationException("Invalid authorization reply.");

            if (callback.ToLower() != "true")
                throw new ApplicationException("Unconfirmed callback.");

            if (false == responseParameters.TryGetValue("oauth_token", out token))
                throw new ApplicationException("Invalid authorization reply.");

            #endregion

            return token;
        }
    }
}
