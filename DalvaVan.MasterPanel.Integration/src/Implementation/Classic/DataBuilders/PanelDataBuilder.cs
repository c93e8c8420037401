/*
 * Base for the list builders. Its BuildEmptyList gives not-present entries over the requested id
 * range when no items were retrieved, and default otherwise, which derived builders read as the
 * cue to map real items.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors;
using DalvaVan.MasterPanel.Integration.Interfaces;
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class PanelDataBuilder<ListT, ElementT, StateElementT>
        where ListT : IListPanelData<ElementT>, new()
        where ElementT : IHasPresencePanelData, new()
        where StateElementT : new()
    {
        protected static ListT BuildEmptyList(StartEndWithItemsCommandStateObject<StateElementT> stateObject)
        {
            // If we don't have retrieved items for some reason then return a list with 'not present' elements 

            if (stateObject.RetrievedItems == null)
            {
                var elements = new List<ElementT>();

                // Both bounds are inclusive: Starting 3 and Ending 5 give three entries, with
                // SetNotPresent given 3, 4 and 5. A Starting value above Ending gives an empty
                // list.
                for (var i = stateObject.Starting; i <= stateObject.Ending; ++i)
                {
                    var e = new ElementT();
                    e.SetNotPresent(i);
                    elements.Add(e);
                }

                var result = new ListT();
                result.ListPanelData = elements;
                return result;
            }

            return default(ListT);
        }
    }
}
