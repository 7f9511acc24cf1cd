/*
 * Records an e-mail signup for a token and installation ID on a first request, returning XML as
 * text/xml. The DAL receives result by reference. When the GUID parse or the DAL call throws, the
 * exception is only logged and the preset Server_Error answer is sent. Postbacks get an empty
 * response.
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

public partial class EmailSignup : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            var installationIDStr = Request["installationID"];
            string ipAddress = Request.UserHostAddress;
            var emailAddress = Request["emailAddress"];
            string token = Request["token"];

            // Preset answer, so the catch below does not need to build one.
            string result = "<ServiceResult><Result>" + ReturnCodes.Server_Error + "</Result></ServiceResult>";

            try
            {
                Guid installationID = new Guid(installationIDStr);
                DALAccount DalAccount = new DALAccount();
                // The DAL replaces the preset value through the ref parameter when it runs.
                DalAccount.EmailSignup(token, installationID, ipAddress, emailAddress, ref result);
            }
            catch (Exception ex)
            {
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

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
