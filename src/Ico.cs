/*
 * Loads the application icon from a resource embedded in the executable. A missing resource or any
 * load failure gives null, so callers must allow for having no icon.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace DBBackupManager
{
    /// <summary>
    /// Charge l'icône d'application embarquée dans l'exécutable
    /// (ressource manifeste "lds.ico"). Retourne null en cas d'échec.
    /// </summary>
    static class Ico
    {
        public static Icon App()
        {
            try
            {
                // The resource name must match exactly, including case.
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("lds.ico"))
                {
                    if (s != null) return new Icon(s);
                }
            }
            catch { }
            return null;
        }
    }
}
