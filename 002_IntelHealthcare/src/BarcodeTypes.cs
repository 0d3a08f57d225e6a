using Intel.Healthcare;

namespace Intel.Healthcare
{
    /// <summary>
    /// Collection of Barcode types
    /// </summary>
    public class BarcodeTypes : GenericCollection<BarcodeType>
    {
        /// <summary>
        /// Adds the BarcodeType to the End of the Collection.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Add(BarcodeType value)
        {
            // Returns the index at which the item was stored.
            return (InnerList.Add(value));
        }

        /// <summary>
        /// Inserts an item at a specified index in the collection.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void Insert(int index, BarcodeType value)
        {
            // index may range from 0 to Count inclusive, where Count appends; anything else throws
            // ArgumentOutOfRangeException.
            InnerList.Insert(index, value);
        }
        /// <summary>
        /// Default contructor
        /// </summary>
        public BarcodeTypes()
            : base()
        {
        }
    }
}
