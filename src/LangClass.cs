/*
 * Loads the available interface languages from a JSON file into LangClass objects, each holding a
 * locale name and its list of name-value pairs.
 */
using System.Collections.Generic;

using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneRo.Lang;


namespace RenneRo
{
    public class LangClass
    {
        public string Name { get; set; }
        public List<ValuesLangClass> Values { get; set; }
        public LangClass(string Name, List<ValuesLangClass> Values)
        {
            this.Name = Name;
            this.Values = Values;
        }

        /// <summary>
        /// This instance method does not touch its own Name or Values, so any LangClass can call
        /// it. The path is relative to the working directory. It expects
        /// {"locales":[{"name":..,"values":[{"name":..,"value":..}]}]}; a missing key makes the
        /// dynamic access fail at run time.
        /// </summary>
        public List<LangClass> InitLang()
        {
            List<LangClass> Locales;
            Locales = new List<LangClass>();
            var readJSON = File.ReadAllText("../jsconfig1.json");
            dynamic data = JsonConvert.DeserializeObject(readJSON);
            foreach (var item in data.locales)
            {
                List<ValuesLangClass> Values;
                Values = new List<ValuesLangClass>();
                foreach (var v in item.values)
                {
                    Values.Add(new ValuesLangClass(v.name.ToString(), v.value.ToString()));
                }
                Locales.Add(new LangClass(item.name.ToString(), Values));
            }
            return Locales;
        }

    }
}
