/*
 * Transfers the token's account to a new e-mail address and name through IAccountService and
 * returns the service's response code as text/xml. IsValidPostFormat parses installationID, checks
 * the token, and reads four trimmed parameters into fields, storing the token itself as tempToken.
 * Page_Load copies those fields into a TransferAccountRequest. The finally block writes resultXML
 * on every path. A rejected request or an exception yields Server_Error.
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
using System.Data.Linq;
using VellevanX.Core.Helpers;
using System.Xml.XPath;
using VellevanX.Core.Logger;
using VellevanX.Core.Objects;

public partial class TransferAccount : System.Web.UI.Page
{
    /// <summary>
    /// Set by CheckToken in IsValidPostFormat and read only after it returns true.
    /// </summary>
    private AccountToken accountTokenUnEncrypted;

    private Guid _installationID = Guid.Empty;

    /// <summary>
    /// Transfer fields start as "" and are filled only by IsValidPostFormat, which Page_Load calls
    /// before reading them.
    /// </summary>
    string newFirstName = "";
    string newLastName = "";
    string oldEmailAddress = "";
    string newEmailAddress = "";
    string tempToken = "";
    string relationship = string.Empty;

    // Out properties of the service

    private string resultXML = string.Empty;

    /// <summary>
    /// Assigned once in the constructor, so every request for this page uses a new AccountService.
    /// </summary>
    private readonly IAccountService accountService;

    public TransferAccount()
    {
        this.accountService = new AccountService();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Default answer. IsValidPostFormat can replace it with CheckToken's result on a rejected
        // token, and that result is then sent.
        resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);

        try
        {
            if (!IsValidPostFormat())
            {
                return;
            }

            TransferAccountRequest transferAccountRequest = new TransferAccountRequest();
            transferAccountRequest.AccountID = accountTokenUnEncrypted.token.accountID;
            transferAccountRequest.NewEmailAddress = newEmailAddress;
            transferAccountRequest.NewFirstName = newFirstName;
            transferAccountRequest.NewLastName = newLastName;
            transferAccountRequest.TempToken = tempToken;
            transferAccountRequest.OldEmailAddress = oldEmailAddress;

            // The answer is taken from the response's ResponseCode, whether Success is true or
            // false.
            TransferAccountResponse transferAccountResponse = this.accountService.TransferAccountRequest(transferAccountRequest);

            StringBuilder sb = new StringBuilder();
            if(!transferAccountResponse.Success)
            {
                // An unsuccessful transfer is written to the event log as an Error entry.
                Logger.SystemEventLog.WriteMessage(
        "Vellevan Server, Version 0.1.0",
        sb.ToString(),
        System.Diagnostics.EventLogEntryType.Error,
        4097,
        (short)TraceType.User);

                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);
            }

            // This unconditionally replaces the Server_Error set above with ResponseCode.
            resultXML = ReturnCodesHelper.BuildResultXML(transferAccountResponse.ResponseCode);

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

            // A missing token parameter makes ToString throw. That is caught and logged the same
            // way.
            if (TokenHelper.CheckToken(Request.Params["token"].ToString(), _installationID, out accountTokenUnEncrypted, out resultXML, false) != ReturnCodes.Success)
                return false;

            #region do transferAccount data

            // Always true at this point, because a null token would already have thrown in the
            // CheckToken line above.
            if (Request.Params["token"] != null)
            {
                // Trim on a missing parameter throws, so all four name and e-mail parameters are
                // required for the method to return true.
                newFirstName = Request.Params["newFirstName"].Trim();
                newLastName = Request.Params["newLastName"].Trim();
                oldEmailAddress = Request.Params["oldEmailAddress"].Trim();
                newEmailAddress = Request.Params["newEmailAddress"].Trim();
                // tempToken is the same token parameter, trimmed.
                tempToken = Request.Params["token"].Trim();
            }

            #endregion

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
}
