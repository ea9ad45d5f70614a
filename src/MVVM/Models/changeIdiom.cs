/*
 * Loads the translation tag set for the active user's language into the shared dTags.objTags.
 * change runs getTranslations, which reads the stored configuration of the user whose key is saved
 * under the "UserActive" preference. When no configuration comes back it falls back to the
 * device's current culture name, then hands the language to selectTags, which deserializes either
 * the Spanish or the English tag JSON. Each step catches and logs its own exceptions, so a failure
 * leaves the previous tags in place instead of reaching the caller.
 */
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Setting;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls.Xaml.Diagnostics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Handlers;
using Newtonsoft.Json;



namespace Monitor_Mobile.MVVM.Models
{
    public class changeIdiom
    {
        /// <summary>
        /// One user-table object shared by every call to change.
        /// </summary>
        public static configTableUserDB _userDb { get; } = new configTableUserDB();

        public static async Task change()
        {
            await getTranslations();
        }

        private static async Task getTranslations()
        {
            try
            {

                var configuration = await getUserInformacion();
                string language;

                if (configuration != null)
                {
                    language = configuration.nameLanguage;
                }
                else
                {
                    language = System.Globalization.CultureInfo.CurrentCulture.Name;
                };

               await selectTags(language);
            }
            catch (Exception ex)
            {
               Console.WriteLine(ex.Message ?? "");
            }
        }

        private static async Task<dGetLoginConfig> getUserInformacion()
        {
            try
            {
                return _userDb.getByUuid(Preferences.Get("UserActive", string.Empty));

            }
            catch (Exception ex)
            {
                Console.WriteLine("Fallo al obtener informacion " + ex.Message);
                return null;
            }
        }

        private static async Task selectTags(string idiom)
        {
            try
            {
                // Matching is a case-insensitive prefix test, so "es", "es-MX" and "ES" all pick
                // Spanish, and any other value, such as "en-US" or "fr-FR", picks English. A null
                // language throws here and is caught below, which leaves dTags.objTags unchanged.
                if (idiom.ToUpper().StartsWith("ES"))
                {
                    dTags.objTags = JsonConvert.DeserializeObject<eTags>(dTranslations.getTagsES());
                    Console.WriteLine("Se usa el idioma español");
                }
                else
                {
                    dTags.objTags = JsonConvert.DeserializeObject<eTags>(dTranslations.getTagsEN());
                    Console.WriteLine("Se usa el idioma ingles");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fallo al selecionar idioma de tags" + ex.Message);
            }
        
           
        }

    }

}
