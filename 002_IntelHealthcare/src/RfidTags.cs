using System;

namespace Intel.Healthcare
{
  /// <summary>
  /// Type-safe collection class to hold a collection of RfidTag instances.
  /// </summary>
  /// <remarks>
  /// You can get an instance of this class from the RfidReader instance
  /// obtained in the RfidTagsScanned event of the <see cref="Intel.Healthcare.Device.Buttons"/> class.
  /// RfidTags is a type-safe array list.
  /// For each RFID tag in the RFID field, the array store one instance of 
  /// the RfidTag class.
  /// </remarks>

  public class RfidTags : GenericCollection<RfidTag>
  {
    /// <summary>
    /// Internal, so only this assembly can add tags through this method.
    /// </summary>
    internal int Add(RfidTag value)
    {
      return InnerList.Add(value);
    }
  }
}
