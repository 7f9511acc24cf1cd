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
using VellevanX.Core.Objects;
using VellevanX.Core.Helpers;
using VellevanX.Core.Logger;

public partial class RemoveAccountShoppingCartItem : System.Web.UI.Page
{
    /// <summary>
    /// Set by CheckToken in IsValidPostFormat and read only after it returns true.
    /// </summary>
    private AccountToken accountTokenUnEncrypted;
    /// <summary>
    /// True only when the project parameter is exactly "1"; otherwise it keeps its false default.
    /// </summary>
    private bool allProjectItems;
    /// <summary>
    /// Holds whatever FrameworkHelper.TryParse&lt;byte&gt; returns for shoppingCartTypeID. That
    /// value is passed unchanged to the removal call.
    /// </summary>
    private byte? shoppingCartTypeID;

    /// <summary>
    /// Native high-resolution counter. Its values are raw counter ticks, not milliseconds.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
    public static extern void QueryPerformanceCounter(ref long ticks);

    /// <summary>
    /// Counts the call, validates and parses the request in IsValidPostFormat, and removes the cart
    /// item for the token's account. It maps the removal's bool to Success or Server_Error, records
    /// the success count and time, and always writes resultXML in the finally block.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        long start = 0;
        long end = 0;

        Response.ContentType = "text/xml";

        try
        {
            QueryPerformanceCounter(ref start);

            // Do monitoring 
            MonitoringClass monitoring = new MonitoringClass();
            // Every call is counted here, before validation.
            monitoring.AccountShoppingCartRemoveItemCall();

            if (!IsValidPostFormat())
            {
                try
                {
                    // The warning includes the raw URL, so the rejected request can be inspected
                    // in the event log.
                    Logger.SystemEventLog.WriteMessage(
                        "Vellevan Server, Version 0.1.0",
                        "FileUpload.Page_Load: invalid post format: <" + Request.RawUrl + ">",
                        System.Diagnostics.EventLogEntryType.Warning,
                        4097,
                        (short)TraceType.User);
                    // Replaces any result CheckToken placed in resultXML, so every rejected
                    // request is reported as Server_Error.
                    resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);
                }
                catch
                { }

                return;
            }

            VellevanX.Core.Objects.ShoppingCartItem shoppingCartItem = new VellevanX.Core.Objects.ShoppingCartItem();
            // _id, allProjectItems and shoppingCartTypeID were all set by IsValidPostFormat, which
            // must have returned true first.
            bool bResult = shoppingCartItem.RemoveShoppingCartItemByPK(accountTokenUnEncrypted.token.accountID,
                this._id,
                this.allProjectItems,
                this.shoppingCartTypeID);

            // Success monitoring below runs whether the removal returned true or false; only an
            // exception skips it.
            if (bResult)
                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Success);
            else
                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);

            // Do monitoring 
            monitoring.AccountShoppingCartRemoveItemSuccessCall();
            QueryPerformanceCounter(ref end);
            // The difference is passed in raw counter units; for example, start 1000 and end 1500
            // give 500.
            monitoring.AccountShoppingCartRemoveItemResponseTime(end - start);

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

    /// <summary>
    /// Checks the required values in order: installationID, then the token, then id. It parses id
    /// and the optional project and shoppingCartTypeID values into fields. Any parse exception is
    /// logged and gives false.
    /// </summary>
    private bool IsValidPostFormat()
    {
        try
        {
            String param = string.Empty;

            // check the mandatory fields
            param = Request.Params["installationID"];
            // A missing or empty installationID is rejected without a log entry. A malformed one
            // throws at the GUID parse and is logged.
            if (param == null || param == string.Empty)
                return false;

            _installationID = new Guid(Request.Params["installationID"]);

            // The token is checked before id, so a request with a bad token and no id fails at
            // this step.
            if (TokenHelper.CheckToken(Request.Params["token"].ToString(), _installationID, out accountTokenUnEncrypted, out resultXML, false) != ReturnCodes.Success)
                return false;


            param = Request.Params["id"];
            // id is required and is checked only after the token passes.
            if (param == null || param == string.Empty)
                return false;

            // A non-numeric or out-of-range value, such as "12a", throws here; the catch logs it
            // and returns false.
            _id = long.Parse(Request.Params["id"]);

            // check the optional fields
            param = Request.Params["project"];
            // project "1" gives true and "0" gives false. An absent or empty value leaves the
            // field unchanged.
            if (param != null && param != string.Empty)
                allProjectItems = Request.Params["project"] == "1";

            shoppingCartTypeID = FrameworkHelper.TryParse<byte>(Request.Params["shoppingCartTypeID"]);
            

            return true;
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
            }
            catch
            { }

            return false;
        }
    }

    #region Web Form Designer generated code
    /// <summary>
    /// InitializeComponent runs before the base OnInit.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        InitializeComponent();
        base.OnInit(e);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
    }
    #endregion

    private Guid _installationID = Guid.Empty;

    // Out properties of the service
    private string resultXML = string.Empty;

    #region Private variable

    /// <summary>
    /// -1 until IsValidPostFormat parses the id parameter. Page_Load reads it only after that
    /// succeeds.
    /// </summary>
    private long _id = -1;

    #endregion

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
