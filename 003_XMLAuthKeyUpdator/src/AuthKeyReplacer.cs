using System;
using System.Xml;


namespace XMLAuthKeyUpdator
{
	/// <summary>
	/// Rewrites authorization keys and the key access type inside the plugin sections of one XML
	/// config file.
	/// </summary>
	public class AuthKeyReplacer
	{
		// Exe Config related strings
		private const string pluginNode = "config/section/plugin";
		private const string itemName = "item";
		private const string keyName = "key";
		private const string location_x86 = "Location";
		private const string location_x64 = "Locationx64";
		private const string authorizationKeyType = "AuthorizationKeyType";
		private const string strDefault = "default";
		private const string authorizationKey = "AuthorizationKey";
		private const string authorizationKey_64 = "AuthorizationKeyx64";

		/// <summary>
		/// Replaces the key given the key, string, etc
		/// </summary>
		/// <param name="filename">The config file to be updated</param>
		/// <param name="key">The AK in hex</param>
		/// <param name="dllLocation">Related dll - whose LicKey has to be updated</param>
		/// <param name="Type">Access Type (Local/Network)</param>
		/// <param name="Bitness">x86/x64</param>
		/// <param name="allDLLs">if any related dll found with *.dll param then it should be true</param>
		public void ReplaceKey(string filename, long key, string dllLocation, int Type, int Bitness, bool allDLLs )
		{
			bool updated = false;

			// we will use the XmlDocument paradigm for retrieving the data from the config file, as this is more straight frward and easy to implement
			XmlDocument doc = new XmlDocument();
			// A missing file or malformed XML throws here, and the caller's handler then skips all
			// remaining files.
			doc.Load(filename);			
			XmlNodeList nl = doc.SelectNodes(pluginNode); 
			
			if (nl.Count > 0)
			{
				foreach(XmlNode node in nl) 
				{
					// Each plugin qualifies on its own location.
					updated = false;
					foreach(XmlNode childNode in node.ChildNodes)
					{	
						// Find the item
						if (string.Compare(childNode.Name, itemName) == 0)
						{
							XmlAttributeCollection attrColl = childNode.Attributes;

							// If there are attributes and Key - 
							// Logic to decide if the AKs should be modified. if the dlllocation node is available in the config file, then only AK should be updated
							if( (attrColl != null) && (attrColl[keyName] != null) )
							{
								string nodeName = null;

								// Any bitness other than 32 selects the x64 location item.
								if(Bitness == 32)
								{
									nodeName = location_x86;
								}
								else
								{
									nodeName = location_x64;
								}
								// Within in the item, find the key, whose value is (Equal/UnEqual) to the dlllocation node
								if( string.Compare(attrColl[keyName].Value, nodeName) == 0 )
								{
									for(int counter = 0; counter < childNode.ChildNodes.Count; counter ++)
									{
										// compare the values
										if(string.Compare(childNode.ChildNodes[counter].InnerXml, dllLocation) == 0 || allDLLs == true)
										{
											// If they match with either dlllocation or *.dll, then modify all the AKs
											updated = true;
											break;
										}
									}													
								}
							}							
						}
					}
					// The file is saved once per qualifying plugin, after the key and type pass.
					if(updated)
					{
						foreach(XmlNode childNode in node.ChildNodes)
						{	
							// Find the item 
							if (string.Compare(childNode.Name, itemName) == 0)
							{
								XmlAttributeCollection attrColl = childNode.Attributes;
							
								// If there are attributes and Key - 
								if( (attrColl != null) && (attrColl[keyName] != null) )
								{
									// A zero key leaves the stored keys unchanged, so only the
									// type can change.
									if(key != 0)
									{
										string strKeyName = null;

										//Within in the item, find the AK valus and update them to key
										if(Bitness == 32)
										{
											strKeyName = authorizationKey;
										}
										else if(Bitness == 64)
										{
											strKeyName = authorizationKey_64;
										}										

										// Only 32 and 64 name a key item, so any other bitness
										// writes no key.
										if( strKeyName != null && string.Compare(attrColl[keyName].Value, strKeyName) == 0 )
										{
											for(int counter = 0; counter < childNode.ChildNodes.Count; counter ++)
											{
												if( string.Compare(childNode.ChildNodes[counter].Name, strDefault) == 0 )
												{	
													// Written as lowercase hex with no prefix, so 6699
													// (0x1A2B) becomes "1a2b".
													childNode.ChildNodes[counter].InnerXml = key.ToString("x");
												}													
											}
										}
									}

									// Any other type value leaves the stored type unchanged.
									if(Type == 1 || Type == 2)
									{
										// modify the AK type - 
										if( string.Compare(attrColl[keyName].Value, authorizationKeyType) == 0 )
										{
											for(int counter = 0; counter < childNode.ChildNodes.Count; counter ++)
											{
												if( string.Compare(childNode.ChildNodes[counter].Name, strDefault) == 0 )
												{	
													childNode.ChildNodes[counter].InnerXml = Type.ToString();	
												}													
											}
										}
									}
								}							
							}
						}

						//save the modified XMLDoc to the same location
						doc.Save(filename);
					}
				}
			}
		}
	}
}
