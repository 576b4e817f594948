/*
 * Maps a channel number to fixed server and client port numbers. Channels 2, 3 and 4 each have
 * their own pair, and any other value, including 1, 0 or a negative, falls back to 51100 and
 * 51200.
 */
namespace XPlan.Net
{
    public static class NetCommon
    {

        public static int GetServerPort(int channel)
        {
            if (channel == 2) return 52100;
            else if (channel == 3) return 61100;
            else if (channel == 4) return 62100;
            else return 51100;
        }
        public static int GetClientPort(int channel)
        {
            if (channel == 2) return 52200;
            else if (channel == 3) return 61200;
            else if (channel == 4) return 62200;
            else return 51200;
        }


    }
}
