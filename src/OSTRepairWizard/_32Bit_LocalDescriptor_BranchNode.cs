#region Using Directives

using System;

#endregion Using Directives

namespace OSTRepairWizard
{
    /// <summary>
    /// Eight-byte entry holding two 32-bit values at bytes 0 and 4. A shorter array makes
    /// BitConverter throw.
    /// </summary>
    public struct _32Bit_LocalDescriptor_BranchNode
    {
        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="array">Pass the pst array</param>
        public _32Bit_LocalDescriptor_BranchNode(byte[] array)
        {
            descriptorIdentifier = BitConverter.ToInt32(array, 0);
            subItemIdentifier = BitConverter.ToInt32(array, 4);
        }


        /// <summary>
        /// Descriptor identifier value
        /// </summary>
        public int descriptorIdentifier;

        /// <summary>
        /// subitem identifier
        /// </summary>
        public int subItemIdentifier;
    }
}
