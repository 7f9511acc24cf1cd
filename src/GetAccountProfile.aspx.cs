/*
 * Returns the profile XML of the account named in the token, while recording call counts and
 * response time through MonitoringClass. IsValidPostFormat checks the token without an
 * installation ID and fills accountTokenUnEncrypted. Page_Load then puts
 * DALAccount.GetAccountProfile's result into resultXML. The finally block always writes resultXML
 * as text/xml. A rejected token or any exception yields Server_Error.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using VellevanX.Core.Logger;

using VellevanX.Core.DBContext;
using VellevanX.Core.DataAccessServices;
using System.Data.SqlClient;
using VellevanX.Core;
using System.Net.Sockets;

public partial class GetAccountProfile : System.Web.UI.Page
{
    /// <summary>
    /// Set by CheckToken in IsValidPostFormat and read only after it returns true.
    /// </summary>
    private AccountToken accountTokenUnEncrypted;

    /// <summary>
    /// Native high-resolution counter. Its values are raw counter ticks, not milliseconds.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
    public static extern void QueryPerformanceCounter(ref long ticks);

    protected void Page_Load(object sender, EventArgs e)
    {
        long start = 0;
        long end = 0;

        // Set again in the finally block after Response.Clear.
        Response.ContentType = "text/xml";

        try
        {
            QueryPerformanceCounter(ref start);

            // Do monitoring 
            MonitoringClass monitoring = new MonitoringClass();
            // Every call is counted here. The success count and the response time further down are
            // recorded only when the profile is read without an exception.
            monitoring.AccountProfileCall();

            if (!IsValidPostFormat())
            {
                try
                {
                    // Replaces any result CheckToken placed in resultXML, so every rejected token
                    // is reported as Server_Error.
                    resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);
                }
                catch
                { }

                return;
            }

            DALAccount DalAccount = new DALAccount();
            // The token's accountID must parse as a GUID; a malformed value throws into the catch.
            resultXML = DalAccount.GetAccountProfile(new Guid(accountTokenUnEncrypted.token.accountID));

            // Do monitoring 
            monitoring.AccountProfileSuccessCall();
            QueryPerformanceCounter(ref end);
            // The difference is passed in raw counter units; for example, start 1000 and end 1500
            // give 500.
            monitoring.AccountProfileResponseTime(end - start);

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
            // Guid.Empty is passed as the installation ID. A missing token parameter makes
            // ToString throw, which is logged, and the method returns false.
            if (TokenHelper.CheckToken(Request.Params["token"].ToString(), Guid.Empty, out accountTokenUnEncrypted, out resultXML, false) != ReturnCodes.Success)
                return false;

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

    // Out properties of the service
    private string resultXML = string.Empty;

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
