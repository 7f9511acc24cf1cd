using System;

namespace VellevanX.Core
{
    public static class TokenHelper
    {
        public static ReturnCodes CheckToken(string token, Guid installationID, out AccountToken accountToken, out string resultXML)
        {
            return CheckToken(token, installationID, out accountToken, out resultXML, false);
        }

        /// <summary>
        /// Invalid_Token when the token doesn't decrypt, or when installationID is not Guid.Empty
        /// and differs from the token's. With checkAccountExists, Account_Does_Not_Exist when the
        /// token's account is gone. resultXML is the reply for the code returned.
        /// </summary>
        public static ReturnCodes CheckToken(string token, Guid installationID, out AccountToken accountToken, out string resultXML, bool checkAccountExists)
        {
            ReturnCodes code = ReturnCodes.Success;
            accountToken = Objects.Account.GetDecryptedToken(token);

            if (accountToken == null || (installationID != Guid.Empty && accountToken.token.installationID != installationID))
                code = ReturnCodes.Invalid_Token;
            else if (checkAccountExists && !new Objects.Account().GetAccountByID(accountToken.token.accountID))
                code = ReturnCodes.Account_Does_Not_Exist;

            resultXML = ReturnCodesHelper.BuildResultXML(code);
            return code;
        }
    }
}
