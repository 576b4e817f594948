/*
 * Shows the WPF wait cursor while at least one busy request is open. A static counter tracks
 * nested RequestBusy calls, and the cursor is restored only after a ReleaseBusy call for each of
 * them.
 */
using System.Windows.Input;
namespace Framework
{
    public class CursorEx
    {
        private static int busyRequests = 0;

        public static void RequestBusy()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            busyRequests++;
        }

        public static void ReleaseBusy()
        {
            busyRequests--;

            if (busyRequests < 0)
                busyRequests = 0;

            if (busyRequests <= 0)
                Mouse.OverrideCursor = null;
        }

        public static bool IsBusy
        {
            get { return busyRequests > 0; }
        }
    }
}
