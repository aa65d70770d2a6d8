/*
 * Holds a list of link settings plus an Interval, saved and loaded as a single indented JSON
 * document. Each LinkConfig is nested as an object in the Configs array, using the same serializer
 * calls as a single config.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace zalreTec.LinkObjects
{
    public class LinkConfigurations
    {
        public List<LinkConfig> Configs { get; set; }
        
        public int Interval { get; set; }


        public void Save(string filename)
        {
            using (StreamWriter file = new StreamWriter(File.Open(filename, FileMode.Create)))
            {
                string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented);
                file.Write(jsonString);
            }
        }

        /// <summary>
        /// If the file has no Configs property, Configs stays null, so callers must check it before
        /// iterating.
        /// </summary>
        public static LinkConfigurations Read(string filename)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader file = new StreamReader(filename))
            using (JsonReader reader = new JsonTextReader(file))
            {
                var record = serializer.Deserialize<LinkConfigurations>(reader);
                return record;
            }
        }
    }
}
