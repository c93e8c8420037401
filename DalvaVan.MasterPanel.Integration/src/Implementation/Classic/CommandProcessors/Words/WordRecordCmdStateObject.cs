/*
 * Collects word:record replies as pairs of index and text, one pair per message, and exposes them
 * as a dictionary keyed by word index. A status reply gives true only for ACK, and any other
 * unexpected id is logged and gives false. The list is created only when it is null, so records
 * accumulate across the messages of one exchange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Words
{
    public class WordRecordCmdStateObject : StartEndWithItemsCommandStateObject<KeyValuePair<int, string>>
    {
        private static class PropertyConstants
        {
            public static readonly string Word = "word";
            public static readonly string Text = "text";
        }

        private const string ResponseMessage = "word:record";

        /// <summary>
        /// Max starting word index
        /// </summary>
        protected override int MaxStarting => 999;

        /// <summary>
        /// Max ending word index
        /// </summary>
        protected override int MaxEnding => 999;

        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            if (IsStatusMessage(response))
            {
                var code = GetStatusMessageCode(response);
                Log.Info($"Received Status response. Code is {code}");
                return GetStatusMessageCode(response) == StatusMessageCode.ACK;
            }

            if (response.Info.Id != ResponseMessage)
            {
                Log.Info("Received unexpected response message " + response.Info.Id);
                return false;
            }

            try
            {
                // The list is created once and then appended to, because each message carries a
                // single word.
                if (RetrievedItems == null) RetrievedItems = new List<KeyValuePair<int, string>>();
                var wordIndex = GetProperty<int>(response, PropertyConstants.Word);
                var wordText = GetProperty<string>(response, PropertyConstants.Text);

                wordText = Regex.Replace(wordText, @"[\p{C}-[\r\n\t]]+", string.Empty); // Ignore every character apart from carriage returns, newlines and tabs
                
                RetrievedItems.Add(new KeyValuePair<int, string>(wordIndex, wordText));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception thrown attempting to retrieve properties from the response message");
                throw;
            }
        }

        /// <summary>
        /// The dictionary is built fresh on each get and is null when nothing has been retrieved.
        /// ToDictionary throws ArgumentException if the same word index was received twice.
        /// </summary>
        public Dictionary<int, string> WordDictionary
        {
            get
            {
                var words = RetrievedItems;
                if (words == null) return null;

                return words.ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value);
            }
        }
    }
}
