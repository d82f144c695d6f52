/*
 * Working replacement for the single-instance helper that App.cs calls. The first process of a
 * user holds a named mutex and listens on a named pipe; a later launch sends its command-line
 * arguments there and is told that it is not the first. The first process hands the arguments to
 * the application's SignalExternalCommandLineArgs on the application's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static CancellationTokenSource listening;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + Environment.UserName;
            bool firstInstance;
            singleInstanceMutex = new Mutex(true, name, out firstInstance);
            if (firstInstance)
            {
                listening = new CancellationTokenSource();
                CancellationToken token = listening.Token;
                Task.Run(() => Listen(name, token));
            }
            else
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
                SignalFirstInstance(name, Environment.GetCommandLineArgs());
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (listening != null)
            {
                listening.Cancel();
                listening = null;
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static async Task Listen(string pipeName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                List<string> args = new List<string>();
                // Arguments from a later launch come over a named pipe, one per line, instead of
                // through the .NET Remoting IPC channel the public helper registers. Each
                // connection is read to its end, and then a new pipe server is opened for the next
                // launch.
                using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    try
                    {
                        await server.WaitForConnectionAsync(token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    StreamReader reader = new StreamReader(server);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        args.Add(line);
                }

                Application application = Application.Current;
                if (application != null)
                    _ = application.Dispatcher.BeginInvoke(new Func<IList<string>, bool>(((TApplication)application).SignalExternalCommandLineArgs), args);
            }
        }

        private static void SignalFirstInstance(string pipeName, IList<string> args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(1000);
                    StreamWriter writer = new StreamWriter(client);
                    foreach (string arg in args)
                        writer.WriteLine(arg);
                    writer.Flush();
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }
    }
}
