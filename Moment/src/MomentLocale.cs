/*
 * Defines a plain list of strings and a set of default format patterns, one per shortcut name,
 * built from tokens such as MMMM, D and YYYY.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Moment {
    public class MomentLocale : List<string> {
        public MomentLocale() { }
    }

    public class MomentShortCuts {
        public string L = "MM/DD/YYYY";
        public string LL = "MMMM D YYYY";
        public string LLL = "MMMM D YYYY h:mm A";
        public string LLLL = "dddd MMMM D YYYY h:mm A";
        public string LT = "h:mm A";
        public string LTS = "h:mm:ss A";
    }
}
