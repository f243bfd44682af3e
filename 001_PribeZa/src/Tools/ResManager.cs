using System;
using System.Text;
using System.Resources;
using System.Windows.Forms;

namespace PribeZa.Tools
{
    /// <summary>
    /// Diese Klasse bietet einen einfachen Zugriff auf die Resourcedateien "resx"
    /// </summary>
    public static class ResManager
    {
        /// <summary>
        /// Gibt einen String zurück, der den gewünschten Wert in der aktuell
        /// gesetzten Landessprache enthält
        /// </summary>
        /// <param name="fieldName">Feldname - sprechender Name in der res-Datei</param>
        /// <returns>Der Rückgabestring</returns>
        public static string Str(string fieldName)
        {
            // Uses Application.CurrentCulture, which LoadSettings and SaveLanguage set from the
            // language file. GetString returns null for an unknown name.
            return Resources.OutStrings.ResourceManager.GetString(fieldName,Application.CurrentCulture);
        }

        /// <summary>
        /// Gibt einen String zurück, der den gewünschten Wert im angegebenen Kultur-Format
        /// enthält
        /// </summary>
        /// <param name="fieldName">Feldname - sprechender Name in der res-Datei</param>
        /// <param name="ci">Cultur-Format</param>
        /// <returns>Der Rückgabestring</returns>
        public static string Str(string fieldName, System.Globalization.CultureInfo ci)
        {
            // Looks up the string in the given culture rather than the application's current one.
            return Resources.OutStrings.ResourceManager.GetString(fieldName, ci);
        }
    }
}
