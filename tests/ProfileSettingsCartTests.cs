/*
 * End-to-end checks of the profile, settings, shopping-cart and transfer pages. Where no page
 * writes a value, state is set up by writing rows directly with Sql before the page is called.
 * Each test then reads the page's reply and, where it matters, the rows that remain.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;
using static VellevanServer.Tests.Service;

namespace VellevanServer.Tests
{
    public class ProfileSettingsCartTests
    {
        [Fact]
        public void GetAccountProfile_AnswersTheAccountsProfile()
        {
            string token = RegisteredToken(Guid.NewGuid(), NewEmail());
            // Sets profile fields that no page in these tests writes, so the profile reply has
            // known values to compare.
            Sql("UPDATE account SET firstName = 'Eva', genderID = 2, birthday = '1990-04-05', doesLikeCard = TRUE WHERE id = @p0", AccountID(token));

            var reply = Get("GetAccountProfile", ("token", token));
            Assert.Equal("Success", reply.Result());
            var profile = reply.Element("profile");
            Assert.Equal("Eva", (string)profile.Element("firstName"));
            Assert.Equal("2", (string)profile.Element("genderID"));
            Assert.Equal("1990-04-05", (string)profile.Element("birthday"));
            // Flags come back as lowercase true or false, and a like that was never set, such as
            // doesLikeBook, is expected to read false.
            Assert.Equal("true", (string)profile.Element("doesLikeCard"));
            Assert.Equal("false", (string)profile.Element("doesLikeBook"));

            Sql("DELETE FROM account WHERE id = @p0", AccountID(token));
            Assert.Equal("Account_Does_Not_Exist", Get("GetAccountProfile", ("token", token)).Result());
            // An unreadable token is reported here as Server_Error, not as Invalid_Token as on
            // other pages.
            Assert.Equal("Server_Error", Get("GetAccountProfile", ("token", "not a token")).Result());
        }

        [Fact]
        public void ProfileCheck_WantsEveryFieldAndOneLike()
        {
            string token = UnverifiedToken(Guid.NewGuid());
            Sql("UPDATE account SET firstName = 'Eva', lastName = 'Ek', genderID = 2, birthday = '1990-04-05' WHERE id = @p0", AccountID(token));
            Assert.Equal("Connect_Profile_Check_Failed", Get("ProfileCheck", ("token", token)).Result());

            Sql("UPDATE account SET doesLikePanel = TRUE WHERE id = @p0", AccountID(token));
            Assert.Equal("Success", Get("ProfileCheck", ("token", token)).Result());

            Sql("UPDATE account SET birthday = NULL WHERE id = @p0", AccountID(token));
            Assert.Equal("Connect_Profile_Check_Failed", Get("ProfileCheck", ("token", token)).Result());
        }

        [Fact]
        public void LoadSettingsXML_AnswersTheStoredDocument()
        {
            string token = UnverifiedToken(Guid.NewGuid());
            // The insert relies on the table's column order: account ID, settings name, then the
            // document.
            Sql("INSERT INTO xmlSettings VALUES (@p0, 'CalendarDays', '<CalendarDays><Day>3</Day></CalendarDays>')", AccountID(token));

            // The token is sent as tokenData here. On success the reply is the stored document
            // itself rather than a ServiceResult, so Text is used instead of Get.
            Assert.Equal("<CalendarDays><Day>3</Day></CalendarDays>", Text("LoadSettingsXML", ("tokenData", token), ("settingsName", "CalendarDays")));
            Assert.Equal("Settings_Xml_Does_Not_Exist", Get("LoadSettingsXML", ("token", token), ("settingsName", "VellevanPreferences")).Result());
            // A name with no row gives Settings_Xml_Does_Not_Exist, while a name the service does
            // not know gives Server_Error.
            Assert.Equal("Server_Error", Get("LoadSettingsXML", ("token", token), ("settingsName", "Unknown")).Result());
            Assert.Equal("Settings_Not_Specified", Get("LoadSettingsXML", ("token", token)).Result());
            Assert.Equal("Invalid_Token", Get("LoadSettingsXML", ("token", "not a token"), ("settingsName", "CalendarDays")).Result());

            // The request is built by hand to add Accept-Encoding. The shared handler does not
            // decompress, so the gzip body is unpacked below.
            var request = new HttpRequestMessage(HttpMethod.Get, "LoadSettingsXML.aspx?settingsName=CalendarDays&token=" + Uri.EscapeDataString(token));
            request.Headers.Add("Accept-Encoding", "gzip");
            var response = Send(request);
            Assert.Contains("gzip", response.Content.Headers.ContentEncoding);
            using var body = new StreamReader(new GZipStream(response.Content.ReadAsStream(), CompressionMode.Decompress));
            Assert.Equal("<CalendarDays><Day>3</Day></CalendarDays>", body.ReadToEnd());
        }

        [Fact]
        public void RemoveAccountShoppingCartItem_DeletesTheAccountsItems()
        {
            Guid installation = Guid.NewGuid();
            string token = UnverifiedToken(installation);
            string other = AccountID(UnverifiedToken(Guid.NewGuid()));
            string id = AccountID(token);
            // RETURNING id makes ExecuteScalar hand back the new item's ID. The casts fix the
            // parameter types that Npgsql sends.
            long Item(string account, int project, int type) => (long)Sql("INSERT INTO shoppingCartItem (accountID, projectID, shoppingCartTypeID) VALUES (@p0, @p1, @p2) RETURNING id", account, (long)project, (short)type);
            string Remove(long item, params (string, string)[] more) => Get("RemoveAccountShoppingCartItem", new[] { ("installationID", installation.ToString()), ("token", token), ("id", item.ToString()) }
                .Concat(more).ToArray()).Result();
            // The account gets one item on project 1, and three on project 2: two of type 1 and
            // one of type 2. The other account gets one item on project 2, type 1.
            long single = Item(id, 1, 1), firstOfProject = Item(id, 2, 1), sameType = Item(id, 2, 1), otherType = Item(id, 2, 2), othersItem = Item(other, 2, 1);

            Assert.Equal("Success", Remove(single));
            // A second removal of the same ID, or removing another account's item, gives
            // Server_Error.
            Assert.Equal("Server_Error", Remove(single));
            Assert.Equal("Server_Error", Remove(othersItem));
            // With project and shoppingCartTypeID given, sameType is expected to go as well, since
            // it shares firstOfProject's project 2 and type 1. The type-2 item and the other
            // account's item are expected to stay.
            Assert.Equal("Success", Remove(firstOfProject, ("project", "1"), ("shoppingCartTypeID", "1")));
            Assert.Null(Sql("SELECT id FROM shoppingCartItem WHERE id = @p0", sameType));
            Assert.NotNull(Sql("SELECT id FROM shoppingCartItem WHERE id = @p0", otherType));
            Assert.NotNull(Sql("SELECT id FROM shoppingCartItem WHERE id = @p0", othersItem));
            // No id parameter at all gives Server_Error.
            Assert.Equal("Server_Error", Get("RemoveAccountShoppingCartItem", ("installationID", installation.ToString()), ("token", token)).Result());
        }

        [Fact]
        public void TransferAccount_PassesTheAccountToAFreeAddress()
        {
            Guid installation = Guid.NewGuid();
            string email = NewEmail();
            string token = RegisteredToken(installation, email);
            string taken = NewEmail();
            RegisteredToken(Guid.NewGuid(), taken);
            string newEmail = NewEmail();
            string Transfer(string old, string now) => Get("TransferAccount", ("installationID", installation.ToString()), ("token", token),
                ("newFirstName", "Tor"), ("newLastName", "Vik"), ("oldEmailAddress", old), ("newEmailAddress", now)).Result();

            Assert.Equal("Email_Address_Already_Exists", Transfer(email, taken));
            // newEmail is not yet the account's address, so using it as the old address is
            // refused.
            Assert.Equal("Old_Email_Address_Mismatch", Transfer(newEmail, NewEmail()));
            Assert.Equal("Success", Transfer(email, newEmail));
            // The original token still resolves after the transfer and shows the new address and
            // name, because Props reads them from the account.
            var props = Props(token);
            Assert.Equal(newEmail, (string)props.Element("email"));
            Assert.Equal("Tor", (string)props.Element("firstName"));
        }
    }
}
