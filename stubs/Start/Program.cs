// Stand-in for Android starting the game on a phone: the program that the README's start command runs.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Android.OS;

namespace Start
{
    internal static class Program
    {
        /// <summary>
        /// The servers keep their state in the folder named by the first argument, by default a
        /// folder of their own beside the game's local state.
        /// </summary>
        private static void Main(string[] args)
        {
            Looper.PrepareMainLooper();
            var folder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MatchWords.Servers");
            MatchWords.Client.GameClient.ServerAddress = GameServer.GameServerHost.Start(folder);
            System.Diagnostics.Trace.Listeners.Add(new LogToTrace());
            NorreTo.Diagnostics.Trace.MessageWritten += System.Console.WriteLine;

            var launcher = new Launcher();
            launcher.Launch(Assembly.Load("MatchWords"));
            Looper.Loop();
            launcher.Destroy();
        }

        /// <summary>
        /// Hands the device's log (Android.Util.Log, which writes with its tag as the category) to
        /// the game's trace; other trace output, such as the game's own, is left alone.
        /// </summary>
        private sealed class LogToTrace : TraceListener
        {
            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
            }

            public override void WriteLine(string message, string category)
            {
                NorreTo.Diagnostics.Trace.Write(category + ": " + message);
            }
        }
    }
}
