/*
 * Holds one text in several languages as a list of language-code and text pairs, and picks the
 * text for a requested language, falling back to English and then to the first entry.
 */
using System.Collections.Generic;

namespace XPlan
{
    public class MultilingualStringItem
    {
        public string LanguageCode;
        public string Text;

        public MultilingualStringItem(string languageCode, string text)
        {
            this.LanguageCode = languageCode;
            this.Text = text;
        }
    }

    public class MultilingualString : List<MultilingualStringItem>
    {
        public string Text
        {
            get
            {
                return GetText();
            }
        }

        /// <summary>
        /// An empty list gives "", and a single entry is returned whatever its code; codes compare
        /// case-insensitively. Example: items {de, fr} asked for "pl" find no match, so the call
        /// recurses with "en", finds no match again and returns the de text. The recursion stops
        /// after one step because the "en" branch never recurses.
        /// </summary>
        public string GetText(string languageCode = "en")
        {
            if (Count == 0)
            {
                return "";
            }
            else if (Count == 1)
            {
                return this[0].Text;
            }
            else
            {
                // Exact match.
                if (string.Compare(languageCode, "en", true) == 0)
                {
                    foreach(MultilingualStringItem item in this)
                    {
                        if (string.Compare(item.LanguageCode, languageCode, true) == 0)
                        {
                            return item.Text;
                        }
                    }
                    return this[0].Text;
                }
                else
                {
                    foreach (MultilingualStringItem item in this)
                    {
                        if (string.Compare(item.LanguageCode, languageCode, true) == 0)
                        {
                            return item.Text;
                        }
                    }
                    return GetText("en");
                }
            }
        }
    }
}
