using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace XMLExt
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Appends a child element in the parent's namespace and returns it.
        /// </summary>
        public static XmlElement AddNode(this XmlNode parent, string name, string text = null)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement el = doc.CreateElement(name, parent.NamespaceURI);
            if (text != null) el.InnerText = text;
            parent.AppendChild(el);
            return el;
        }

        public static XmlElement AddAttrib(this XmlElement el, string name, string value)
        {
            el.SetAttribute(name, value);
            return el;
        }

        /// <summary>
        /// Inner text of the first child of that name, or def when there is none.
        /// </summary>
        public static string InnerTxt(this XmlNode node, string name, string def = "")
        {
            XmlNode child = node.FindNodeB(name, 0, false);
            return child == null ? def : child.InnerText;
        }

        /// <summary>
        /// The index-th child of that name; null when there is none, or an XmlException when
        /// mustexist is set.
        /// </summary>
        public static XmlNode FindNodeB(this XmlNode node, string name, int index, bool mustexist)
        {
            int found = 0;
            foreach (XmlNode child in node.ChildNodes)
                if (child.LocalName == name && found++ == index) return child;
            if (mustexist) throw new XmlException(string.Format("<{0}> has no {1}. <{2}>", node.LocalName, index + 1, name));
            return null;
        }

        public static double TParsedbl(this string text, double def)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double ret) ? ret : def;
        }

        /// <summary>
        /// Every run of spaces becomes one space.
        /// </summary>
        public static string TrimSpacesBetweenString(this string text)
        {
            return Regex.Replace(text, " {2,}", " ");
        }
    }
}
