/*
 * Answers a token-protected request with the account token's specialOps value, wrapped in a flags
 * element inside a success result. Page_Load starts resultXML as Server_Error and then calls
 * IsValidPostFormat. That method parses installationID and checks the token, filling
 * accountTokenUnEncrypted and possibly resultXML through out parameters. Whichever path Page_Load
 * takes, its finally block writes resultXML as text/xml.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VellevanX.Core.DBContext;
using System.Data.SqlClient;
using VellevanX.Core;
using System.Net.Sockets;
using VellevanX.Core.Logger;

public partial class AccountPermission : System.Web.UI.Page
{
    /// <summary>
    /// Filled by TokenHelper.CheckToken inside IsValidPostFormat. Page_Load reads it only after
    /// that method has returned true.
    /// </summary>
    private AccountToken accountTokenUnEncrypted;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Default answer for every early exit. IsValidPostFormat can replace it through
        // CheckToken's out parameter when the token is rejected.
        resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);

        try
        {
            // On a rejected token the client gets whatever result CheckToken produced, while only
            // a warning is logged here.
            if (!IsValidPostFormat())
            {
                try
                {
                    Logger.SystemEventLog.WriteMessage(
                        "Vellevan Server, Version 0.1.0",
                        "AccountPermission_Load: invalid post format",
                        System.Diagnostics.EventLogEntryType.Warning,
                        4097,
                        (short)TraceType.User);
                }
                catch
                { }

                return;
            }

            // If specialOps prints as 3, flagXml becomes "<flags>3</flags>", which is then
            // embedded in the success result.
            string flagXml = "<flags>" + accountTokenUnEncrypted.token.specialOps.ToString() + "</flags>";

            resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Success, flagXml);

            return;
        }
        catch (Exception ex)
        {
            try
            {
                Logger.SystemEventLog.WriteException(
         "Vellevan Server, Version 0.1.0",
         ex,
         4097,
         (short)TraceType.User);

                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);
            }
            catch
            { }

            return;
        }
        finally
        {
            // Runs on every path, including the early returns and the catch, so the client always
            // receives the current resultXML.
            Response.Clear();
            Response.ContentType = "text/xml";
            Response.Write(resultXML);
            Response.End();
        }
    }

    private bool IsValidPostFormat()
    {
        try
        {
            // A missing or malformed installationID throws here. The catch logs it with the
            // request path and returns false.
            _installationID = new Guid(Request.Params["installationID"]);

            // CheckToken writes its own result into resultXML, so a rejected token is reported
            // with that result rather than the page's default.
            if (TokenHelper.CheckToken(Request.Params["token"].ToString(), _installationID, out accountTokenUnEncrypted, out resultXML, false) != ReturnCodes.Success)
                return false;

            return true;
        }
        catch (Exception ex)
        {
            try
            {
                Logger.SystemEventLog.WriteException(
         "Vellevan Server, Version 0.1.0",
         Request.Url.PathAndQuery,
         ex,
         4097,
         (short)TraceType.User);
            }
            catch
            { }

            return false;
        }
    }

    /// <summary>
    /// Stays Guid.Empty until IsValidPostFormat parses the request value.
    /// </summary>
    private Guid _installationID = Guid.Empty;

    // Out properties of the service

    private string resultXML = string.Empty;
}
