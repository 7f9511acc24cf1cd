/*
 * Returns a named XML settings document for the account in a decrypted token, gzip-compressed when
 * the client accepts it. The token comes from token or tokenData, and settingsName selects
 * CalendarDays or VellevanPreferences. The chosen object's LoadXML must succeed before its
 * XmlString is returned. Missing input, an invalid token and a missing document each map to their
 * own code. Any other failure leaves Server_Error, which the finally block writes.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;

using VellevanX.Core.DBContext;
using System.Data.SqlClient;
using VellevanX.Core;
using System.Net.Sockets;
using VellevanX.Core.Objects;
using System.IO.Compression;
using Core.Helpers;

using VellevanX.Core.Logger;

public partial class LoadSettingsXML : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.ContentType = "text/xml";

        // The filter and header are set before anything is written, so the whole body is
        // compressed.
        if (CompressHelper.IsGZipSupported(HttpContext.Current.Request.Headers["Accept-Encoding"]))
        {
            Response.Filter = new GZipStream(Response.Filter, CompressionMode.Compress);
            Response.AppendHeader("Content-Encoding", "gzip");
        }

        string resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);


        try
        {
            // token takes precedence, and tokenData is read only when token is absent.
            string token = Request["token"] ?? Request["tokenData"];
            string settingsName = Request["settingsName"];

            if (string.IsNullOrEmpty(settingsName) || string.IsNullOrEmpty(token))
            {
                // Both values are required; an empty string counts as missing.
                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Settings_Not_Specified);
                return;
            }
        
            AccountToken accountTokenUnEncrypted = VellevanX.Core.Objects.Account.GetDecryptedToken(token);

            if (accountTokenUnEncrypted == null)
            {
                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Invalid_Token);
                return;
            }
            XmlSettings settings;
            switch (settingsName)
            {
                case "CalendarDays":
                    settings = new CalendarDays(accountTokenUnEncrypted.token.accountID);
                    break;
                case "VellevanPreferences":
                    settings = new VellevanPreferences(accountTokenUnEncrypted.token.accountID);
                    break;
                // An unrecognised settings name returns with the default Server_Error answer.
                default:
                    return;
            }
            // XmlString is read only after LoadXML returns true.
            if (!settings.LoadXML())
            {
                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Settings_Xml_Does_Not_Exist);
                return;
            }
           
            resultXML = settings.XmlString;
            
            return;
        }
        catch
        {
            return;
        }
        finally
        {
            // Runs on every path, including the early returns.
            Response.Write(resultXML);
            Response.End();
        }
    }

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
