/*
 * Gets the add and allAdd bitmaps by name from the assembly's NVGateExcel.Properties.Resources
 * resource set through one shared ResourceManager, looking each up again and casting it to Bitmap
 * on every get.
 */
using System.Drawing;
using System.Resources;

namespace NVGateExcel.Properties
{
    /// <summary>
    /// The images of Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager = new ResourceManager("NVGateExcel.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap add
        {
            get { return (Bitmap)resourceManager.GetObject("add"); }
        }

        internal static Bitmap allAdd
        {
            get { return (Bitmap)resourceManager.GetObject("allAdd"); }
        }
    }
}
