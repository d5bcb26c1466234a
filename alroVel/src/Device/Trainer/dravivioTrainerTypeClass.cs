/*
 * Defines the trainer kinds as fixed instances that other code uses as table keys; each holds only
 * a Name string equal to its field name.
 */
namespace alroVel.Device.Trainer
{
    /// <summary>
    /// The kinds of trainer, compared by reference: the static instances are the ones the library
    /// knows, any other is a kind it does not drive.
    /// </summary>
    public class dravivioTrainerTypeClass
    {
        /// <summary>
        /// WinBleDeviceManager's trainerHints is keyed on these very objects. The class overrides
        /// neither Equals nor GetHashCode, so a lookup matches the object itself, never its Name.
        /// </summary>
        public static readonly dravivioTrainerTypeClass BKOOL_SMART = new dravivioTrainerTypeClass("BKOOL_SMART");
        public static readonly dravivioTrainerTypeClass JETBLACK_SMART = new dravivioTrainerTypeClass("JETBLACK_SMART");
        public static readonly dravivioTrainerTypeClass ELITE_POWER1 = new dravivioTrainerTypeClass("ELITE_POWER1");
        public static readonly dravivioTrainerTypeClass ELITE_SMART1 = new dravivioTrainerTypeClass("ELITE_SMART1");
        public static readonly dravivioTrainerTypeClass CYCLEOPS_POWERBEAM = new dravivioTrainerTypeClass("CYCLEOPS_POWERBEAM");
        public static readonly dravivioTrainerTypeClass CYCLEOPS_HAMMERMAGNUS = new dravivioTrainerTypeClass("CYCLEOPS_HAMMERMAGNUS");
        public static readonly dravivioTrainerTypeClass CYCLEOPS_PHANTOM5 = new dravivioTrainerTypeClass("CYCLEOPS_PHANTOM5");
        public static readonly dravivioTrainerTypeClass SRM_TRAINER = new dravivioTrainerTypeClass("SRM_TRAINER");
        public static readonly dravivioTrainerTypeClass WAHOO_SMART1 = new dravivioTrainerTypeClass("WAHOO_SMART1");
        public static readonly dravivioTrainerTypeClass TACX_SMART1 = new dravivioTrainerTypeClass("TACX_SMART1");
        public static readonly dravivioTrainerTypeClass KINETIC_INRIDE = new dravivioTrainerTypeClass("KINETIC_INRIDE");
        public static readonly dravivioTrainerTypeClass KINETIC_SMART = new dravivioTrainerTypeClass("KINETIC_SMART");
        public static readonly dravivioTrainerTypeClass KETTLER_BLE = new dravivioTrainerTypeClass("KETTLER_BLE");
        public static readonly dravivioTrainerTypeClass FTMS_SMART = new dravivioTrainerTypeClass("FTMS_SMART");
        public static readonly dravivioTrainerTypeClass TECHNOGYM = new dravivioTrainerTypeClass("TECHNOGYM");
        public static readonly dravivioTrainerTypeClass CLASSIC_GENERAL = new dravivioTrainerTypeClass("CLASSIC_GENERAL");
        public static readonly dravivioTrainerTypeClass POWERMETER_GENERAL = new dravivioTrainerTypeClass("POWERMETER_GENERAL");

        /// <summary>
        /// The constructor is public, but a new instance is a new key. Example: new
        /// dravivioTrainerTypeClass("FTMS_SMART") differs from FTMS_SMART and finds no entry in
        /// trainerHints.
        /// </summary>
        public dravivioTrainerTypeClass(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A label only; no equality check reads it.
        /// </summary>
        public string Name { get; }
    }
}
