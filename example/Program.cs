using System;
using System.IO;

namespace HNBridge
{
    /// <summary>
    /// Does the script side's part: creates the bridge and calls its commands by name and typed
    /// text, as a script would.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var bridge = new HspDotNetBridge();
            bridge.LoadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.dll"));
            bridge.CreateClassObject("", "Sample.Sample008", "", "");
            bridge.CreateInstance("double://1.5", "int://42", "float://2.25", "string://hello");
            bridge.InvokeMethod("GetText");
            Console.WriteLine(bridge.GetHDNStatus());
            Console.WriteLine(bridge.GetLastReturnValue());

            bridge.CreateClassObject("", "Sample.Sample007", "", "");
            bridge.CreateInstance();
            bridge.InvokeMethod("ExceptionTest");
            Console.WriteLine(bridge.GetHDNStatus());
            Console.WriteLine(bridge.GetLastException().Split('\n')[0].TrimEnd());
        }
    }
}
