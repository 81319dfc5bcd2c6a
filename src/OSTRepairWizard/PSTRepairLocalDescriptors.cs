#region Using Directives

using System.Collections.Generic;

#endregion Using Directives

namespace OSTRepairWizard
{
    /// <summary>
    /// For local descriptors
    /// </summary>
    public struct PSTRepairLocalDescriptors
    {
        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="pstType">Pass the pst type</param>
        public PSTRepairLocalDescriptors(PSTRepairType pstType)
        {
            // A struct constructor must assign every field. Only the dictionary matching pstType
            // is created, the other stays null, and for any other type both stay null.
            _64_LocalDescriptors = null;
            _32_LocalDescriptors = null;

            if (pstType == PSTRepairType.SixtyFour)
                _64_LocalDescriptors = new SortedDictionary<long, _64Bit_LocalDescriptorItem>();

            else if (pstType == PSTRepairType.ThirtyTwo)
                _32_LocalDescriptors = new SortedDictionary<int, _32Bit_LocalDescriptorItem>();
        }



        /// <summary>
        /// For 64 bit pst
        /// </summary>
        public SortedDictionary<long, _64Bit_LocalDescriptorItem> _64_LocalDescriptors;

        /// <summary>
        /// For 32 bit pst
        /// </summary>
        public SortedDictionary<int, _32Bit_LocalDescriptorItem> _32_LocalDescriptors;
    }
}
