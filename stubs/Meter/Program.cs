/*
 * Device stand-in for the ultrasonic flow meter. It plays the meter on standard input/output, which
 * meter.sh joins to a pseudo-terminal named COM<n>. It answers the driver's commands: the
 * "FLUXV3" line and byte 0x64 (end slave mode) with READY, byte 0x8D with the lines of the
 * stored-data file given as its argument (UTF-8, sent as Latin-1 bytes) and END OF TRANSMISSION, and byte 0xC7 by emptying that
 * file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

class Program
{
    static Stream output = Console.OpenStandardOutput();

    static void Send(string line)
    {
        byte[] bytes = Encoding.Latin1.GetBytes(line + "\r\n");
        output.Write(bytes, 0, bytes.Length);
        output.Flush();
        // A 9600-baud line with 8E2 framing carries about 800 characters a second.
        Thread.Sleep(20 + bytes.Length * 1000 / 800);
    }

    static void Main(string[] args)
    {
        string dataFile = args[0];
        Stream input = Console.OpenStandardInput();
        string line = "";
        int b;
        while ((b = input.ReadByte()) >= 0)
        {
            switch (b)
            {
                case 0x8D:
                    foreach (string stored in File.ReadAllLines(dataFile))
                    {
                        Send(stored);
                    }
                    Send("END OF TRANSMISSION");
                    break;
                case 0xC7:
                    File.WriteAllText(dataFile, "");
                    break;
                case 0x64:
                    Send("READY");
                    break;
                default:
                    line += (char)b;
                    if (line.EndsWith("\r\n"))
                    {
                        if (line.Trim() == "FLUXV3")
                        {
                            Send("READY");
                        }
                        line = "";
                    }
                    break;
            }
        }
    }
}
