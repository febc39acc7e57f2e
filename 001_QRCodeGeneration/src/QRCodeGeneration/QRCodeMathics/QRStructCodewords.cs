/*
 * Plain data holders for codeword blocks and block layout. The lists in CodewordBlocks are created
 * only when its constructor runs, whatever its argument; default(CodewordBlocks) leaves both null.
 */
using System.Collections.Generic;

namespace QRCode
{
    internal struct CodewordBlock
    {
        public ushort[] Data;

        /// <summary>
        /// Allocates a zero-filled array of the given length.
        /// </summary>
        public CodewordBlock(int number)
        {
            this.Data = new ushort[number];
        }
    }

    internal struct CodewordBlocks
    {
        public List<CodewordBlock> DataCodeWords;
        public List<CodewordBlock> ErrorDataCodeWords;

        public CodewordBlocks(bool instance)
        {
            this.DataCodeWords = new List<CodewordBlock>();
            //Standardinitialisierung
            this.ErrorDataCodeWords = new List<CodewordBlock>();
        }
    }

    internal struct DataGroupInformation
    {
        public byte NumberOfBlocks;
        public byte NumberOfDataCodewordsPerBlock;
    }

    internal struct PolynomialSequence
    {
        public ushort AlphaValue;
        public ushort XValue;
    }
}
