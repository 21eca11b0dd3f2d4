/*
 * Provides what is sent to the meter: slave mode is started with a text line, and the other
 * commands are single bytes taken from the Command values.
 */
namespace Valmebex.Meters.PrimeFlo
{
    public static class PrimeFloCommands
    {
        public enum Command : byte
        {
            FLUXV3 = 0x00,
            ReceiveStoredData = 0x8D,//0x8D - Receive Stored Data (141)  
            ClearStoredData = 0xC7,//0xC7 -  Clear Stored Data  (199)
            EndSlaveMode = 0x64//0x64 - End Slave Mode (100) 
        }

        public static string StartSlaveMode()
        {            
            // Enum ToString gives the member name, not its zero value, so this returns
            // "FLUXV3\r\n".
            return string.Format("{0}\r\n", Command.FLUXV3.ToString());
        }       

        public static byte EndSlaveMode()
        {
            return (byte)Command.EndSlaveMode;
        }

        public static byte ReceiveStoredData()
        {
            return (byte)Command.ReceiveStoredData;
        }

        public static byte ClearStoredData()
        {
            return (byte)Command.ClearStoredData;
        }
    }
}
