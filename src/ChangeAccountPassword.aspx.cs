/*
 * Changes an account password on a first request and returns the DAL result, as XML by default or
 * as JSON when responseFormat is "json". The request values, with an optional brandID, go to
 * DALAccount.AccountChangePassword, which fills result by reference. Exceptions are logged and
 * become Server_Error. The chosen format is applied to whichever result is produced, and postbacks
 * get an empty response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;
using VellevanX.Core.Logger;

using VellevanX.Core.DBContext;
using VellevanX.Core.DataAccessServices;
using System.Data.SqlClient;
using Newtonsoft.Json;
using VellevanX.Core;

public partial class ChangeAccountPassword : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string installationIDStr = Request["installationID"];
            var emailAddress = Request["email"];
            var oldPassword = Request["oldpassword"];
            string newPassword = Request["newpassword"];
            // Without a clientChallenge value, the installationID string is used as the challenge.
            var clientChallengeUnencrypted = Request["clientChallenge"] != null ? Request["clientChallenge"] : installationIDStr;
            // Only the exact, case-sensitive value "json" switches the output; anything else, or a
            // missing value, keeps XML.
            var responseFormat = Request["responseFormat"] != null ? Request["responseFormat"] : "xml";
            string ipAddress = Request.UserHostAddress;
            int? brandID = null;
            // A missing brandID and "0" both leave brandID null. A non-integer value makes
            // int.Parse throw here, before the try block below.
            if (Request["brandID"] != null && Request["brandID"] != "0")
                brandID = int.Parse(Request["brandID"]);

            string result = "";

            try
            {
                // An installationID that is null or not a GUID throws here. The catch logs it and
                // answers Server_Error.
                Guid installationID = new Guid(installationIDStr);

                DALAccount DalAccount = new DALAccount();
                // result starts as "" and receives the DAL's answer by reference.
                DalAccount.AccountChangePassword(emailAddress, oldPassword, newPassword, installationID, ipAddress, clientChallengeUnencrypted, ref result, brandID);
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
            var responseText = result;
            Response.ContentType = "text/xml";
            if (responseFormat == "json")
            {
                // The XML result is parsed and converted with its root omitted. A root holding a
                // single Result child therefore becomes a JSON object keyed by Result, without the
                // root's name.
                responseText = JsonConvert.SerializeXNode(XElement.Parse(result), Newtonsoft.Json.Formatting.None, true);
                // The content type is switched only together with the body, so the XML and JSON
                // paths each send a matching type.
                Response.ContentType = "application/json";
            }
            Response.Cache.SetLastModified(DateTime.Now);
            Response.Write(responseText);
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
