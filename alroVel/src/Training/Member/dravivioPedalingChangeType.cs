namespace alroVel.Training.Member
{
    /// <summary>
    /// Contains possible values of  TrainingMember: pedaling change type (being free wheeling, resuming pedalling, stopping training )
    /// </summary>
    public enum dravivioPedalingChangeType
    {
        /// <summary>
        /// The pedal check is NOOP state
        /// </summary>
        None,
        /// <summary>
        /// Pedalling change , rider stopped pedalling
        /// </summary>
        AutoPause,
        /// <summary>
        /// Pedalling change, rider restarted pedalling
        /// </summary>
        AutoResume,
        /// <summary>
        /// Pedalling change; no pedalling for a long time
        /// </summary>
        AutoStop
    }
}
