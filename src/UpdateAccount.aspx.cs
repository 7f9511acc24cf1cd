/*
 * Updates an account's e-mail address, name, or both in one first request, and returns the result
 * XML as text/xml. The e-mail change runs first, and the name change runs only if the e-mail
 * change succeeded or was not requested. Both DAL calls write result by reference, so when both
 * run, the name change's result is the one sent. Exceptions are logged and become Server_Error,
 * and postbacks get an empty response.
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

public partial class UpdateAccount : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string installationIDStr = Request["installationID"];
            var oldEmailAddress = Request["oldEmailAddress"];
            var newEmailAddress = Request["newEmailAddress"];
            var firstName = Request["firstName"];
            var lastName = Request["lastName"];
            string token = Request["token"];
            string ipAddress = Request.UserHostAddress;
            // Without a clientChallenge value, the installationID string is used as the challenge.
            var clientChallengeUnencrypted = Request["clientChallenge"] != null ? Request["clientChallenge"] : installationIDStr;

            string result = "";

            try
            {
                Guid clientInstallationID = new Guid(installationIDStr);

                DALAccount DalAccount = new DALAccount();
                bool emailChangeSucceeded = true;
                // When no e-mail change is requested, emailChangeSucceeded stays true so the name
                // change is not blocked.
                if (oldEmailAddress != null && newEmailAddress != null)
                    emailChangeSucceeded = DalAccount.AccountChangeEmailAddress(token, oldEmailAddress, newEmailAddress, clientInstallationID, ipAddress, clientChallengeUnencrypted, ref result);

                // If the e-mail change fails, the names are left untouched and the e-mail result
                // is sent. If only firstName is given, no name change runs. With neither change
                // requested, the initial "" is written.
                if (firstName != null && lastName != null && emailChangeSucceeded)
                    DalAccount.AccountChangeName(token, firstName, lastName, clientInstallationID, ipAddress, clientChallengeUnencrypted, ref result);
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
    /// For example, id "7" and lang "en" give "products_7_en_timestamp".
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
