/*
 * Creates an unverified account for an installation ID on a first request and returns the result
 * from DALAccount.RegisterUnverifiedAccount as text/xml. The caller's IP address, siteID and an
 * isTest flag are passed along. On a parse or DAL exception, the raw installationID is logged with
 * the error. Postbacks get an empty response.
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

public partial class CreateUnverifiedAccount : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
       
        if (!IsPostBack)
        {
            var installationIDStr = Request["installationID"];
            string siteID = Request["siteID"];
            bool isTest = false;
            // TryParse accepts "true" or "false" in any letter case; a missing or other value
            // leaves isTest false.
            bool.TryParse(Request["isTest"], out isTest);
            string ipAddress = Request.UserHostAddress;
            string result = "";

            try
            {
                Guid installationID = new Guid(installationIDStr);

                DALAccount DalAccount = new DALAccount();
                // result is filled through the out parameter, replacing the initial "".
                DalAccount.RegisterUnverifiedAccount(installationID, ipAddress, siteID, out result, isTest);

            }
            catch (Exception ex)
            {
                // The logged text shows the raw installationID, or the word null when it is
                // absent, so a failed GUID parse can be traced to its input.
                Logger.SystemEventLog.WriteException(
         "Vellevan Server, Version 0.1.0",
         "Request[\"installationID\"] = " + (installationIDStr != null ? installationIDStr : "null"),
         ex,
         4097,
         (short)TraceType.User);
                result = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);
            }


            Response.Clear();
            Response.ContentType = "text/xml";
            Response.Cache.SetLastModified(DateTime.Now);
            // result is Server_Error when the GUID parse or the DAL call throws.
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

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
