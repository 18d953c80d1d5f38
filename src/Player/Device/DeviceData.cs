/*
 * Holds device details for a player: type, model, OS, UTC offset in hours, and location. For the
 * own player, ArrangeData fills type, model and OS from the running device. Deserialize takes
 * every field from a dictionary, and Serialize writes nothing.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;

namespace Player.Device
{
    public class DeviceData : BaseData
    {
        public DeviceData(PlayerData playerData)
        {
            TimeSpan utcOffsetTime = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // Only whole hours are kept: a +05:30 zone gives 5, and -03:30 gives -3.
            deviceTimeOffset = utcOffsetTime.Hours;
            this.playerData = playerData;
            version = 100;
        }

        public string deviceId { get; private set; }

        public string deviceType { get; private set; }

        public string deviceModel { get; private set; }

        public string deviceOs { get; private set; }

        public int deviceTimeOffset { get; private set; }

        float _deviceLatitude;

        float _deviceLongitude;

        public float deviceLatitude
        {
            get
            {
                return _deviceLatitude;
            }
            set
            {
                _deviceLatitude = value;
            }
        }

        public float deviceLongitude
        {
            get
            {
                return _deviceLongitude;
            }
            set
            {
                _deviceLongitude = value;
            }
        }

        public override void ArrangeData()
        {
            // Only the own player's record is overwritten from the local device; others keep their
            // deserialized values.
            if (playerData.isMine)
            {
                deviceType = UnityEngine.Application.platform.ToString();
                deviceModel = UnityEngine.SystemInfo.deviceModel;
                deviceOs = UnityEngine.SystemInfo.operatingSystem;
            }
        }

        public override void ResetGamePlayData()
        {
        }

        public override Dictionary<string, object> Serialize()
        {
            // Returns an empty dictionary, so none of these fields are saved through this path.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            return dic;
        }

        public override void Deserialize(Dictionary<string, object> Devices)
        {
            if (Devices != null)
            {
                // If a read throws KeyNotFoundException, the reads after it are skipped, while
                // earlier fields keep their new values.
                try
                {
                    deviceType = Devices.GetString<string, object>("deviceType");
                    deviceModel = Devices.GetString<string, object>("deviceModel");
                    deviceOs = Devices.GetString<string, object>("deviceOS");
                    deviceTimeOffset = Devices.GetInt<string, object>("deviceUTCOffset");

                    // deviceLoc is expected as a list with latitude at index 0 and longitude at
                    // index 1.
                    List<object> location = Devices.GetObject<string, object>("deviceLoc") as List<object>;
                    deviceLatitude = Convert.ToSingle(location[0]);
                    deviceLongitude = Convert.ToSingle(location[1]);
                }
                catch (KeyNotFoundException)
                {
                }
            }
        }
    }
}
