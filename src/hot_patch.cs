using System.Windows.Forms;
using System.Data;
using System.IO;

namespace Patcher.xsd
{
    /// <summary>
    /// DataSet des Patchkatalogs (hot_patches.xml): Tabellen Patch und Patchfile, Relation Patch_Patchfile.
    /// Das Schema steht in xsd/hot_patch.xsd (als Ressource eingebettet).
    /// </summary>
    class hot_patch : DataSet
    {
        public hot_patch()
        {
            // The resource name must match exactly. An unknown name yields a null stream, and the
            // schema cannot load.
            using (Stream stSchema = typeof(hot_patch).Assembly.GetManifestResourceStream("Patcher.xsd.hot_patch.xsd"))
            {
                ReadXmlSchema(stSchema);
            }
        }
    }
}
