namespace Intel.Healthcare
{

  /// <summary>
  /// Type-safe collection class to hold a collection of RfidProtocol instances.
  /// </summary>
  /// <remarks>
  /// This collection is used only to refine the type of collection used by the full
  /// HC SDK installer when it sets the available RFID protocols on the device.
  /// RfidProtocols is a type-safe array list.
  /// For each protocol, the array store one instance of 
  /// the RfidProtocol class.
  /// </remarks>
  /// <example>
  /// See the examples for the <see cref="Intel.Healthcare.Device.RfidReader"/> class.
  /// </example>
  public class RfidProtocols : GenericCollection<RfidProtocol>
  {
    /// <summary>
    /// Appends the supplied RfidProtocol instance to this ArrayList of protocols.
    /// </summary>
    /// <remarks>
    /// The full HC SDK installer runs this method on the <see cref="RfidProtocol"/> instances
    /// returned from <see cref="Intel.Healthcare.Device.RfidReader.DeviceSupportedRfidProtocolsGet"/> method
    /// in order to set the new value for the <see cref="Intel.Healthcare.Device.RfidReader.DeviceRfidProtocols"/> property
    /// onto the device when you select which protocols to enable using the full HC SDK installer RFID options (see
    /// <see href="HC_INSTALL_AND_CONFIGURE.htm#Select_RFID_Protocols_to_Enable" target="_blank">Select RFID Protocols to Enable</see>
    /// in the installation and configuration guide).
    /// </remarks>
    /// <param name="value">A valid instance of RfidProtocol.</param>
    public int Add(RfidProtocol value)
    {
      // Returns the index that InnerList.Add reports for the new entry. No null or duplicate check
      // is made, so the same protocol can be added twice.
      return InnerList.Add(value);
    }

    /// <summary>
    /// Not used, but required internally for generic use case.
    /// </summary>
    public void Insert(int index, RfidProtocol value)
    {
      // Passes index straight to InnerList, so it must be valid there; out-of-range handling is
      // left to InnerList.
      InnerList.Insert(index, value);
    }

  }
}
