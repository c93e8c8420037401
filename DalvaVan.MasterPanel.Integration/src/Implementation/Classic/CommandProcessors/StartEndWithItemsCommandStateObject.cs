/*
 * Base state for range commands. StartEndCommandStateObject holds the requested Starting and
 * Ending numbers and validates them against overridable maxima. The generic subclass adds a list
 * for the records parsed from replies.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors
{
    public abstract class StartEndWithItemsCommandStateObject<ListT> : StartEndCommandStateObject
        where ListT : new()
    {
        public List<ListT> RetrievedItems { get; set; }
    }

    public abstract class StartEndCommandStateObject : MessageProcessors.CommandProcessors.CommandStateObject
    {
        /// <summary>
        /// Zero in either bound fails the check, as does a bound above its maximum or a Starting
        /// greater than Ending.
        /// </summary>
        public override bool CanBuildRequest()
        {
            return Starting != 0
                   && Ending != 0
                   && Starting <= MaxStarting
                   && Ending <= MaxEnding
                   && Starting <= Ending;
        }

        public override bool SetFromMessage(Ace.IMessage msg)
        {
            return true;
        }

        public virtual int Starting { get; set; }

        public virtual int Ending { get; set; }

        /// <summary>
        /// With the base maxima of 0, no positive range passes, so zone state objects override both
        /// maxima.
        /// </summary>
        protected virtual int MaxStarting
        {
            get { return 0; }
        }

        protected virtual int MaxEnding
        {
            get { return 0; }
        }
    }
}
