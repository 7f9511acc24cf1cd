/*
 * Changes an account's e-mail address on a first (non-postback) request and returns the result XML
 * as text/xml. The request values go to DALAccount.AccountChangeEmailAddress, which fills result
 * by reference. Any exception, including a malformed installationID, is logged and turned into
 * Server_Error. Postbacks get an empty response.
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

public partial class ChangeAccountEmailAddress : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string installationIDStr = Request["installationID"];
            var oldEmailAddress = Request["oldEmailAddress"];
            var newEmailAddress = Request["newEmailAddress"];
            // Without a clientChallenge value, the installationID string itself is sent as the
            // challenge.
            var clientChallengeUnencrypted = Request["clientChallenge"] != null ? Request["clientChallenge"] : installationIDStr;
            string token = Request["token"];
            string ipAddress = Request.UserHostAddress;

            string result = "";

            try
            {
                Guid clientInstallationID = new Guid(installationIDStr);

                // An absent or empty old address is replaced by the installation ID in "N" format:
                // 32 hex digits with no hyphens.
                if (oldEmailAddress == null || oldEmailAddress == String.Empty)
                    oldEmailAddress = clientInstallationID.ToString("N");

                DALAccount DalAccount = new DALAccount();
                // result starts as "" and is whatever the DAL leaves in it; that value is written
                // to the response below.
                DalAccount.AccountChangeEmailAddress(token, oldEmailAddress, newEmailAddress, clientInstallationID, ipAddress, clientChallengeUnencrypted, ref result);
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(
           "Vellevan Server, Version 0.1.0",
           ex,
           4097,
           (short)TraceType.User);
                result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);
            }


            // If an exception was logged, result is Server_Error.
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

    /// <summary>
    /// Appends "_timestamp" to GetProductKey's result; for example, id "7" and lang "en" give
    /// "products_7_en_timestamp".
    /// </summary>
    private string GetProductTimestampKey(string id, string lang)
    {
        return GetProductKey(id, lang) + "_timestamp";
    }

    /// <summary>
    /// Joins the parts with underscores: id "7", lang "en" gives "products_7_en".
    /// </summary>
    private string GetProductKey(string id, string lang)
    {
        return "products_" + id + "_" + lang;
    }
}
