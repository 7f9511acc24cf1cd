/*
 * Decrypts a token and returns it serialised as AccountToken XML. When the account can be loaded,
 * the first name, last name and e-mail are first refreshed from the account. An undecryptable
 * token, one that decrypts to null, or any exception yields a Server_Error answer. When no token
 * parameter is present, this method writes nothing.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using System.IO;
using VellevanX.Core.Objects;
using VellevanX.Core.Logger;

using VellevanX.Core.DBContext;
using System.Data.SqlClient;
using VellevanX.Core;

public partial class GetTokenProps : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Remains the answer when GetDecryptedToken returns null.
        string result = "<ServiceResult><Result>" + ReturnCodes.Server_Error + "</Result></ServiceResult>";

        /* make sure all the necessary query params are there */
        if (Request["token"] != null)
        {
            try
            {
                var token = VellevanX.Core.Objects.Account.GetDecryptedToken(Request["token"]);

                if (token != null)
                {
                    VellevanX.Core.Objects.Account a = new VellevanX.Core.Objects.Account();
                    // The accountID is parsed and reformatted in "N" form, 32 hex digits without
                    // hyphens. If the account is not found, the token keeps the names and e-mail
                    // it was decrypted with.
                    if(a.GetAccountByID(Guid.Parse(token.token.accountID).ToString("N")))
                    {
                        token.token.firstName = a.FirstName;
                        token.token.lastName = a.LastName;
                        token.token.email = a.EmailAddress;
                    }

                    XmlSerializer serializer = new XmlSerializer(typeof(AccountToken));
                    MemoryStream memoryStream = new MemoryStream();
                    // The UTF-8 encoding makes the writer emit a byte-order mark, which the
                    // Substring below removes.
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                    xmlTextWriter.Namespaces = true;

                    serializer.Serialize(xmlTextWriter, token);
                    // The writer is closed before the buffer is read, so all serialised output is
                    // in the stream.
                    xmlTextWriter.Close();
                    memoryStream.Close();

                    // GetBuffer returns the whole internal buffer, which can include unused
                    // trailing zero bytes. The two Substring calls remove everything before the
                    // first '<' and after the last '>'. The leading part includes the UTF-8 BOM.
                    string serializedToken = Encoding.UTF8.GetString(memoryStream.GetBuffer());
                    serializedToken = serializedToken.Substring(serializedToken.IndexOf('<'));
                    result = serializedToken.Substring(0, serializedToken.LastIndexOf('>') + 1);
                }
            }
            catch (Exception exp)
            {
                // The error element carries the exception message, so the client can see why
                // decryption or serialisation failed.
                result = "<ServiceResult><Result>" + ReturnCodes.Server_Error + "</Result><error>Bad Token (" + exp.Message + ") </error></ServiceResult>";
            }
            finally
            {
                // This finally sits inside the token check, so it runs only when a token parameter
                // was sent.
                Response.Clear();
                Response.ContentType = "text/xml";
                Response.Write(result);
                Response.End();
            }
        }
    }

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
