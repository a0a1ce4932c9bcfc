using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace NorneRel.Account
{
	/// <summary>
	/// Device ID alias.
	/// </summary>
	public class DeviceIDAlias
	{
		#region Internal Classes
		/// <summary>
		/// Alias data.
		/// </summary>
		public class DeviceIDData : IUserData
		{			
			/// <summary>
			/// The first valid ID ever stored; later, different IDs go to the alias list instead.
			/// </summary>
			public string deviceId;

			[XmlArray("AliasList"), XmlArrayItem("Alias")]
			public List<string> deviceIdAlias;

			public DeviceIDData() {}
	
			public void AddDeviceId(string deviceId)
			{
				if(deviceIdAlias == null)
				{
					this.deviceIdAlias = new List<string>();
				}
				
				// Keeps the first stored ID as the primary one, so a changed hardware ID does not
				// create a new identity. Alias entries never contain duplicates.
				if(string.IsNullOrEmpty(this.deviceId))
				{
					this.deviceId = deviceId;
				}
				else if(!this.deviceIdAlias.Contains(deviceId))
				{
					this.deviceIdAlias.Add(deviceId);
				}
			}

			public void GenerateDefaultData ()
			{
				deviceId = string.Empty;
				deviceIdAlias = new List<string> ();
			}
		}
		#endregion
		
		#region Variables
		private static string INVALID_DEVICE_ID = "cd9e459ea708a948d5c2f5a6ca8838cf";
		#endregion

		#region Variables
		private DeviceIDData deviceIdData;
		#endregion

		#region Properties
		/// <summary>
		/// Retrieves the current Device ID.
		/// </summary>
		/// <value>The device identifier.</value>
		public string DeviceId { get; private set; }

		/// <summary>
		/// Retrieves all the aliased Device IDs.
		/// </summary>
		/// <value>The alias.</value>
		public string Alias { get; private set; }

		/// <summary>
		/// Check whether the current device is using a valid device id.
		/// </summary>
		/// <value><c>true</c> is valid, <c>false</c> is invalid.</value>
		public bool IsValidDeviceId { get; private set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="NorneRel.Account.DeviceIDAlias"/> class.
		/// </summary>
		public DeviceIDAlias (ILocalStorage localStorage)
		{
			// All data is kept in one store entry under the empty key, shared with SaveUserData
			// below.
			deviceIdData = localStorage.LoadUserData<DeviceIDData> (string.Empty, true);
                
			// Get Device Id
			DeviceId = GetDeviceId();
                
			// If It is a valid device id, add it to the list of ids and aliases if it is a new device
			if(IsValidDeviceId)
			{
				deviceIdData.AddDeviceId(DeviceId);
				// Replaced with the stored primary ID, so it can differ from the ID just read when
				// the device ID has changed.
				DeviceId = deviceIdData.deviceId;
				
				localStorage.SaveUserData(deviceIdData, string.Empty);
			}
			
			// Comma-separated list of every non-primary ID; empty when there are none.
			Alias = string.Join(",", deviceIdData.deviceIdAlias.ToArray());
		}

		private string GetDeviceId ()
		{
			string deviceId = AndroidNativeUtils.generateDeviceUniqueIdentifier (false);
			// Any other value counts as valid; no other check is made.
			IsValidDeviceId = (deviceId != INVALID_DEVICE_ID);

			// Reads from player prefs if it is an invalid id
			if (!IsValidDeviceId) {
				
				// Falls back to the last valid ID saved on this device, or keeps the invalid one
				// if none was ever saved.
				deviceId = PlayerPrefs.GetString ("UniqueDeviceId", deviceId);
			} // Write to player prefs if valid id
			else if (!PlayerPrefs.HasKey ("UniqueDeviceId")) {
				
				PlayerPrefs.SetString ("UniqueDeviceId", deviceId);
				PlayerPrefs.Save ();
			}

			return deviceId;
		}
		#endregion
	}
}
