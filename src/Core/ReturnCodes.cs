/*
 * Defines the service's result codes and wraps one in the ServiceResult reply envelope, in which
 * the code's enum name sits between Result tags and any inner XML follows it.
 */
namespace VellevanX.Core
{
    /// <summary>
    /// The result codes of the service. Replies carry the code's name.
    /// </summary>
    public enum ReturnCodes
    {
        Success,
        Server_Error,
        Invalid_Token,
        Account_Does_Not_Exist,
        Invalid_Email_Address,
        Invalid_Password,
        Wrong_Password,
        Email_Address_Already_Exists,
        Old_Email_Address_Mismatch,
        Settings_Not_Specified,
        Settings_Xml_Does_Not_Exist,
        Connect_Profile_Check_Failed
    }

    public static class ReturnCodesHelper
    {
        public static string BuildResultXML(ReturnCodes code)
        {
            return BuildResultXML(code, string.Empty);
        }

        /// <summary>
        /// Gives &lt;ServiceResult&gt;&lt;Result&gt;{code}&lt;/Result&gt;{innerXml}&lt;/ServiceResult&gt;.
        /// </summary>
        public static string BuildResultXML(ReturnCodes code, string innerXml)
        {
            // Concatenating the enum writes the member's name, such as Wrong_Password, so renaming
            // a member changes the reply text that clients compare against. innerXml is inserted
            // as given and must already be well-formed.
            return "<ServiceResult><Result>" + code + "</Result>" + innerXml + "</ServiceResult>";
        }
    }
}
