/*
 * Looks up translated text by tag name in the static dTags.objTags collection, which must be
 * assigned elsewhere before any lookup succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor_Mobile.MVVM.Models
{
    public class getTranslation
    {
        public static string getTag(string idTag)
        {
            try
            {
                // Matching uses string ==, so it is exact and case-sensitive. With duplicate names
                // the first one in list order wins.
                var tag = dTags.objTags.tags.Where(x => x.name == idTag).FirstOrDefault();

                // If objTags or its list is null, or no tag matches, dereferencing throws. The
                // catch below then returns the fixed text "Invalid translation" instead of
                // propagating the error.
                return tag.value;
            }
            catch (Exception exc)
            {
                string s = exc.Message;

                return "Invalid translation";
            }
        }
    }

    public static class dTags
    {
        private static eTags _objTags;

        /// <summary>
        /// A single process-wide holder, so replacing objTags changes the result of every later
        /// getTag call.
        /// </summary>
        public static eTags objTags
        {
            get { return dTags._objTags; }
            set { dTags._objTags = value; }
        }
    }

    public class eTags
    {
        private List<eTranslation> _tags;

        public List<eTranslation> tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
    }

    public class eTranslation
    {
        private string _name;
        private string _value;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
