/*
 * End-to-end checks of the pages that issue, check and read account tokens. Each test makes an
 * unverified account for a fresh installation, changes its row directly with Sql where needed, and
 * then compares page replies. It also checks the error codes for a wrong installation, a damaged
 * token, a deleted account and a missing installationID.
 */
using System;
using Xunit;
using static VellevanServer.Tests.Service;

namespace VellevanServer.Tests
{
    public class TokenPagesTests
    {
        [Fact]
        public void CreateUnverifiedAccount_GivesAnInstallationItsOneAccount()
        {
            Guid installation = Guid.NewGuid();
            string token = UnverifiedToken(installation);

            // An unverified account's address is its installation ID in "N" form.
            Assert.Equal(installation.ToString("N"), (string)Props(token).Element("email"));
            // Asking again for the same installation returns the same account, while a new
            // installation gets a different one.
            Assert.Equal(AccountID(token), AccountID(UnverifiedToken(installation)));
            Assert.NotEqual(AccountID(token), AccountID(UnverifiedToken(Guid.NewGuid())));
            Assert.Equal("Server_Error", Get("CreateUnverifiedAccount").Result());
        }

        [Fact]
        public void CheckAccountToken_HoldsATokenToItsInstallation()
        {
            Guid installation = Guid.NewGuid();
            string token = UnverifiedToken(installation);

            Assert.Equal("Success", Get("CheckAccountToken", ("installationID", installation.ToString()), ("token", token)).Result());
            Assert.Equal("Invalid_Token", Get("CheckAccountToken", ("installationID", Guid.NewGuid().ToString()), ("token", token)).Result());
            // Replacing the first character is expected to make the token fail to decrypt, which
            // TokenHelper reports as Invalid_Token.
            Assert.Equal("Invalid_Token", Get("CheckAccountToken", ("installationID", installation.ToString()), ("token", "A" + token.Substring(1))).Result());
            // Leaving out installationID gives Server_Error rather than skipping the installation
            // check.
            Assert.Equal("Server_Error", Get("CheckAccountToken", ("token", token)).Result());

            Sql("DELETE FROM account WHERE id = @p0", AccountID(token));
            // With the row deleted, the page answers Account_Does_Not_Exist, the code TokenHelper
            // returns when checkAccountExists is set.
            Assert.Equal("Account_Does_Not_Exist", Get("CheckAccountToken", ("installationID", installation.ToString()), ("token", token)).Result());
        }

        [Fact]
        public void AccountPermission_AnswersTheTokensFlags()
        {
            Guid installation = Guid.NewGuid();
            // Because one installation keeps one account, the token issued on the next line
            // belongs to this updated account and is expected to report flags 5.
            Sql("UPDATE account SET specialOps = 5 WHERE id = @p0", AccountID(UnverifiedToken(installation)));
            string token = UnverifiedToken(installation);

            var reply = Get("AccountPermission", ("installationID", installation.ToString()), ("token", token));
            Assert.Equal("Success", reply.Result());
            Assert.Equal("5", (string)reply.Element("flags"));
            Assert.Equal("Invalid_Token", Get("AccountPermission", ("installationID", Guid.NewGuid().ToString()), ("token", token)).Result());
            Assert.Equal("Server_Error", Get("AccountPermission", ("token", token)).Result());
        }

        [Fact]
        public void GetTokenProps_RefreshesNameAndEmailFromTheAccount()
        {
            Guid installation = Guid.NewGuid();
            string token = UnverifiedToken(installation);
            Sql("UPDATE account SET firstName = 'Ida', lastName = 'Berg', email = 'ida@example.com' WHERE id = @p0", AccountID(token));

            var props = Props(token);
            Assert.Equal("Ida", (string)props.Element("firstName"));
            Assert.Equal("Berg", (string)props.Element("lastName"));
            Assert.Equal("ida@example.com", (string)props.Element("email"));
            Assert.Equal(installation, (Guid)props.Element("installationID"));
            Assert.Equal("Server_Error", Get("GetTokenProps", ("token", "not a token")).Result());
        }

        [Fact]
        public void RevalidateLoginAccount_IssuesAFreshTokenFromTheAccount()
        {
            Guid installation = Guid.NewGuid();
            string token = UnverifiedToken(installation);
            Sql("UPDATE account SET firstName = 'Ola' WHERE id = @p0", AccountID(token));

            // The reply should carry a fresh token built from the current account, plus a
            // non-empty challenge that does not contain the client's own string c-42.
            var reply = Get("RevalidateLoginAccount", ("installationID", installation.ToString()), ("token", token), ("clientChallenge", "c-42"));
            Assert.Equal("Success", reply.Result());
            Assert.Equal("Ola", (string)Props(reply.Token()).Element("firstName"));
            Assert.False(string.IsNullOrEmpty((string)reply.Element("challenge")));
            Assert.DoesNotContain("c-42", (string)reply.Element("challenge"));

            Assert.Equal("Invalid_Token", Get("RevalidateLoginAccount", ("installationID", Guid.NewGuid().ToString()), ("token", token)).Result());
            Sql("DELETE FROM account WHERE id = @p0", AccountID(token));
            // After the row is deleted, revalidation reports the missing account rather than
            // issuing a token.
            Assert.Equal("Account_Does_Not_Exist", Get("RevalidateLoginAccount", ("installationID", installation.ToString()), ("token", token)).Result());
        }
    }
}
