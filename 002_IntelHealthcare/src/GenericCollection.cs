using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

using Intel.Healthcare.Exception;
using Intel.Healthcare.Properties;

namespace Intel.Healthcare
{
    /// <summary>
    /// Generic CollectionBase
    /// </summary>
    public class GenericCollection<GenericType> : CollectionBase
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public GenericCollection()
        {
            // Every collection built on this class checks SDK version compatibility on
            // construction and throws VersionIncompatiblityException on a mismatch.
            VersionInfo info = new VersionInfo();
            if (false == info.IsVersionCompatibleWithSDK())
            {
                throw new VersionIncompatiblityException(String.Format(CultureInfo.InvariantCulture, Resources.versionIncompatiblityExceptionMessage));
            }
        }

        /// <summary>
        /// Retrieves the collection value at the specified index.
        /// </summary>
        public GenericType this[int index]
        {
            get
            {
                // The cast throws InvalidCastException if an element of another type reached the
                // list through the untyped IList members of CollectionBase.
                return ((GenericType)InnerList[index]);
            }
            set
            {
                InnerList[index] = value;
            }
        }

        /// <summary>
        /// Removes the object from the list based on list index
        /// </summary>
        /// <param name="index">index of the object to remove from the list</param>
        public void Remove(int index)
        {
            // Working on InnerList bypasses the CollectionBase On* hooks.
            InnerList.RemoveAt(index);
        }

        /// <summary>
        /// Removes the specified genericobject from the list
        /// </summary>
        /// <param name="GenericObject"></param>
        public void Remove(GenericType GenericObject)
        {
            // Removes only the first equal item; an absent item is a no-op.
            InnerList.Remove(GenericObject);
        }

        /// <summary>
        /// Number of items in the collection.
        /// </summary>
        public new int Count
        {
            get { return (InnerList.Count); }
        }

        /// <summary>
        /// Copy the entire collection to a compatible one-dimensional Array, starting at the 
        /// specified index of the target array.
        /// </summary>
        /// <param name="InnerList"></param>
        /// <param name="index"></param>
        public new void CopyTo(GenericType[] InnerList, int index)
        {
            (this as ICollection).CopyTo(InnerList, index);
        }
        /// <summary>
        /// Retrieves the index of a specified whatever object in the collection.
        /// </summary>
        /// <param name="GenericObject"></param>
        /// <returns></returns>
        public int IndexOf(GenericType GenericObject)
        {
            // -1 when absent. Matching uses Equals.
            return (InnerList.IndexOf(GenericObject));
        }

        /// <summary>
        /// Determines if whatever object is in the collection.
        /// </summary>
        /// <param name="GenericObject"></param>
        /// <returns></returns>
        public bool Contains(GenericType GenericObject)
        {
            return (InnerList.Contains(GenericObject));
        }

        /// <summary>
        /// Returns an enumerator for the collection.
        /// </summary>
        /// <returns></returns>
        new public IEnumerator<GenericType> GetEnumerator()
        {
            // Changing the collection during enumeration makes the next step throw
            // InvalidOperationException.
            foreach (object GenericObject in InnerList)
            {
                yield return (GenericType)GenericObject;
            }
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public new void Clear()
        {
            InnerList.Clear();
        }

    }
}
