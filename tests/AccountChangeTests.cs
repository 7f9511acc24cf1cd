/*
 * End-to-end checks of the account-changing pages, driven over HTTP through the Service helpers.
 * Each test makes fresh installation IDs and addresses from new Guids, so tests neither collide
 * with each other nor trip over rows left behind. Replies are judged by their Result code, by the
 * token's contents as GetTokenProps reads them back, and, where no page reports a value, by
 * reading rows directly with Sql.
 */
using System;
using System.Linq;
using Xunit;
using static VellevanServer.Tests.Service;

namespace VellevanServer.Tests
{
    public class AccountChangeTests
    {
        [Fact]
        public void CreateAccount_RegistersTheUnverifiedAccountAndSetsCookies()
        {
            Guid installation = Guid.NewGuid();
            string tempToken = UnverifiedToken(installation);
            string email = NewEmail();

            // Send is used instead of Get because the referrer must be set and the response
            // headers are read for cookies.
            var response = Send("CreateAccount", "http://localhost/signup", ("installationID", installation.ToString()), ("email", email),
                ("password", "secret"), ("tempToken", tempToken), ("firstName", "Ann"), ("lastName", "Lee"), ("zipcode", "12345"),
                ("emailSignup", "0"), ("initialProduct", "4"), ("whatIsYourRole", "2"), ("brandID", "3"), ("siteID", "7"));
            var reply = System.Xml.Linq.XElement.Parse(response.Body());

            Assert.Equal("Success", reply.Result());
            Assert.Equal(AccountID(tempToken), AccountID(reply.Token()));
            Assert.Equal(email, (string)Props(reply.Token()).Element("email"));
            // concat_ws joins the columns with "|". Each part traces back to the query above:
            // zipcode 12345, emailSignup 0, initialProduct 4, whatIsYourRole 2, a source of Local,
            // brandID 3 and siteID 7, ending with t, PostgreSQL's text form of isVerified being
            // true.
            Assert.Equal("12345|0|4|2|Local|3|7|t", Sql("SELECT concat_ws('|', postalCode, emailSignup, initialProduct, roleActionID, source, brandID, siteID, isVerified)"
                + " FROM account WHERE id = @p0", AccountID(tempToken)));
            // Split(';')[0] keeps only name=value and drops attributes such as Path. The headers
            // are only readable here because the shared client has UseCookies off.
            var cookies = response.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]).ToList();
            Assert.Contains(cookies, c => c.StartsWith("token="));
            Assert.Contains("firstName=Ann", cookies);
            Assert.Contains("lastName=Lee", cookies);
            Assert.Contains("email=" + email, cookies);
        }

        [Fact]
        public void CreateAccount_RefusesEmptyAndTakenAddresses()
        {
            string email = NewEmail();
            string first = RegisteredToken(Guid.NewGuid(), email);

            // The address is taken but sent upper-cased, so the duplicate check is expected to
            // ignore case.
            Assert.Equal("Email_Address_Already_Exists", Get("CreateAccount", ("installationID", Guid.NewGuid().ToString()), ("email", email.ToUpperInvariant()), ("password", "x")).Result());
            Assert.Equal("Invalid_Password", Get("CreateAccount", ("installationID", Guid.NewGuid().ToString()), ("email", NewEmail()), ("password", "")).Result());
            Assert.Equal("Invalid_Email_Address", Get("CreateAccount", ("installationID", Guid.NewGuid().ToString()), ("email", ""), ("password", "x")).Result());

            // The first registration sent no brandID. The same address under brandID 9 is expected
            // to succeed with a separate account, so address uniqueness is held per brand.
            var otherBrand = Get("CreateAccount", ("installationID", Guid.NewGuid().ToString()), ("email", email), ("password", "x"), ("brandID", "9"));
            Assert.Equal("Success", otherBrand.Result());
            Assert.NotEqual(AccountID(first), AccountID(otherBrand.Token()));
        }

        [Fact]
        public void ChangeAccountPassword_ChecksTheOldPassword()
        {
            Guid installation = Guid.NewGuid();
            string email = NewEmail();
            // The account's password is "old", which the calls below use as the correct old
            // password.
            RegisteredToken(installation, email, "old");

            Assert.Equal("Wrong_Password", Get("ChangeAccountPassword", ("installationID", installation.ToString()), ("email", email), ("oldpassword", "wrong"), ("newpassword", "new")).Result());
            // The correct old password against an unknown address gives Account_Does_Not_Exist
            // rather than Wrong_Password.
            Assert.Equal("Account_Does_Not_Exist", Get("ChangeAccountPassword", ("installationID", installation.ToString()), ("email", NewEmail()), ("oldpassword", "old"), ("newpassword", "new")).Result());
            Assert.Equal("Invalid_Password", Get("ChangeAccountPassword", ("installationID", installation.ToString()), ("email", email), ("oldpassword", "old"), ("newpassword", "")).Result());

            // An upper-cased address still finds the account, and the fresh token keeps the
            // installation it was asked for.
            var reply = Get("ChangeAccountPassword", ("installationID", installation.ToString()), ("email", email.ToUpperInvariant()), ("oldpassword", "old"), ("newpassword", "new"));
            Assert.Equal("Success", reply.Result());
            Assert.Equal(installation, (Guid)Props(reply.Token()).Element("installationID"));

            string json = Text("ChangeAccountPassword", ("installationID", installation.ToString()), ("email", email), ("oldpassword", "new"), ("newpassword", "newer"), ("responseFormat", "json"));
            Assert.StartsWith("{\"Result\":\"Success\",\"token\":\"", json);
            // With no installationID the reply is Server_Error, and in JSON only the Result field
            // appears.
            Assert.Equal("{\"Result\":\"Server_Error\"}", Text("ChangeAccountPassword", ("email", email), ("oldpassword", "newer"), ("newpassword", "x"), ("responseFormat", "json")));
        }

        [Fact]
        public void ChangeAccountEmailAddress_MovesTheAccountToAFreeAddress()
        {
            Guid installation = Guid.NewGuid();
            string token = UnverifiedToken(installation);
            string taken = NewEmail();
            RegisteredToken(Guid.NewGuid(), taken);
            string email = NewEmail();

            (string, string)[] Change(string old, string now) => new[] { ("installationID", installation.ToString()), ("token", token), ("oldEmailAddress", old), ("newEmailAddress", now) };
            Assert.Equal("Email_Address_Already_Exists", Get("ChangeAccountEmailAddress", Change(null, taken)).Result());
            Assert.Equal("Invalid_Email_Address", Get("ChangeAccountEmailAddress", Change(null, "")).Result());
            Assert.Equal("Old_Email_Address_Mismatch", Get("ChangeAccountEmailAddress", Change("other@example.com", email)).Result());

            // With the old address left empty, the check against it does not stop the change.
            var reply = Get("ChangeAccountEmailAddress", Change(null, email));
            Assert.Equal("Success", reply.Result());
            Assert.Equal(email, (string)Props(reply.Token()).Element("email"));
        }

        [Fact]
        public void UpdateAccount_ChangesEmailAndName()
        {
            Guid installation = Guid.NewGuid();
            string email = NewEmail();
            string token = RegisteredToken(installation, email);
            string newEmail = NewEmail();

            var reply = Get("UpdateAccount", ("installationID", installation.ToString()), ("token", token), ("oldEmailAddress", email),
                ("newEmailAddress", newEmail), ("firstName", "Kim"), ("lastName", "Ng"));
            Assert.Equal("Success", reply.Result());
            var props = Props(reply.Token());
            Assert.Equal(newEmail, (string)props.Element("email"));
            Assert.Equal("Kim", (string)props.Element("firstName"));
            Assert.Equal("Ng", (string)props.Element("lastName"));

            Assert.Equal("Old_Email_Address_Mismatch", Get("UpdateAccount", ("installationID", installation.ToString()), ("token", token), ("oldEmailAddress", email),
                ("newEmailAddress", NewEmail()), ("firstName", "Lo"), ("lastName", "Ma")).Result());
            Assert.Equal("Kim", (string)Props(token).Element("firstName"));
        }

        [Fact]
        public void EmailSignup_KeepsTheAddressWithTheAccount()
        {
            Guid installation = Guid.NewGuid();
            string token = UnverifiedToken(installation);

            Assert.Equal("Success", Get("EmailSignup", ("installationID", installation.ToString()), ("token", token), ("emailAddress", "news@example.com")).Result());
            Assert.Equal("news@example.com|127.0.0.1", Sql("SELECT emailAddress || '|' || ipAddress FROM emailSignup WHERE accountID = @p0", AccountID(token)));
            Assert.Equal("Invalid_Email_Address", Get("EmailSignup", ("installationID", installation.ToString()), ("token", token), ("emailAddress", "")).Result());
            // The token is valid but belongs to another installation, so TokenHelper's
            // installation comparison rejects it.
            Assert.Equal("Invalid_Token", Get("EmailSignup", ("installationID", Guid.NewGuid().ToString()), ("token", token), ("emailAddress", "a@example.com")).Result());
        }
    }
}
