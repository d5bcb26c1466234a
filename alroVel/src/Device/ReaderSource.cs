namespace alroVel.Device
{
    /// <summary>
    /// The kind of reader a value comes from; dravivioDevicePriorities ranks them per attribute.
    /// </summary>
    public enum ReaderSource
    {
        Simulator,
        PowerMeter_Pedal,
        PowerMeter_Crank,
        PowerMeter_RearHub,
        PowerMeter_general,
        PowerMeter_PowerCal,
        Ant_Torq_Freqence_reader,
        Trainer_FEC_TrainerTorqPage,
        Trainer_FEC_StationaryBikePage,
        Trainer_FEC_TrainerReader,
        Trainer_FEC_GeneralDataPage,
        FTMS,
        JetBlack,
        CadenceOnlySensor,
        SpeedOnlySensor,
        ComboSensor,
        Cyclus2,
        Kettler,
        HeartRateSensor,
        Cycleops_Indoor_HUB
    }
}
