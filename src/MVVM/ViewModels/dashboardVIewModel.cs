/*
 * Supplies fixed sample data and color palettes for a pie chart and a bar chart drawn with
 * DevExpress MAUI charts. The constructor fills Data with four items and DataBar with seven
 * monthly items, then converts hex strings to Color arrays through PaletteLoader. Palette and
 * PaletteBar expose those arrays as read-only properties. CustomColorizer gives every point one
 * fixed color and supplies no legend provider.
 */
using DevExpress.Maui.Charts;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Storage;

namespace Monitor_Mobile.MVVM.ViewModels
{
    /// <summary>
    /// Raises no change notifications. All values are set once in the constructor, and the list
    /// properties have only getters.
    /// </summary>
    public class dashboardVIewModel
    {
        private readonly Color[] palette;
        private readonly Color[] paletteBar;
        

        public List<DataItem> Data { get; }
        public List<DataItem> DataBar { get; }

        public dashboardVIewModel()
        {
            /*

            Carga la informacion de la grafica de Pastel

            */

            this.Data = new List<DataItem>()
            {
                new DataItem { Argument = "4850", Value =30 },
                new DataItem { Argument = "4750", Value = 40 },
                new DataItem { Argument = "4550", Value = 80 },
                new DataItem { Argument =  "4150", Value = 100 }
            };


            /*

            Carga la informacion de la grafica de Barras

            */

            this.DataBar = new List<DataItem>()
            {
                new DataItem { Argument = "Julio", Value =90, fecha= new DateTime(2023,7,1) },
                new DataItem { Argument = "Junio", Value = 28, fecha= new DateTime(2023,6,1) },
                new DataItem { Argument = "Mayo", Value = 100, fecha= new DateTime(2023,5,1) },
                new DataItem { Argument = "Abril", Value = 60, fecha= new DateTime(2023,4,1) },
                new DataItem { Argument = "Marzo", Value = 80, fecha= new DateTime(2023,3,1) },
                new DataItem { Argument = "Febrero", Value = 40, fecha= new DateTime(2023,2,1) },
                new DataItem { Argument = "Enero", Value = 30, fecha= new DateTime(2023,1,1) }

            };


            /*
            Loading the colors for Chart
             */

            var colors = new List<string>
            {
                "#FD9500",
                "#FDCD00",
                "#62DA39",
                "#45BDF4"
            };

            var colorBar = new List<string>
            {
                "#FD9500"//Color de las Barras
            };

            // Color.FromArgb parses each hex string. The pie palette gets four entries, matching
            // its four data items, while the bar palette gets the single bar color.
            this.palette = PaletteLoader.LoadPalette(colors.ToArray());
            this.paletteBar = PaletteLoader.LoadPaletteBar(colorBar.ToArray());

        }

        public Color[] Palette => palette;
        public Color[] PaletteBar => paletteBar;
    }

    /// <summary>
    /// Clase para cargar la paleta de colores
    /// </summary>
    static class PaletteLoader
    {
        /// <summary>
        /// Builds an array of the same length as the input, with entry i parsed from values[i];
        /// empty input gives an empty array. LoadPaletteBar performs the same conversion.
        /// </summary>
        public static Color[] LoadPalette(params string[] values)
        {
            var palette = new Color[values.Length];
            for (int i = 0; i < values.Length; i++)
                palette[i] = Color.FromArgb(values[i]);
            return palette;
        }
        public static Color[] LoadPaletteBar(params string[] values)
        {
            var palette = new Color[values.Length];
            for (int i = 0; i < values.Length; i++)
                palette[i] = Color.FromArgb(values[i]);
            return palette;
        }
    }
    /// <summary>
    /// Modelo de datos del DevEpress
    /// </summary>
    public class DataItem
    {
        public string Argument { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// Only the bar items set this value; the pie items keep the default DateTime.
        /// </summary>
        public DateTime fecha { get; set; }
    }
    /// <summary>
    /// Se asigna los colores del gráfico de torta
    /// </summary>
    public class CustomColorizer : ICustomPointColorizer
    {
        [Obsolete]
        Color ICustomPointColorizer.GetColor(ColoredPointInfo info)
        {
            string argument = info.QualitativeArgument.ToString();
            // Every point gets this one color, whatever its argument.
            return Color.FromHex("#0086ef");
        }

        /// <summary>
        /// Returning null means this colorizer supplies no legend provider.
        /// </summary>
        public ILegendItemProvider GetLegendItemProvider()
        {
            return null;
        }
    }

}
