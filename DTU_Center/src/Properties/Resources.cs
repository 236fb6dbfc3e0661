using System.Drawing;

namespace DTU_Center.Properties
{
    /// <summary>
    /// The images of the settings screens; blank placeholders.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap status_warning_36 { get { return new Bitmap(36, 36); } }
        internal static Bitmap button_cancel_36 { get { return new Bitmap(36, 36); } }
        internal static Bitmap button_ok_36 { get { return new Bitmap(36, 36); } }
    }
}
