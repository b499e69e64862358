/*
 * Keeps settings as key=value entries, each ending in a comma, in one text file at a fixed path.
 * createConfigFile must run first so the folder and file exist. setConfig rewrites the whole file
 * with one key added or replaced, and getConfig returns the value of the first entry whose key
 * matches.
 */
using System;
using System.IO;

namespace Talrovo
{
    // this class manages the resourcefile where configuration settings are saved
    public class ConfigManager
    {
        // creates th config file in the right folder
        public void createConfigFile()
        {
            string path = "C:/Talrovo/System Folder";

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // AppendText creates the file if it is missing and leaves existing content untouched;
            // the empty using block only closes the handle.
            using (File.AppendText("C:/Talrovo/System Folder/config.txt"))
            {
            }
        }

        // saves a config key with value
        public void setConfig(string key, string value)
        {
            FileInfo fcs = new FileInfo("C:/Talrovo/System Folder/config.txt");
            // Reading Length throws if the file does not exist, so createConfigFile is a
            // precondition.
            long bytes = fcs.Length;
            if (bytes == 0)
            {
                // leeg
                using (StreamWriter file = File.AppendText("C:/Talrovo/System Folder/config.txt"))
                {
                    file.Write(key + "=" + value + ",");
                }
            }
            else
            {
                string readText = File.ReadAllText("C:/Talrovo/System Folder/config.txt");

                // adding or changing attributes
                string[] settings = readText.Split(',');
                string newSetting = "";
                bool isNewSetting = true;

                for (int i = 0; i < settings.Length; i++)
                {
                    // Splitting into at most two parts keeps any '=' inside a value, e.g.
                    // "url=a=b" gives key "url" and value "a=b".
                    string[] attribute = settings[i].Split(new[] { '=' }, 2);
                    if (attribute[0].Trim() == "")
                    {
                        //empty, or the line break after the last comma
                    }
                    else if (attribute[0].Equals(key))
                    {
                        // settings
                        newSetting = newSetting + attribute[0] + "=" + value + ",";
                        isNewSetting = false;
                    }
                    else
                    {
                        // ander
                        newSetting = newSetting + attribute[0] + "=" + attribute[1] + ",";
                    }
                }
                // A key matching no entry is appended, e.g. "a=1," with key b and value 2 becomes
                // "a=1,b=2,".
                if (isNewSetting)
                {
                    newSetting = newSetting + key + "=" + value + ",";
                }

                File.WriteAllText("C:/Talrovo/System Folder/config.txt", newSetting);
            }
        }

        // searches the config file for a key and its value
        public string getConfig(string key)
        {
            string readText = File.ReadAllText("C:/Talrovo/System Folder/config.txt");

            string[] settings = readText.Split(',');
            for (int i = 0; i < settings.Length; i++)
            {
                string[] attribute = settings[i].Split(new[] { '=' }, 2);

                // Matching is exact and case-sensitive, and the stored key is not trimmed.
                if (attribute[0].Equals(key))
                {
                    // Line breaks are stripped from the returned value, which covers a newline
                    // typed after the last entry.
                    return attribute[1].Replace("\r\n", "");
                }
            }
            // An empty string means no entry matched.
            return "";

        }
    }
}
