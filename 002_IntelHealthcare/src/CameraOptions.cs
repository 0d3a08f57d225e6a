using Intel.Healthcare;
using Intel.Healthcare.Device;

namespace Intel.Healthcare
{
    public class CameraOptions : GenericCollection<CameraOption>
    {
        /// <summary>
        /// Gets an index to the collection based on the description field of the CameraOption object.
        /// </summary>
        public CameraOption this[string index]
        {
            // Linear search by description; the first match wins, and null is returned when none
            // matches.
            get 
            {
                for (int i = 0; i < List.Count; i++)                    
                {
                    CameraOption option = (CameraOption)List[i];
                    if (option.Description == index)
                        return option;
                }                    
                return null;
            }
        }

        internal int Add(CameraOption value)
        {
            return InnerList.Add(value);
        }
    }
}
