/*
 * Groups a message's property entries with its local descriptor reader and identifier; it holds
 * data only.
 */
using System.Collections.Generic;

namespace OSTRepairWizard
{
    public class PSTRepairEmailStructure
    {
        public SortedDictionary<int, _BC_LeafTableEntries> bcTableItems;
        public PSTRepairLocalDescriptorsReader localDescriptors;
        public long localDescIdentifier;


    }
}
