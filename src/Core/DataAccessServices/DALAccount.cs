/*
 * Handles account registration, token revalidation and profile changes on top of
 * VellevanXDataContext, each method opening one context for its work. Methods that take a token
 * first go through TokenAccount, which checks the token against the installation and loads its
 * row. Successful replies are then built by SuccessXML and TokenXML from the row's current values,
 * so the returned token reflects the change just made. E-mail lookups share the AccountByEmail
 * condition, and e-mail changes share CheckEmailChange. Passwords go through HashPassword and
 * VerifyPassword, which both rely on DeriveKey.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Linq;
using VellevanX.Core.DBContext;

namespace VellevanX.Core.DataAccessServices
{
    /// <summary>
    /// The account operations of the pages. Each reply is a ServiceResult document; where a
    /// client challenge is taken, a successful reply carries it encrypted with the token's cipher.
    /// Accounts are told apart by e-mail, without regard to case, within their brand (a null
    /// brandID is a brand of its own). Passwords are stored only as a salted hash.
    /// </summary>
    public class DALAccount
    {
        private const string AccountByEmail = "lower(email) = lower(@p0) AND brandID IS NOT DISTINCT FROM @p1::int";

        /// <summary>
        /// Makes an unverified account whose e-mail is the installation GUID in "N" form, or finds
        /// the one the installation has, and answers Success with its token.
        /// </summary>
        public void RegisterUnverifiedAccount(Guid installationID, string ipAddress, string siteID, out string result, bool isTest)
        {
            // The same "N" string is the lookup key and also fills both the email and the
            // installationID column of a new row.
            string installation = installationID.ToString("N");
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                // Only an unverified row counts, so an installation whose account is already
                // verified gets a new unverified row.
                Account account = db.FindAccount("installationID = @p0 AND NOT isVerified", installation);
                if (account == null)
                {
                    string id = Guid.NewGuid().ToString("N");
                    // @p1 appears twice, so one value fills both email and installationID.
                    db.Execute("INSERT INTO account (id, email, installationID, siteID, ipAddress, isTest) VALUES (@p0, @p1, @p1, @p2, @p3, @p4)",
                        id, installation, siteID, ipAddress, isTest);
                    // The row is read back so the token is built from the values as stored.
                    account = db.FindAccount("id = @p0", id);
                }

                result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Success, TokenXML(account, installationID));
            }
        }

        /// <summary>
        /// Registers the account: the unverified account of the installation that tempToken names
        /// becomes the registered one, else a new account is made.
        /// </summary>
        public bool RegisterNewAccount(string emailAddress, string password, Guid installationID, string siteID, int emailSignup, string tempToken,
            string firstName, string lastName, string postalCode, byte initialProduct, int? roleActionID, string source, int? brandID, out string result)
        {
            // The code stays Success unless a check fails, and it decides both the reply and the
            // return value.
            ReturnCodes code = ReturnCodes.Success;
            Account account = null;

            // The e-mail is checked before the password, so with both empty the reply is
            // Invalid_Email_Address.
            if (string.IsNullOrEmpty(emailAddress))
                code = ReturnCodes.Invalid_Email_Address;
            else if (string.IsNullOrEmpty(password))
                code = ReturnCodes.Invalid_Password;
            else
            {
                using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
                {
                    // An address already taken in this brand stops registration before any row is
                    // touched.
                    if (db.FindAccount(AccountByEmail, emailAddress, brandID) != null)
                        code = ReturnCodes.Email_Address_Already_Exists;
                    else
                    {
                        // A tempToken that does not decrypt yields null, and one issued to another
                        // installation is ignored; either way a new account is made.
                        AccountToken temp = Objects.Account.GetDecryptedToken(tempToken);
                        if (temp != null && temp.token.installationID == installationID)
                            account = db.FindAccount("id = @p0 AND NOT isVerified", temp.token.accountID);

                        // The found unverified row keeps its id. Otherwise a new id is inserted
                        // first, so that one UPDATE completes both cases.
                        string id = account != null ? account.id : Guid.NewGuid().ToString("N");
                        if (account == null)
                            db.Execute("INSERT INTO account (id, installationID) VALUES (@p0, @p1)", id, installationID.ToString("N"));

                        // Setting isVerified takes the row out of the unverified lookups used here
                        // and by RegisterUnverifiedAccount; initialProduct is sent as a short.
                        db.Execute("UPDATE account SET email = @p1, passwordHash = @p2, firstName = @p3, lastName = @p4, postalCode = @p5, emailSignup = @p6,"
                            + " initialProduct = @p7, roleActionID = @p8, source = @p9, brandID = @p10, siteID = @p11, isVerified = TRUE WHERE id = @p0",
                            id, emailAddress, HashPassword(password), firstName, lastName, postalCode, emailSignup, (short)initialProduct, roleActionID, source, brandID, siteID);
                        // The row is read again so the reply token carries the values just
                        // written.
                        account = db.FindAccount("id = @p0", id);
                    }
                }
            }

            // Only a successful reply carries a token, and code stays Success only on the path
            // that re-read the row.
            result = code == ReturnCodes.Success
                ? ReturnCodesHelper.BuildResultXML(code, TokenXML(account, installationID))
                : ReturnCodesHelper.BuildResultXML(code);
            return code == ReturnCodes.Success;
        }

        /// <summary>
        /// Checks the token against the installation and that its account still exists, and answers
        /// Success with a fresh token built from the account's current row.
        /// </summary>
        public void RevalidateAccountLogin(Guid installationID, string ipAddress, string token, string clientChallengeUnencrypted, out string result)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                // On failure, TokenAccount has already put the failing reply in result.
                Account account = TokenAccount(db, token, installationID, out result);
                if (account != null)
                    result = SuccessXML(account, installationID, clientChallengeUnencrypted);
            }
        }

        public void AccountChangePassword(string emailAddress, string oldPassword, string newPassword, Guid installationID, string ipAddress,
            string clientChallengeUnencrypted, ref string result, int? brandID)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                // The account is found by e-mail and brand, not by token, so the old password is
                // the only credential checked.
                Account account = db.FindAccount(AccountByEmail, emailAddress, brandID);
                // The checks run in order: unknown account, then wrong old password, then empty
                // new password.
                if (account == null)
                    result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Account_Does_Not_Exist);
                else if (!VerifyPassword(oldPassword, account.passwordHash))
                    result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Wrong_Password);
                else if (string.IsNullOrEmpty(newPassword))
                    result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Invalid_Password);
                else
                {
                    // HashPassword draws a fresh salt, so the stored string changes even when the
                    // password stays the same.
                    db.Execute("UPDATE account SET passwordHash = @p1 WHERE id = @p0", account.id, HashPassword(newPassword));
                    result = SuccessXML(account, installationID, clientChallengeUnencrypted);
                }
            }
        }

        public bool AccountChangeEmailAddress(string token, string oldEmailAddress, string newEmailAddress, Guid installationID, string ipAddress,
            string clientChallengeUnencrypted, ref string result)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                // On failure, result already holds TokenAccount's reply.
                Account account = TokenAccount(db, token, installationID, out result);
                if (account == null)
                    return false;

                // A failed check replaces the reply with its own code and leaves the row
                // unchanged.
                ReturnCodes code = CheckEmailChange(db, account, oldEmailAddress, newEmailAddress);
                if (code != ReturnCodes.Success)
                {
                    result = ReturnCodesHelper.BuildResultXML(code);
                    return false;
                }

                db.Execute("UPDATE account SET email = @p1 WHERE id = @p0", account.id, newEmailAddress);
                // The loaded row is updated in memory too, so the reply token carries the new
                // address without another read.
                account.email = newEmailAddress;
                result = SuccessXML(account, installationID, clientChallengeUnencrypted);
                return true;
            }
        }

        public void AccountChangeName(string token, string firstName, string lastName, Guid installationID, string ipAddress,
            string clientChallengeUnencrypted, ref string result)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                Account account = TokenAccount(db, token, installationID, out result);
                if (account == null)
                    return;

                db.Execute("UPDATE account SET firstName = @p1, lastName = @p2 WHERE id = @p0", account.id, firstName, lastName);
                // As with the e-mail change, the names are mirrored in memory so the reply token
                // shows them.
                account.firstName = firstName;
                account.lastName = lastName;
                result = SuccessXML(account, installationID, clientChallengeUnencrypted);
            }
        }

        /// <summary>
        /// Keeps a non-empty address with the token's account, the caller's IP and the time.
        /// </summary>
        public void EmailSignup(string token, Guid installationID, string ipAddress, string emailAddress, ref string result)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                Account account = TokenAccount(db, token, installationID, out result);
                if (account == null)
                    return;

                // The address is checked after the token, so a bad token reports the token error
                // even when the address is also empty.
                if (string.IsNullOrEmpty(emailAddress))
                {
                    result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Invalid_Email_Address);
                    return;
                }

                db.Execute("INSERT INTO emailSignup (accountID, emailAddress, ipAddress) VALUES (@p0, @p1, @p2)", account.id, emailAddress, ipAddress);
                result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Success);
            }
        }

        public string GetAccountProfile(Guid accountID)
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
            {
                // The "N" form gives 32 hex digits without hyphens, the form registration stores
                // ids in.
                Account a = db.FindAccount("id = @p0", accountID.ToString("N"));
                if (a == null)
                    return ReturnCodesHelper.BuildResultXML(ReturnCodes.Account_Does_Not_Exist);

                // An XElement with null content is written as an empty element, so a missing
                // birthday appears as <birthday />; the booleans are written as true or false.
                XElement profile = new XElement("profile",
                    new XElement("email", a.email),
                    new XElement("firstName", a.firstName),
                    new XElement("lastName", a.lastName),
                    new XElement("postalCode", a.postalCode),
                    new XElement("genderID", a.genderID),
                    new XElement("birthday", a.birthday.HasValue ? a.birthday.Value.ToString("yyyy-MM-dd") : null),
                    new XElement("doesLikeBook", a.doesLikeBook),
                    new XElement("doesLikeCard", a.doesLikeCard),
                    new XElement("doesLikeCalendar", a.doesLikeCalendar),
                    new XElement("doesLikePoster", a.doesLikePoster),
                    new XElement("doesLikePrint", a.doesLikePrint),
                    new XElement("doesLikeCanvas", a.doesLikeCanvas),
                    new XElement("doesLikePanel", a.doesLikePanel));
                // DisableFormatting keeps the profile on one line inside the result document.
                return ReturnCodesHelper.BuildResultXML(ReturnCodes.Success, profile.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// The rule of every e-mail change: the account's e-mail equals oldEmailAddress, and the
        /// new address is non-empty and free in the account's brand.
        /// </summary>
        internal static ReturnCodes CheckEmailChange(VellevanXDataContext db, Account account, string oldEmailAddress, string newEmailAddress)
        {
            if (!string.Equals(account.email, oldEmailAddress, StringComparison.OrdinalIgnoreCase))
                return ReturnCodes.Old_Email_Address_Mismatch;
            if (string.IsNullOrEmpty(newEmailAddress))
                return ReturnCodes.Invalid_Email_Address;
            if (db.FindAccount(AccountByEmail + " AND id <> @p2", newEmailAddress, account.brandID, account.id) != null)
                return ReturnCodes.Email_Address_Already_Exists;
            return ReturnCodes.Success;
        }

        /// <summary>
        /// The token's account when the token checks against the installation and the account still
        /// exists; else null, with result holding the failing reply.
        /// </summary>
        private static Account TokenAccount(VellevanXDataContext db, string token, Guid installationID, out string result)
        {
            AccountToken accountToken;
            // When the check does not return Success, null is returned and result is left as
            // CheckToken set it.
            if (TokenHelper.CheckToken(token, installationID, out accountToken, out result) != ReturnCodes.Success)
                return null;

            // The token can still be valid after its account row is gone, which is caught here.
            Account account = db.FindAccount("id = @p0", accountToken.token.accountID);
            if (account == null)
                result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Account_Does_Not_Exist);
            return account;
        }

        private static string SuccessXML(Account account, Guid installationID, string clientChallengeUnencrypted)
        {
            // The client's challenge comes back encrypted with the same key as the token and is
            // placed after the token element.
            return ReturnCodesHelper.BuildResultXML(ReturnCodes.Success,
                TokenXML(account, installationID) + "<challenge>" + Objects.Account.Encrypt(clientChallengeUnencrypted) + "</challenge>");
        }

        private static string TokenXML(Account account, Guid installationID)
        {
            // The token copies the row's id, names, e-mail and permission flags, and binds them to
            // the requesting installation.
            AccountToken token = new AccountToken();
            token.token.accountID = account.id;
            token.token.installationID = installationID;
            token.token.firstName = account.firstName;
            token.token.lastName = account.lastName;
            token.token.email = account.email;
            token.token.specialOps = account.specialOps;
            return "<token>" + Objects.Account.GetEncryptedToken(token) + "</token>";
        }

        private static string HashPassword(string password)
        {
            // Each hash gets 16 random bytes of salt. The stored form is base64(salt):base64(key),
            // for example 24 + 1 + 44 = 69 characters.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(DeriveKey(password, salt));
        }

        private static bool VerifyPassword(string password, string passwordHash)
        {
            // An unverified account has no password.
            if (password == null || passwordHash == null)
                return false;
            // parts[0] is the salt and parts[1] the key. The key is derived again from the given
            // password and that salt, and the two Base64 strings are compared.
            string[] parts = passwordHash.Split(':');
            return parts[1] == Convert.ToBase64String(DeriveKey(password, Convert.FromBase64String(parts[0])));
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            // PBKDF2 with SHA-256, 10,000 iterations and a 32-byte output. Hashing and verifying
            // must use the same settings, or no stored hash will match.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000, HashAlgorithmName.SHA256))
                return pbkdf2.GetBytes(32);
        }
    }
}
