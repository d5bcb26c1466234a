/*
 * A device identifier holding a single string, IDValue, which XML serialization writes as an
 * element. XmlInclude lets the serializer read and write the listed derived ID types through
 * base-class references. Matching goes through IsEquivalentTo: the same reference, or equal
 * IDValue strings. ContainsID defaults to that match and is virtual so derived IDs can widen it.
 */
using System;
using System.Xml.Serialization;

using alroVel.Device.BlueGiga;
using alroVel.Device.ANT;


namespace alroVel.Device
{
    //////////////////////////////////////////////////////////////////////////////////////////
    // basic grup  ID
    //////////////////////////////////////////////////////////////////////////////////////////
    [XmlInclude(typeof(dravivioDeviceAntID))]
    [XmlInclude(typeof(dravivioDeviceAntDualID))]
    [XmlInclude(typeof(dravivioDeviceBlueGigaID))]
    public class dravivioDeviceID
    {
        protected String sDevID;
        //////////////////////////////////////////////////////////////////////////////////////////
        // constructor
        //////////////////////////////////////////////////////////////////////////////////////////
        public dravivioDeviceID() { }
        //////////////////////////////////////////////////////////////////////////////////////////
        // constructor
        //////////////////////////////////////////////////////////////////////////////////////////
        public dravivioDeviceID(String idValue)
        {
            // Goes through the virtual property, so a derived override of IDValue also applies
            // during construction.
            IDValue = idValue;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        // Test if set DeviceID conteins the device ID singleID.
        //////////////////////////////////////////////////////////////////////////////////////////
        public virtual bool ContainsID(dravivioDeviceID singleID) => this.IsEquivalentTo(singleID);

        [XmlElement]
        //////////////////////////////////////////////////////////////////////////////////////////
        // get device ID value
        //////////////////////////////////////////////////////////////////////////////////////////
        public virtual String IDValue
        {
            get { return this.sDevID; }
            set { this.sDevID = value; }
        }

        /// <summary>
        /// Returns IDValue, which is null for an ID built with the parameterless constructor and
        /// never assigned.
        /// </summary>
        public override string ToString() => IDValue;
    }

    public static class dravivioDeviceIDExtensions
    {
        /// <summary>
        /// The == here is reference equality, which covers two nulls or the same instance.
        /// Otherwise the IDValue strings are compared ordinally, so "ab" and "AB" do not match.
        /// </summary>
        public static bool IsEquivalentTo(this dravivioDeviceID a, dravivioDeviceID b)
        {
            if (a == b)
                return true;
            if (b == null)
                return false;
            return a.IDValue == b.IDValue;
        }
    }
}
