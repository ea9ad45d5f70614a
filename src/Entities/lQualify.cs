/*
 * Holds one qualify display item: a name, description, color, index, completed and visible flags,
 * an image and a route. Setting the obsolete color string also converts it to a MAUI Color in
 * colorBackground.
 */
using System;
using Microsoft.Maui.Graphics;

namespace Monitor_Mobile.Entities
{
    public class lQualify
    {
        private string _name;
        private string _description;
        private string _color;
        private int _index;
        private bool _completed;
        private bool _isVisible;
        private string _image;
        private string _route;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string description
        {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Assigning colorBackground directly does not update color, so the two values can
        /// disagree.
        /// </summary>
        public Color colorBackground { get; set; }
        [Obsolete]
        public string color
        {
            get { return _color; }
            set
            {
                _color = value;
                // Each color assignment recomputes colorBackground through Color.FromHex, so a
                // value like "#FF0000" gives red.
                colorBackground = Color.FromHex(_color);
            }
        }

        public int index
        {
            get { return _index; }
            set { _index = value; }
        }
        public bool completed
        {
            get { return _completed; }
            set { _completed = value; }
        }
        public bool isVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }
        public string image
        {
            get { return _image; }
            set { _image = value; }
        }
        public string route
        {
            get { return _route; }
            set { _route = value; }
        }
    }
}
