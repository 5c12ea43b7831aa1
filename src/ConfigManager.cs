/*
 * Loads configuration and text trees by collecting JSON text for every file name under every
 * search path, then handing the collected strings, in load order, to JsonConfigParser. The
 * constructor builds the main config tree, which also appends any "FinalConfig" resources after
 * all other files, and a separate texts tree. The main file names are kept so that mod paths can
 * later be loaded with the same names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Infrastructure
{
    public class ConfigManager
    {
        public ConfigEntity config;
        public ConfigEntity texts;

        /// <summary>
        /// Kept so GetModConfigs can load the same file names from other paths.
        /// </summary>
        private string[] configFileNames;

        public ConfigManager(string[] configFiles, string[] textConfigFiles, IEnumerable<string> orderedPaths)
        {
            Resources.UnloadUnusedAssets();
            this.configFileNames = configFiles;
            config = LoadConfig(configFiles, orderedPaths, finalConfigs: Utils.MakeArray("FinalConfig"));

            Debug.Log("Loaded Config. Version: " + Resources.Load<TextAsset>("Data/BuildNumber"));

            texts = LoadConfig(textConfigFiles, orderedPaths);
        }

        public static ConfigEntity LoadConfig(string[] filenames, IEnumerable<string> orderedPaths, string[] finalConfigs = null)
        {
            var contents = new List<string>();

            // Paths form the outer loop, so with paths A, B and files x, y the text order is A/x,
            // A/y, B/x, B/y.
            foreach (string path in orderedPaths)
            {
                foreach (string filename in filenames)
                {
                    try
                    {
                        // A packaged resource is tried first; only if none is found is a JSON file
                        // on disk read, and a missing file is skipped without error.
                        TextAsset resourceText = ResourceLoader<TextAsset>.GetResource(path, filename, true);
                        if (resourceText != null)
                        {
                            contents.Add(resourceText.text);
                        }
                        else
                        {
                            string file = GetFilePath(path, filename);
                            if (File.Exists(file))
                            {
                                using (TextReader tr = File.OpenText(file))
                                    contents.Add(tr.ReadToEnd());
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // A failure in one file is logged and loading goes on with the remaining
                        // files.
                        Debug.LogErrorFormat("Exception when trying to load config from files: {0}", filename);
                        Debug.LogException(ex);
                    }
                }
            }
            // Final configs come only from resources and are appended after every regular file
            // from every path.
            if (finalConfigs != null)
                foreach (string path in orderedPaths)
                {
                    foreach (string filename in finalConfigs)
                    {
                        TextAsset resourceText = ResourceLoader<TextAsset>.GetResource(path, filename, true);
                        if (resourceText != null)
                        {
                            contents.Add(resourceText.text);
                        }
                    }
                }
            return JsonConfigParser.ParseConfig(contents);
        }
        public ConfigEntity GetModConfigs(IEnumerable<string> modPaths)
        {
            // Mod configs use the stored file names but get no final configs.
            return LoadConfig(configFileNames, modPaths);
        }
        

        public static string GetFilePath(string path, string filename)
        {
            // Builds e.g. "Mods/A" plus "units" into "Mods/A/units.json", using the platform's
            // directory separator.
            return string.Format("{0}{1}{2}.json", path, Path.DirectorySeparatorChar, filename);
        }
    }
}
