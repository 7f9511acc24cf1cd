using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using VellevanX.Core.DBContext;

namespace VellevanX.Core.Objects
{
    /// <summary>
    /// An account as the pages see it, and the cipher of its tokens: AES-256-CBC with the key of
    /// Web.config's TokenKey, the random IV ahead of the cipher text, all in Base64.
    /// </summary>
    public class Account
    {
        private static readonly XmlSerializer TokenSerializer = new XmlSerializer(typeof(AccountToken));

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }

        /// <summary>
        /// Fills the names and the e-mail address from the account row; false for an unknown id.
        /// </summary>
        public bool GetAccountByID(string accountID)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                DBContext.Account account = db.FindAccount("id = @p0", accountID);
                if (account == null)
                    return false;

                FirstName = account.firstName;
                LastName = account.lastName;
                EmailAddress = account.email;
                return true;
            }
        }

        /// <summary>
        /// The token's contents, or null for anything that doesn't decrypt.
        /// </summary>
        public static AccountToken GetDecryptedToken(string token)
        {
            try
            {
                using (StringReader reader = new StringReader(Decrypt(token)))
                    return (AccountToken)TokenSerializer.Deserialize(reader);
            }
            catch
            {
                return null;
            }
        }

        public static string GetEncryptedToken(AccountToken token)
        {
            using (StringWriter writer = new StringWriter())
            {
                TokenSerializer.Serialize(writer, token);
                return Encrypt(writer.ToString());
            }
        }

        public static string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        private static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes())
            {
                aes.IV = data.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Key = Convert.FromBase64String(ConfigurationManager.AppSettings["TokenKey"]);
            return aes;
        }
    }
}
