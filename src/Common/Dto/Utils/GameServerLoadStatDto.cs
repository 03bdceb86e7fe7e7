using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System;
using System.Linq;
using Common.Data.Entities.GameContext;

namespace Common.Dto.Utils {
    public class GameLogDto {
        public List<string> logs { get; set; }
    }

    [Serializable]
    public class GameServerLoadStatDto
    {
        public string BuildVersion { get; set; }
        public string PhotonDc { get; set; }
        public string Region { get; set; }
        public string Provider { get; set; }
        public string SessionId { get; set; }
        public string MonitoringStat { get; set; }
        /// <summary>
        /// Holds ';'-separated flat objects; ConvertToEntity rewrites it into a JSON array before
        /// storage.
        /// </summary>
        public string PlayersStat { get; set; }
        /// <summary>
        /// Holds one flat object; ConvertToEntity rewrites it into a JSON object before storage.
        /// </summary>
        public string EventSetupName { get; set; }
        /// <summary>
        /// Kept as a string here and parsed to int only in ConvertToEntity.
        /// </summary>
        public string EventSetupId { get; set; }

        /// <summary>
        /// Turns "{a:1};{b:x}" into [{"a":1},{"b":"x"}]. Null or empty input gives "", and so does
        /// any exception, which is logged rather than thrown.
        /// </summary>
        private string PreprocessJsonObjectArray(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return "";
                }
                
                
                // Split the input string into an array of object strings
                string[] objects = input.Replace("[", "").Replace("]", "").Split(";");
                List<string> preprocessedObjects = new List<string>();

                // Loop through each object string and modify it
                foreach (string obj in objects)
                {
                    // An empty piece, such as one after a trailing ';', comes back as "" and
                    // leaves an empty slot in the joined array.
                    string preprocessedObject = PreprocessJsonObject(obj);

                    // Add modified object to the list
                    preprocessedObjects.Add(preprocessedObject);
                }

                // merge all JSON objects into a single JSON array
                return "[" + string.Join(",", preprocessedObjects) + "]";
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ERROR] [PreprocessJsonObjectArray] " + ex);
                return "";
            }
        }

        /// <summary>
        /// Turns "a:1,b:x" into {"a":1,"b":"x"}. Only flat objects work: commas or colons inside a
        /// value split it wrongly, and all braces are removed.
        /// </summary>
        private string PreprocessJsonObject(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return "";
                }

                // Remove the curly braces and split key-value pairs by commas
                string[] keyValuePairs = input.Replace("{", "").Replace("}", "").Split(',');
                List<string> preprocessedKeyValuePairs = new List<string>();

                // Loop through each key-value pair
                foreach (string keyValuePair in keyValuePairs)
                {
                    // Split the key and value by colon
                    string[] parts = keyValuePair.Split(':');

                    // Extract the key and value
                    string key = parts[0].Trim();
                    // A pair with no colon throws here, and the catch turns the whole object into
                    // "".
                    string value = parts[1].Trim();

                    // Check if the value is a number and doesn't have quotes
                    if (decimal.TryParse(value, out decimal numericValue))
                    {
                        // Add the key-value pair without modification
                        preprocessedKeyValuePairs.Add($"\"{key}\":{value}");
                    }
                    else
                    {
                        // Add quotes around the value if it's not a number
                        preprocessedKeyValuePairs.Add($"\"{key}\":\"{value}\"");
                    }
                }

                // Join the modified key-value pairs and add curly braces to create a valid JSON object
                return "{" + string.Join(",", preprocessedKeyValuePairs) + "}";
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ERROR] [PreprocessJsonObject] " + ex);
                return "";
            }
        }

        /// <summary>
        /// Builds the stored entity. An EventSetupId that is null or not an integer is stored as 0.
        /// </summary>
        public GameServerLoadStat ConvertToEntity() {
            return new GameServerLoadStat() {
                BuildVersion = BuildVersion, 
                PhotonDc = PhotonDc, 
                Region = Region,
                Provider = Provider,
                SessionId = SessionId,
                MonitoringStat = PreprocessJsonObjectArray(MonitoringStat),
                PlayersStat = PreprocessJsonObjectArray(PlayersStat),
                EventSetupName = PreprocessJsonObject(EventSetupName),
                EventSetupId = int.TryParse(EventSetupId, out int eventSetupId) ? eventSetupId : 0
            };
        }

    }
}
