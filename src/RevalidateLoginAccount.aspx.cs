/*
 * Revalidates a login for a token and installation ID on a first request, returning the result
 * from DALAccount.RevalidateAccountLogin as text/xml. The client's IP address and a challenge
 * value are passed along. A parse or DAL exception is answered with Server_Error and logged.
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
using VellevanX.Core.DataAccessServices;
using System.Data.SqlClient;
using Newtonsoft.Json;
using VellevanX.Core;

public partial class RevalidateLoginAccount : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            var installationIDStr = Request["installationID"];
            var token = Request["token"];
            var ipAddress = Request.UserHostAddress;
            // Without a clientChallenge value, the installationID string is used as the challenge.
            var clientChallengeUnencrypted = Request["clientChallenge"] != null ? Request["clientChallenge"] : installationIDStr;

            var result = "";

            try
            {
                Guid clientInstallationID = new Guid(installationIDStr);

                DALAccount DalAccount = new DALAccount();
                // result is filled through the out parameter, replacing the initial "".
                DalAccount.RevalidateAccountLogin(clientInstallationID, ipAddress, token, clientChallengeUnencrypted, out result);
            }
            catch (Exception ex)
            {
                // Set before logging, replacing anything the DAL may already have produced.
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
