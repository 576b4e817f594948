/*
 * Declares handler signatures for pairing request and pairing commit events.
 */
namespace XPlan
{
    public delegate void PairingRequestEventHandler(object sender, PairingRequestEventArgs e);
    public delegate void PairingCommitEventHandler(object sender, PairingCommitEventArgs e);
}
