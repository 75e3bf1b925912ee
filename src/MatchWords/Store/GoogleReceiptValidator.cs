using System;
using System.Security.Cryptography;
using System.Text;
using Android.BillingClient.Api;

namespace MatchWords.Store
{
    /// <summary>
    /// Checks that a purchase was signed by Google Play for this app: the signature is an RSA
    /// SHA-1 signature of the purchase's original JSON, made with the key of the app's Play
    /// Console licence.
    /// </summary>
    internal static class GoogleReceiptValidator
    {
        /// <summary>
        /// The app's Base64 licence public key from the Play Console. It is not in these files, so
        /// no receipt validates until it is set here.
        /// </summary>
        private const string PublicKey = "";

        public static bool TryValidateReceipt(Purchase purchase)
        {
            if (purchase == null || string.IsNullOrEmpty(purchase.OriginalJson) || string.IsNullOrEmpty(purchase.Signature) || string.IsNullOrEmpty(PublicKey))
                return false;

            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(purchase.OriginalJson), Convert.FromBase64String(purchase.Signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
