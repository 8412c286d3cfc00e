/*
 * Three read-only properties each return a name paired with its lowercase form ending in a period.
 */
namespace DevExpress.UserSkins
{
    public class Office2010Black
    {
        /// <summary>
        /// Each call builds a new array, so a caller's edits never persist.
        /// </summary>
        public string[] SkinInfo1 { get { return new string[] {"Office 2010 Black Custom","office 2010 black custom."}; } }
        public string[] SkinInfo2 { get { return new string[] {"MySkin_Office 20131","myskin_office 20131."}; } }
        public string[] SkinInfo3 { get { return new string[] {"MySkin_Office 20132","myskin_office 20132."}; } }
    }
}
