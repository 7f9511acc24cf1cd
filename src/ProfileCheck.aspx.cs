/*
 * Checks whether the token's account has a complete profile and answers Success or
 * Connect_Profile_Check_Failed as text/xml. A profile is complete with a first name, last name,
 * gender and birthday, and at least one of the seven doesLike flags set. IsValidPostFormat
 * validates the token first. Page_Load then queries the account through VellevanXDataContext, and
 * the finally block writes resultXML on every path.
 */
using System;
using System.Linq;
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
using VellevanX.Core.Logger;

public partial class ProfileCheck : System.Web.UI.Page
{
    /// <summary>
    /// Set by CheckToken in IsValidPostFormat and read only after it returns true.
    /// </summary>
    private AccountToken accountTokenUnEncrypted;

    protected void Page_Load(object sender, EventArgs e)
    {

        // Default answer. IsValidPostFormat can replace it with CheckToken's own result on a
        // rejected token, and that result is then sent.
        resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Server_Error);

        try
        {

            if (!IsValidPostFormat())
            {
                return;
            }

            // The context is disposed when the using block ends, after the check is done.
            using (VellevanXDataContext pdc = VellevanXDataContext.GetInstance())
            {
                // The account is matched by its id against the token's accountID; no match gives
                // null.
                Account account = pdc.Accounts.FirstOrDefault(a => a.id == accountTokenUnEncrypted.token.accountID);

                // An account with names, gender and birthday but all seven doesLike flags false
                // fails. Setting any one of them true makes it pass. A missing account also fails.
                if (account == null || string.IsNullOrEmpty(account.firstName) || string.IsNullOrEmpty(account.lastName) || !account.genderID.HasValue
                    || !account.birthday.HasValue || (!account.doesLikeBook && !account.doesLikeCard && !account.doesLikeCalendar && !account.doesLikePoster
                    && !account.doesLikePrint && !account.doesLikeCanvas && !account.doesLikePanel))
                {
                    resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Connect_Profile_Check_Failed);
                }
                else
                {
                    resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Success);
                }
            }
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
            // A missing token parameter makes ToString throw. The catch logs it with the request
            // path and returns false.
            return TokenHelper.CheckToken(Request.Params["token"].ToString(), _installationID, out accountTokenUnEncrypted, out resultXML) == ReturnCodes.Success;
        }
        catch (Exception ex)
        {
            try
            {
                Logger.SystemEventLog.WriteException(
         "Vellevan Server, Version 0.1.0",
         Request.Url.PathAndQuery,
         ex,
         4097,
         (short)TraceType.User);
            }
            catch
            { }

            return false;
        }
    }

    private Guid _installationID = Guid.Empty;

    // Out properties of the service
    private string resultXML = string.Empty;
}
