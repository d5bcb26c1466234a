/*
 * Builds a machine fingerprint from WMI data: CPU, BIOS and baseboard identifiers are joined into
 * one labelled text, hashed with dravivioSaveCheckValidator.GetSaveHash, and given a fixed suffix.
 * The result is cached in a static field and logged on first computation. WMI failures turn into
 * empty parts instead of exceptions, so a fingerprint is still produced.
 */
using System.Management;
using System;
using System.Security.Cryptography;
using alroVel.IO;

namespace alroVel.Device
{
    public static class dravivioHwFingerPrint
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        public static string MachineName()
            => Environment.MachineName;

        /// <summary>
        /// Cache for the fingerprint; an empty string means it has not been computed yet.
        /// </summary>
        private static string _fingerPrint = string.Empty;
        public static string FingerPrint()
        {
            if (string.IsNullOrEmpty(_fingerPrint))
            {
                // The labels, their order and each part's property list all feed the hash, so
                // changing any of them changes the fingerprint on every machine.
                _fingerPrint = dravivioSaveCheckValidator.GetSaveHash("CPU >> " + CpuId() + "\nBIOS >> " + BiosId() + "\nBASE >> " + BaseId()) + "_VTWIN";
                log.Info("FingerPrint " + _fingerPrint);
            }
            return _fingerPrint;
        }

        private static ManagementObjectCollection ClassObjects(string wmiClass)
        {
            // Any exception is logged as a warning and turned into null, which Identifier treats
            // as no data.
            try
            {
                ManagementClass mc = new ManagementClass(wmiClass);
                return mc.GetInstances();
            }
            catch (Exception ex)
            {
                log.Warn("Cannot get ManagementClass wmiClass=" + wmiClass, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the first non-empty value of the property across the instances, or "" when there
        /// is none. An exception on one object, such as a missing property or a null Value, is
        /// swallowed and the next instance is tried.
        /// </summary>
        private static string Identifier(ManagementObjectCollection moc, string wmiProperty)
        {
            var result = "";
            if (moc == null)
                return result;
            try
            {
                foreach (ManagementObject mo in moc)
                {
                    try
                    {
                        result = mo.Properties[wmiProperty].Value.ToString();
                        if (result != "")
                            break;
                    }
                    catch { }
                }
            }
            catch { }
            return result;
        }

        private static string CpuId()
        {
            // Fallback chain: UniqueId, then ProcessorId, and otherwise Name (or Manufacturer when
            // Name is empty) with MaxClockSpeed appended. Example: no UniqueId or ProcessorId,
            // Name "X" and speed "3000" give "X3000".
            var moc = ClassObjects("Win32_Processor");
            var result = Identifier(moc, "UniqueId");
            if (result != "") return result;
            result = Identifier(moc, "ProcessorId");
            if (result != "") return result;
            result = Identifier(moc, "Name");
            if (result == "")
                result = Identifier(moc, "Manufacturer");
            result += Identifier(moc, "MaxClockSpeed");
            return result;
        }

        private static string BiosId()
        {
            var mocObj = ClassObjects("Win32_BIOS");
            // Six BIOS properties are concatenated without separators; a missing property
            // contributes an empty string.
            return Identifier(mocObj, "Manufacturer") + Identifier(mocObj, "SMBIOSBIOSVersion")
                + Identifier(mocObj, "IdentificationCode") + Identifier(mocObj, "SerialNumber")
                + Identifier(mocObj, "ReleaseDate") + Identifier(mocObj, "Version");
        }

        private static string BaseId()
        {
            var mocObj = ClassObjects("Win32_BaseBoard");
            // Four baseboard properties are concatenated in the same way as the BIOS part.
            return Identifier(mocObj, "Model") + Identifier(mocObj, "Manufacturer") + Identifier(mocObj, "Name") + Identifier(mocObj, "SerialNumber");

        }
    }
}
