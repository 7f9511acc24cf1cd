using System;

namespace VellevanX.Core
{
    /// <summary>
    /// What an account token holds. Serialized with XmlSerializer and encrypted by
    /// Objects.Account.GetEncryptedToken.
    /// </summary>
    public class AccountToken
    {
        public AccountTokenData token = new AccountTokenData();
    }

    public class AccountTokenData
    {
        /// <summary>
        /// The account's GUID in "N" form.
        /// </summary>
        public string accountID;

        /// <summary>
        /// The installation the token was issued for.
        /// </summary>
        public Guid installationID;

        public string firstName;
        public string lastName;
        public string email;

        /// <summary>
        /// The account's permission flags.
        /// </summary>
        public int specialOps;
    }
}
