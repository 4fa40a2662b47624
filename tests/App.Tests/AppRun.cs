using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace App.Tests
{
    /// <summary>
    /// The replacement server on a free local port with a fresh store, for one test class.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process m_server;

        public string Url { get; }

        // The server's store (SQLite); its uploaded files lie in Uploads/ beside it.
        public string Database { get; }

        public ServerFixture()
        {
            var lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            Url = "http://127.0.0.1:" + lPort + "/";
            Database = Path.Combine(AppRun.NewFolder(), "server.db");
            m_server = AppRun.Dotnet("stubs/Server", "MelviTec.Server.dll", "--urls " + Url.TrimEnd('/') + " --Database " + Database);
            m_server.Start();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var lClient = new TcpClient("127.0.0.1", lPort);
                    return;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
            throw new Exception("The server did not start");
        }

        public void Dispose()
        {
            m_server.Kill(true);
            m_server.Dispose();
        }
    }

    /// <summary>
    /// One start of the app in the host: the typed commands go in, the screens it prints come out.
    /// </summary>
    public static class AppRun
    {
        // Each command is typed; a step (When) is the test's own part, played once the screen shows its text.
        public static string Host(ServerFixture aServer, string aDataFolder, params object[] aCommands)
        {
            return Host(aServer, aDataFolder, false, aCommands);
        }

        // The same on a tablet (the host's --tablet) when aTablet is set.
        public static string Host(ServerFixture aServer, string aDataFolder, bool aTablet, params object[] aCommands)
        {
            using Process lHost = Dotnet("stubs/AndroidHost", "AndroidHost.dll", "--data " + aDataFolder + (aTablet ? " --tablet" : ""));
            lHost.StartInfo.Environment["ELMETOR_SERVER_URL"] = aServer.Url;
            lHost.StartInfo.RedirectStandardInput = true;
            lHost.Start();
            lHost.BeginErrorReadLine();
            var lScreens = new StringBuilder();
            foreach (object lCommand in aCommands)
            {
                if (lCommand is ValueTuple<string, Action> lStep)
                {
                    for (string lLine = ""; !lLine.Contains(lStep.Item1); lScreens.Append(lLine).Append('\n'))
                    {
                        // A screen that never shows the text ends the run there.
                        Task<string> lRead = lHost.StandardOutput.ReadLineAsync();
                        if (!lRead.Wait(60000) || lRead.Result == null)
                        {
                            lHost.Kill(true);
                            return lScreens.ToString();
                        }
                        lLine = lRead.Result;
                    }
                    lStep.Item2();
                }
                else
                {
                    lHost.StandardInput.WriteLine(lCommand);
                }
            }
            lHost.StandardInput.WriteLine("quit");
            lScreens.Append(lHost.StandardOutput.ReadToEnd());
            lHost.WaitForExit();
            return lScreens.ToString();
        }

        // A step of the test's own between typed commands, e.g. a shown page's form sent as its browser sends it.
        public static object When(string aShown, Action aStep)
        {
            return (aShown, aStep);
        }

        // A seeded user's typed login (password <user>-pass), closing the unread-message pop-up, then the given commands.
        public static string[] Login(string aUser, params string[] aThen)
        {
            return new[] { "type loginForm_ETUsername " + aUser, "type loginForm_ETPassword " + aUser + "-pass", "tap loginForm_BtnLogin", "wait 3", "tap okBtn" }.Concat(aThen).ToArray();
        }

        public static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("elmetor-").FullName;
        }

        // A program of the solution, from its build output beside this test's (same configuration).
        internal static Process Dotnet(string aProject, string aAssembly, string aArguments)
        {
            var lOwnOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string lConfiguration = lOwnOutput.Parent.Name;
            string lRoot = lOwnOutput.Parent.Parent.Parent.Parent.Parent.FullName;
            string lProgram = Path.Combine(lRoot, aProject, "bin", lConfiguration, lOwnOutput.Name, aAssembly);
            var lProcess = new Process();
            lProcess.StartInfo = new ProcessStartInfo("dotnet", "\"" + lProgram + "\" " + aArguments)
            {
                WorkingDirectory = Path.GetDirectoryName(lProgram),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            lProcess.ErrorDataReceived += (s, e) => { };
            return lProcess;
        }
    }
}
