/*
 * Gives typed access to the bitmaps and the icon embedded in the assembly's resources. It looks
 * each one up by name through a single resource manager, which is created the first time it is
 * used.
 */
namespace ECULogger.Properties
{
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on first access and reused after that, so every property
                // below shares one instance.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // If this base name matches no embedded resource, later lookups throw
                    // MissingManifestResourceException.
                    resourceMan = new global::System.Resources.ResourceManager("ECULogger.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Each property asks the manager again on every read and casts the result. GetObject
        /// returns null for an unknown key, and the cast then passes that null on.
        /// </summary>
        internal static global::System.Drawing.Bitmap checkmark => (global::System.Drawing.Bitmap)ResourceManager.GetObject("checkmark");
        internal static global::System.Drawing.Bitmap cross => (global::System.Drawing.Bitmap)ResourceManager.GetObject("cross");
        internal static global::System.Drawing.Bitmap questionmark => (global::System.Drawing.Bitmap)ResourceManager.GetObject("questionmark");
        internal static global::System.Drawing.Bitmap checkmark_trigger => (global::System.Drawing.Bitmap)ResourceManager.GetObject("checkmark_trigger");
        internal static global::System.Drawing.Bitmap cross_trigger => (global::System.Drawing.Bitmap)ResourceManager.GetObject("cross_trigger");
        internal static global::System.Drawing.Bitmap questionmark_trigger => (global::System.Drawing.Bitmap)ResourceManager.GetObject("questionmark_trigger");
        internal static global::System.Drawing.Bitmap readconf => (global::System.Drawing.Bitmap)ResourceManager.GetObject("readconf");
        internal static global::System.Drawing.Bitmap sendconf => (global::System.Drawing.Bitmap)ResourceManager.GetObject("sendconf");
        internal static global::System.Drawing.Bitmap download => (global::System.Drawing.Bitmap)ResourceManager.GetObject("download");
        /// <summary>
        /// This is the only icon entry; the cast throws if the stored object is not an Icon.
        /// </summary>
        internal static global::System.Drawing.Icon CAMERA => (global::System.Drawing.Icon)ResourceManager.GetObject("CAMERA");
    }
}
