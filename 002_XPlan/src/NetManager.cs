/*
 * Creates the network server, the router and the pairing UI manager together, passes the same
 * server instance to both of the others, and tears them down again.
 */
namespace XPlan
{
	public class NetManager
	{
		private NetRouter netRouter;
        private NetServer netServer;
        private PairingUIManager pairingUIManager;

        private bool isInitialized;

        public void Init()
		{
            netRouter = new NetRouter();
            netServer = new NetServer();
            pairingUIManager = new PairingUIManager();
            pairingUIManager.Init(netServer);
            netRouter.Init(netServer);
            isInitialized = true;
        }

        public bool IsInitialized()
        {
            return isInitialized;
        }
        public void Terminate()
		{
            // Init must have run first; the pairing UI manager is stopped before the router.
            isInitialized = false;
            pairingUIManager.Terminate();
            netRouter.Terminate();
            netRouter = null;
            netServer = null;
        }
	}
}
