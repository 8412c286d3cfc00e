/*
 * Exposes three skins, each as a two-element array pairing a skin name with its file name.
 */
namespace DevExpress.UserSkins {
    /// <summary>
    /// Provides information about the skins to be registered
    /// </summary>
    public class GarrivoSkins
    {
        public string[] SkinInfo1
        {
            get
            {
                // Each read builds a new array, so changing a returned element doesn't alter later
                // reads.
                string[] info1 = new string[2];
                info1[0] = "Office 2013"; // the Skin name
                info1[1] = "office 2013."; // the Skin file name
                return info1;
            }
        }

        public string[] SkinInfo2
        {
            get
            {
                // Same layout as SkinInfo1: index 0 holds the name, index 1 the file name.
                string[] info2 = new string[2];
                info2[0] = "Office 2013 Dark Gray";
                info2[1] = "office 2013 dark gray.";
                return info2;
            }
        }
        public string[] SkinInfo3
        {
            get
            {
                // Follows the same index order, so one reader can handle all three properties.
                string[] info3 = new string[2];
                info3[0] = "Office 2013 Light Gray";
                info3[1] = "office 2013 light gray.";
                return info3;
            }
        }
    }
}
