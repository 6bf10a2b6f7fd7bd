using System.Resources;

namespace SELREVEX.Win.Controls.RichTextBoxAdv.Resources
{
    /// <summary>
    /// Access to the component's own English resource table, SELREVEX_SfRichTextRibbon_WPF.resx,
    /// which SR falls back to when the host application has none.
    /// </summary>
    internal class SELREVEX_SfRichTextRibbon_WPF
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("SELREVEX.Win.Controls.RichTextBoxAdv.Resources.SELREVEX_SfRichTextRibbon_WPF", typeof(SELREVEX_SfRichTextRibbon_WPF).Assembly);
                return resourceManager;
            }
        }
    }
}
