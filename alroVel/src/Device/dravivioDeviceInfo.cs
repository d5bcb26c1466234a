/*
 * Serializable description of a device: its ID, user-defined name, supported attributes, and
 * whether it acts as a trainer or a remote control. XmlInclude lists the concrete info types so
 * that collections typed as this base class can be written and read back. DeviceID is write-once.
 * RepresentedTrainerInfo, IsTrainer and ConnectionInterface are XmlIgnore, so trainer information
 * is not part of the serialized data and must be assigned again after loading.
 */
using System;
using System.Xml.Serialization;
using alroVel.Device.ANT;
using alroVel.Device.BlueGiga;
using alroVel.Device.COM;
using alroVel.Device.COM.KETTLER;
using alroVel.Device.IP;
using alroVel.Device.IP.Cyclus2;
using alroVel.Device.Mock;
using alroVel.Device.Trainer;
using alroVel.Device.WinBle;

namespace alroVel.Device
{
    [XmlInclude(typeof(WinBleDeviceInfo))]
    [XmlInclude(typeof(dravivioDeviceWinBleInfo))]
    [XmlInclude(typeof(dravivioDeviceAntInfo))]
    [XmlInclude(typeof(dravivioDeviceMockInfo))]
    [XmlInclude(typeof(dravivioDeviceComInfo))]
    [XmlInclude(typeof(dravivioDeviceComInfoKettler))]
    [XmlInclude(typeof(dravivioDeviceInfoBlueGiga))]
    [XmlInclude(typeof(dravivioDeviceIPInfo))]
    [XmlInclude(typeof(dravivioDeviceInfoCyclus2))]

    public abstract class dravivioDeviceInfo
    {
        public delegate void dravivioDeviceInfoAction(dravivioDeviceInfo deviceInfo);

        /// <summary>
        /// Backing field for DeviceID, which refuses to overwrite a non-null value.
        /// </summary>
        protected dravivioDeviceID id;

        protected dravivioTrainerType representedTrainerInfo = null;

        [XmlElement]
        public string UserDefinedName { get; set; }

        /// <summary>
        /// Getter-only notifying collection. AddSupportedAttribute adds only attributes not already
        /// present, so each attribute appears once.
        /// </summary>
        public dravivioCollectionNotificator<dravivioAttribute> SupportedAttributes { get; } = new dravivioCollectionNotificator<dravivioAttribute>();

        [XmlIgnore]
        public virtual dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.Unspecified;

        [XmlIgnore]
        public bool IsTrainer => RepresentedTrainerInfo != null;

        public bool IsRemoteControl { get; set; }

        [XmlIgnore]
        public virtual String Name
        {
            get
            {
                if (!String.IsNullOrEmpty(UserDefinedName))
                    return UserDefinedName;
                return ToString();
            }
        }

        [XmlIgnore]
        public dravivioTrainerType RepresentedTrainerInfo
        {
            get { return representedTrainerInfo; }
            set { representedTrainerInfo = value; }
        }

        // for fixed ID manages
        public dravivioDeviceID DeviceID
        {
            get { return id; }
            set
            {
                if (id != null)
                {
                    throw new InvalidOperationException("cannot rewrite device ID");
                }
                id = value;
            }
        }

        protected dravivioDeviceInfo() { }

        public void AddSupportedAttribute(dravivioAttribute attr)
        {
            SupportedAttributes.AddIfNotContains(attr);
        }
        public void AddSupportedAttributes(params dravivioAttribute[] attrs)
        {
            foreach (var attr in attrs)
                AddSupportedAttribute(attr);
        }

        /// <summary>
        /// Uses the ID string, so DeviceID must be set first. The protocol is the enum name of
        /// ConnectionInterface, which is Unspecified unless a derived type overrides it.
        /// </summary>
        public virtual string GetActivityStatisticID() => id.IDValue;
        public virtual string GetActivityStatisticProtocol() => ConnectionInterface.ToString();
    }
}
