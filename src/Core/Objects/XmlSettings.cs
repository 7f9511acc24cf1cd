using VellevanX.Core.DBContext;

namespace VellevanX.Core.Objects
{
    /// <summary>
    /// A settings document stored for an account under a settings name.
    /// </summary>
    public abstract class XmlSettings
    {
        private readonly string accountID;
        private readonly string settingsName;

        protected XmlSettings(string accountID, string settingsName)
        {
            this.accountID = accountID;
            this.settingsName = settingsName;
        }

        public string XmlString { get; private set; }

        /// <summary>
        /// True when the account has a document under the settings name, then kept in XmlString.
        /// </summary>
        public bool LoadXML()
        {
            using (VellevanXDataContext db = VellevanXDataContext.GetInstance())
                XmlString = db.Scalar("SELECT xml FROM xmlSettings WHERE accountID = @p0 AND settingsName = @p1", accountID, settingsName) as string;

            return XmlString != null;
        }
    }

    public class CalendarDays : XmlSettings
    {
        public CalendarDays(string accountID) : base(accountID, "CalendarDays")
        { }
    }

    public class VellevanPreferences : XmlSettings
    {
        public VellevanPreferences(string accountID) : base(accountID, "VellevanPreferences")
        { }
    }
}
