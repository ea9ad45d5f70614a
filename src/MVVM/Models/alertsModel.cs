/*
 * Plain data holder for one alert entry: title, description, image name, display color, date and
 * time strings, a tag list and a total, with no logic of its own.
 */
namespace Monitor_Mobile.MVVM.Models
{
    using System.Collections.Generic;

    public class alertsModel
    {
        public string title { get; set; }
        public string description { get; set; }

        public string image { get; set; }

        public Microsoft.Maui.Graphics.Color color { get; set; }

        public string fecha { get; set; }

        public string hora { get; set; }

        public List<string> tags { get; set; }

        public string totalAlert { get; set; }

    }
}
