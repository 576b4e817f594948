namespace XPlan
{
    /// <summary>
    /// Each handler takes the sender and a dedicated args type.
    /// </summary>
    public delegate void PairingRequestEventHandler(object sender, PairingRequestEventArgs e);
    public delegate void PairingCommitEventHandler(object sender, PairingCommitEventArgs e);
    public delegate void NewFilterEventHandler(object sender, NewFilterEventArgs e);
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
