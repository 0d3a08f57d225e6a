/*
 * Collects scanned barcodes. Add is internal, so only this assembly fills it.
 */
using Intel.Healthcare;
using Intel.Healthcare.Device;

namespace Intel.Healthcare
{
    public class Barcodes : GenericCollection<Barcode>
    {
        internal int Add(Barcode value)
        {
            return InnerList.Add(value);
        }
    }
}
