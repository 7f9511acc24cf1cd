/*
 * Registers a new account from request values on a first request and returns the registration XML
 * as text/xml. When registration reports success, it also sets app cookies for the temp token,
 * name and e-mail. Optional values fall back to defaults: emailSignup to 1, initialProduct to 0,
 * and postalCode and roleActionId to null. The account source comes from the referrer when
 * AccountSourceHelper maps it to one. If registration throws, the error is only logged and no
 * cookies are set.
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

public partial class CreateAccount : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            var installationIDStr = Request["installationID"];
            var emailAddress = Request["email"];
            var password = Request["password"];
            var tempToken = Request["tempToken"];
            var firstName = Request["firstName"];
            var lastName = Request["lastName"];
            int? brandID = null;
            // A missing or empty brandID leaves null. A non-integer value makes int.Parse throw
            // here, before the later try blocks.
            if (!string.IsNullOrEmpty(Request["brandID"]))
                brandID = int.Parse(Request["brandID"]);
            // An empty zipcode is treated the same as a missing one.
            string postalCode = Request["zipcode"] != null && Request["zipcode"] != string.Empty ? Request["zipcode"] : null;
            int emailSignup = 1;
            try
            {
                // A missing or empty value gives 1, and an unparsable one such as "abc" also ends
                // as 1 through the catch. "0" gives 0.
                emailSignup = Request["emailSignup"] != null && Request["emailSignup"] != string.Empty ? int.Parse(Request["emailSignup"]) : 1;
            }
            catch (Exception)
            {
                emailSignup = 1;
            }
            byte initialProduct = 0;
            try
            {
                // A missing value or one outside the byte range, such as "300", throws and leaves
                // initialProduct at 0.
                initialProduct = byte.Parse(Request["initialProduct"]);
            }
            catch (Exception)
            {
                initialProduct = 0;
            }
            string ipAddress = Request.UserHostAddress;
            var siteID = Request["siteID"];
            int? roleActionId = null;
            int roleActionIdTmp;
            // A non-integer or missing whatIsYourRole leaves roleActionId null.
            if (int.TryParse(Request["whatIsYourRole"], out roleActionIdTmp))
            {
                roleActionId = roleActionIdTmp;
            }

            // Determine account source
            string source = null;

            // The helper is called twice: once to test for null and again to take the string form.
            // A referrer it maps to no source leaves source null.
            if (Request.UrlReferrer != null && new VellevanX.Core.Helpers.AccountSourceHelper().GetAccountSource(Request.UrlReferrer) != null)
            {
                source = new VellevanX.Core.Helpers.AccountSourceHelper().GetAccountSource(Request.UrlReferrer).ToString();
            }

            // Do register
            string resultXML = "";
            // Stays false when RegisterNewAccount throws, which keeps the cookie step below from
            // running.
            bool result = false;

            try
            {
                Guid installationID = new Guid(installationIDStr);

                DALAccount DalAccount = new DALAccount();
                result = DalAccount.RegisterNewAccount(emailAddress, password, installationID, siteID, emailSignup, tempToken, firstName, lastName, postalCode, initialProduct, roleActionId, source, brandID, out resultXML);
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
            // When registration throws, resultXML is "" and an empty body is sent.
            Response.Write(resultXML);

            // Add the response headers for token cookies to work in browser and mobile
            if (result)
            {
                // Runs before Response.End so the cookies go out with this response; it uses the
                // request's tempToken, not anything from resultXML.
                Core.Helpers.AppCookieManager.SetAppCookies(tempToken, firstName, lastName, emailAddress, true);
            }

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
