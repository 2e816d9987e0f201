using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ApplicationManager
{
    public static class XMLStore
    {
        // the entries of one language of a strings file: <string key="1" languageId="1">text</string>
        public static List<(int key, string value)> xmlToList(string _path, int _languageId)
        {
            using (var reader = new StreamReader(_path))
            {
                return XDocument.Load(reader).Root.Elements("string")
                    .Where(x => (int)x.Attribute("languageId") == _languageId)
                    .Select(x => ((int)x.Attribute("key"), x.Value))
                    .ToList();
            }
        }
    }
}
