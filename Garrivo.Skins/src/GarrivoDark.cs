/*
 * Exposes ten read-only properties, each returning a pair of skin names: a title and its lowercase
 * form with a trailing period. The properties share no state and can be read in any order. Warning
 * 1591, about public members without XML documentation, is off for this file and restored at its
 * end.
 */
#pragma warning disable 1591

using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design;


using DevExpress.Skins;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Paint;

namespace DevExpress.UserSkins
{
    public class GarrivoDark
    {
        /// <summary>
        /// Each get builds a new array, so a caller changing an element changes only its own copy.
        /// Index 0 holds the title, index 1 the lowercase form.
        /// </summary>
        public string[] SkinInfo1 { get { return new string[] { @"Garrivo Dark", @"garrivo dark." }; } }
        public string[] SkinInfo2 { get { return new string[] { @"GovKitO365", @"govkito365." }; } }
        public string[] SkinInfo3 { get { return new string[] { @"Office 2013 Dark Gray", @"office 2013 dark gray." }; } }
        public string[] SkinInfo4 { get { return new string[] { @"Office 2013 Light Gray", @"office 2013 light gray." }; } }
        public string[] SkinInfo5 { get { return new string[] { @"Office 2013 White", @"office 2013 white." }; } }
        public string[] SkinInfo6 { get { return new string[] { @"Visual Studio 2013 Dark", @"visual studio 2013 dark." }; } }
        public string[] SkinInfo7 { get { return new string[] { @"SQL Light Gray", @"sql light gray." }; } }
        public string[] SkinInfo8 { get { return new string[] { @"SQL Dark", @"sql dark." }; } }
        public string[] SkinInfo9 { get { return new string[] { @"SQL White", @"sql white." }; } }
        /// <summary>
        /// Same layout: "SQL Dark Gray" at index 0, "sql dark gray." at index 1.
        /// </summary>
        public string[] SkinInfo10 { get { return new string[] { @"SQL Dark Gray", @"sql dark gray." }; } }
    }
}

#pragma warning restore 1591
