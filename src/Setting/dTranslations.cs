using System;
using System.IO;
using System.Text;

namespace Monitor_Mobile.Setting
{
    /// <summary>
    /// Textos de la app por idioma. Cada metodo devuelve el JSON {"tags":[{"name","value"},...]}
    /// que changeIdiom deserializa a eTags. Los datos estan en Setting/tags_es.json y
    /// Setting/tags_en.json, embebidos en el ensamblado con LogicalName
    /// "Monitor_Mobile.Setting.tags_es.json" y "Monitor_Mobile.Setting.tags_en.json".
    /// </summary>
    public static class dTranslations
    {
        public static string getTagsES()
        {
            return readResource("Monitor_Mobile.Setting.tags_es.json");
        }

        public static string getTagsEN()
        {
            return readResource("Monitor_Mobile.Setting.tags_en.json");
        }

        // Si el recurso no esta embebido se devuelve una lista vacia, y getTag da
        // "Invalid translation" para cada tag.
        private static string readResource(string name)
        {
            try
            {
                using Stream stream = typeof(dTranslations).Assembly.GetManifestResourceStream(name);
                if (stream == null)
                {
                    Console.WriteLine("No se encontro el recurso de traducciones " + name);
                    return "{\"tags\":[]}";
                }
                using StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fallo al leer traducciones " + name + ": " + ex.Message);
                return "{\"tags\":[]}";
            }
        }
    }
}
