/*
 * Checks a token against an installation ID and returns the result XML produced by
 * TokenHelper.CheckToken as text/xml. The decoded token itself is not used. A malformed
 * installationID, or any exception from the check, is logged and answered with Server_Error.
 * Postbacks get an empty response.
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
using System.Data.SqlClient;
using VellevanX.Core;

public partial class CheckAccountToken : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            var installationIDStr = Request["installationID"];
            var token = Request["token"];

            var ipAddress = Request.UserHostAddress;
            string result = "";

            try
            {
                AccountToken accountTokenUnEncrypted;
                Guid clientInstallationID = new Guid(installationIDStr);
                // The return code is not inspected; the out result is what the client receives,
                // whether or not the token is accepted.
                TokenHelper.CheckToken(token, clientInstallationID, out accountTokenUnEncrypted, out result, true);
            }
            catch (Exception ex)
            {
                // Set before logging, replacing anything CheckToken may already have written.
                result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);
                Logger.SystemEventLog.WriteException(
         "Vellevan Server, Version 0.1.0",
         ex,
         4097,
         (short)TraceType.User);
            }


            Response.Clear();
            Response.ContentType = "text/xml";
            Response.Cache.SetLastModified(DateTime.Now);
            Response.Write(result);
            Response.End();
        }
        else
        {
            // Postbacks are answered with an empty body.
            Response.Clear();
            Response.End();
        }
    }
}
