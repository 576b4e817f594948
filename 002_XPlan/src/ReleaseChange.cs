/*
 * Parses one change entry of a release from XML: who it is for (users, developers), what kind of
 * change it is (New, Mod, Fix) and a multilingual description. In flexible mode, missing or
 * unknown values get defaults; otherwise they raise FormatException. The string overload parses
 * the text and passes the element to the XElement overload.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace XPlan
{
    public class ReleaseChange
    {
        public bool ToUser;
        public bool ToDeveloper;
        public ReleaseChangeType Type;

        protected MultilingualString description;

        public void Load(string xml, bool flexi = false)
        {
            XElement eRel = XElement.Parse(xml);
            Load(eRel, flexi);
        }

        public void Load(XElement e, bool flexi = false)
        {
            XAttribute a = e.Attribute("to");
            if (a == null)
            {
                ToUser = flexi;
                ToDeveloper = flexi;
            }
            else
            {
                // The "to" attribute is matched by substring, so "all", "user" or "dev" anywhere
                // in it counts, and "developer" already contains "dev". In flexible mode any value
                // without "user" also targets developers; for example, to="tester" gives ToUser
                // false and ToDeveloper true.
                ToUser = a.Value.Contains("all") || a.Value.Contains("user");
                ToDeveloper = a.Value.Contains("all") || a.Value.Contains("dev") || a.Value.Contains("developer") || (flexi && (!a.Value.Contains("user")));
            }

            XElement typeElement = e.Element("Type");

            if (typeElement != null)
            {
                if (typeElement.Value == "New") Type = ReleaseChangeType.New;
                else if (typeElement.Value == "Mod") Type = ReleaseChangeType.Mod;
                else if (typeElement.Value == "Fix") Type = ReleaseChangeType.Fix;
                else if (flexi) Type = ReleaseChangeType.New;
                else throw new FormatException();
            }
            else if (flexi) Type = ReleaseChangeType.New;
            else throw new FormatException();

            IEnumerable<XElement> eDescList = e.Elements("Description");

            if (eDescList == null)
            {
                throw new FormatException();
            }

            // Description elements without a languageCode attribute are stored as English. An
            // entry with no Description elements ends in FormatException after the loop.
            description = new MultilingualString();
            
            foreach(XElement element in eDescList)
            {
                a = element.Attribute("languageCode");
                string languageCode;
                if (a == null)
                {
                    languageCode = "en";
                }
                else
                {
                    languageCode = a.Value;
                }
                description.Add(new MultilingualStringItem(languageCode, element.Value));
            }

            if (description.Count == 0)
            {
                throw new FormatException();
            }
        }

        /// <summary>
        /// Returns the English text, or the fallback chosen by MultilingualString. description is
        /// null until Load has been called.
        /// </summary>
        public string Description 
        {
            get
            {
                return description.Text;
            }
        }


    }
}
