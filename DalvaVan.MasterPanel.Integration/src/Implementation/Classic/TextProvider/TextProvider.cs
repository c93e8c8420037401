/*
 * Converts numeric word ids configured in a master panel into display text. Ids from 800 to 999
 * are custom words read from the panel device given to the constructor. Any other id is looked up
 * in a JSON table that is loaded from the configured root folder on first use and cached per
 * language key. There are two tables, general words and alarm group config words, each with its
 * own cache. A failed load caches nothing, so the lookup gives an empty string and the file is
 * tried again on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.Config;
using Newtonsoft.Json;
using NLog;

/// <summary>
/// Class responsible for converting numeric texts that are configured withing Master Panels to human readable strings
/// </summary>
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.TextProvider
{

    public class TextProvider
    {
        private readonly ClassicMasterPanelDevice _panel;
        /// <summary>
        /// Keys are trimmed and lower-cased, so " EN " and "en" share one entry.
        /// </summary>
        private Dictionary<string, Dictionary<int,string>> _wordsMap = new Dictionary<string, Dictionary<int, string>>();
        private Dictionary<string, Dictionary<int, string>> _alarmConfigMap =
            new Dictionary<string, Dictionary<int, string>>();

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public TextProvider(ClassicMasterPanelDevice panel)
        {
            _panel = panel;
        }

        /// <summary>
        /// Gets the human readable text from provided word id e.g. 131 can be mapped to 'GBT 250 ms' (for Zone text type)
        /// </summary>
        /// <param name="wordId"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetWord(int wordId, string language = "en")
        {
            if (IsCustomMessage(wordId))
            {
                _log.Debug($"Getting Custom Word for word Id: {wordId} Language: {language} from Master Panel memory.");
                return GetCustomWord(wordId, language);
            }

            _log.Debug($"Getting defined word {wordId} from local wordslist.");
            // Only the custom branch uses language; defined words are always looked up under "en".
            return GetDefinedWord(wordId, "en");
        }

        /// <summary>
        /// Gets the human readable text from provided AlarmGroupConfig word id e.g. 67 can be mapped to RA Reset (for AlarmGroupConfig Zone text type)
        /// </summary>
        /// <param name="wordId"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetAlarmConfigWord(int wordId, string language = "en")
        {
            if (IsCustomMessage(wordId))
            {
                return GetCustomWord(wordId, language);
            }

            Dictionary<int, string> alarmConfigDict = GetAlarmConfigTable(language);

            // A table that failed to load and a table that lacks the id both give an empty string,
            // not null, so callers cannot tell a missing word from an empty one.
            if (alarmConfigDict == null || !alarmConfigDict.ContainsKey(wordId))
            {
                return string.Empty;
            }

            return alarmConfigDict[wordId];

        }

        /// <summary>
        /// RDM Custom messages are from 800 to 999 inclusive
        /// </summary>
        /// <param name="wordId"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        private string GetCustomWord(int wordId, string language)
        {
            // The language argument is not passed on, so the panel device alone resolves the text.
            string word = _panel.GetWord(wordId);

            _log.Debug($"Custom word id {wordId} maps to {word}");
            return word;

        }


        private string GetDefinedWord(int wordId, string language = "en")
        {
            Dictionary<int, string> wordsDict = GetWordsTable(language);

            if (wordsDict == null || !wordsDict.ContainsKey(wordId))
            {
                _log.Info($"The WordsTable is empty, or does not contain a key for {wordId}");
                return string.Empty;
            }

            string word = wordsDict[wordId];
            _log.Info($"The word {wordId} maps to text {word}");

            return word;
        }


        private Dictionary<int, string> GetWordsTable(string language)
        {
            _log.Info($"Getting Words table for language {language}");

            string key = language.Trim().ToLowerInvariant();

            if (_wordsMap.ContainsKey(key))
            {
                _log.Info($"Already loaded Words table for language {language}- returning it.");
                return _wordsMap[key];
            }

            _log.Info($"Attemping to load Words table file for language {language}");
            // Each cache miss rereads the configuration for the root folder, so a changed setting
            // affects languages not yet cached.
            Dictionary<int, string> wordsTable = GetFromFile(language,"wordConfig.json");

            if (wordsTable != null)
            {
                _log.Info($"Loaded wordConfig.json for language {language} file successfully. Storing for future use.");
                _wordsMap.Add(key, wordsTable);
            }
            else
            {
                _log.Error("Failed to load wordConfig.json file.");
            }

            return wordsTable;

        }

        private Dictionary<int, string> GetAlarmConfigTable(string language)
        {
            _log.Info($"Getting AlarmGroupConfig table for language {language}");

            string key = language.Trim().ToLowerInvariant();

            if (_alarmConfigMap.ContainsKey(key))
            {
                _log.Info($"Already loaded AlarmGroupConfig table for language {language}- returning it.");
                return _alarmConfigMap[key];
            }

            _log.Info($"Attemping to load AlarmGroupConfig table file for language {language}");
            Dictionary<int, string> alarmGroupConfigTable = GetFromFile(language, "alarmGroupConfig.json");

            if (alarmGroupConfigTable != null)
            {
                _log.Info($"Loaded alarmGroupConfig.json for language {language} file successfully. Storing for future use.");
                _alarmConfigMap.Add(key, alarmGroupConfigTable);
            }
            else
            {
                _log.Error("Failed to load alarmGroupConfig.json file.");
            }

            return alarmGroupConfigTable;

        }

        private Dictionary<int,string> GetFromFile(string language, string fileName)
        {
            string fullPath = null;
            try
            {
                fullPath = GetFilePath(language, fileName);
                // Every failure to read or parse is caught below, so this method returns null
                // instead of throwing.
                string jsonText = System.IO.File.ReadAllText(fullPath);
                _log.Info($"Loaded word dictionary file at {fullPath}");

                // Property names in the JSON object must parse as integers, such as 131; a file
                // holding only null deserializes to null and is treated like a failed load.
                return JsonConvert.DeserializeObject<Dictionary<int,string>>(jsonText);
            }
            catch (Exception ex)
            {
                // fullPath is still null here if GetFilePath itself threw.
                _log.Error(ex, $"Exception thrown loading/deserializing word file {fullPath}");
            }

            return null;
        }

        private string GetFilePath(string language, string fileName)
        {
            //Get the config from app.config
            string rootFolder = new TextProviderConfig().RootFolder;

            // The language is not part of the path, so the root folder alone selects the file set.
            // A rooted value such as C:\Texts gives C:\Texts\wordConfig.json, while the default
            // TextProviderFiles/en is joined under the application base directory.
            rootFolder = Path.IsPathRooted(rootFolder) ? Path.Combine(rootFolder, fileName) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFolder, fileName);

            _log.Info($"Looking for word file at {rootFolder}. Application Base Path is: {AppDomain.CurrentDomain.BaseDirectory}");

            return rootFolder;
        }


        private bool IsCustomMessage(int wordId)
        {
            // Both ends are inclusive: 800 and 999 go to the panel, while 799 and 1000 go to the
            // tables.
            return wordId >= 800 && wordId <= 999;
        }
    }
}
