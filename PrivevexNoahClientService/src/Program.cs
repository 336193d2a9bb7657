using System;
using System.Configuration.Install;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Security.Principal;
using log4net;
using log4net.Config;
using System.IO;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientService
{
    static class Program
    {
        /// <summary>
        /// The "Global\" prefix puts the mutex in the system-wide namespace, so every session sees
        /// the same object.
        /// </summary>
        static string NoahClientMutexName = "Global\\NoahClientMutex"/*tp:MarkFor(Translate, Ignore)*/;
        static bool Locked = false;
        static Mutex mutex = null;
        /// <summary>
        /// The switch that runs the service as a console program.
        /// </summary>
        const string ConsoleSwitch = "/console";
        /// <summary>
        /// Set by Ctrl+C or a termination signal; the console program then stops.
        /// </summary>
        static ManualResetEvent StopEvent = new ManualResetEvent(false);

        private static void CtrlCHandler(object sender, ConsoleCancelEventArgs args)
        {
            LogInfo("Program::CtrlCHandler(), stopping");
            args.Cancel = true;
            StopEvent.Set();
        }

        /// <summary>
        /// Sets StopEvent on SIGINT or SIGTERM; Mono delivers them with or without a terminal.
        /// </summary>
        private static void WaitForSignal()
        {
            Mono.Unix.UnixSignal[] signals = {
                new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGINT),
                new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGTERM) };
            int i = Mono.Unix.UnixSignal.WaitAny(signals);
            LogInfo("Program::WaitForSignal(), " + signals[i].Signum + ", stopping");
            StopEvent.Set();
        }

        private static int RunAsConsoleProgram(string[] args)
        {
            LoadConfigFile();
            Console.CancelKeyPress += CtrlCHandler;
            if (Type.GetType("Mono.Runtime") != null)
                new Thread(WaitForSignal) { IsBackground = true }.Start();

            ClientApp nc = new ClientApp();
            INoahClient clientCore;
            int InstanceID;
            if (!nc.Start(args, out clientCore, out InstanceID))
            {
                LogError("Program::RunAsConsoleProgram(), NoahClient did not start");
                return 1;
            }
            LogInfo("Program::RunAsConsoleProgram(), running, thread=" + Thread.CurrentThread.ManagedThreadId);
            StopEvent.WaitOne();
            nc.Stop();
            LogInfo("Program::RunAsConsoleProgram(), stopped");
            return 0;
        }

        /// <summary>
        /// 建立與工作階段無關的新 Mutex
        /// </summary>
        /// <param name="InitialOwned">True to give the calling thread initial ownership of the mutex; otherwise, false.</param>
        /// <param name="MutexName">
        /// 識別執行緒共用的跨工作階段 named Mutex 物件的名稱;如果未指定此參數或值為 Null, 則會建立未命名的區域性 Mutex。
        /// 如果 name 開頭為字首 "Global\"，則 mutex 會在系統全域命名空間中; 
        /// 如果開頭為字首 "Local\"，則 mutex 位於使用者工作階段的本機命名空間中。在未專門指定字首的情況下，mutex 會放在目前工作階段的本機命名空間中。
        /// </param>
        /// <param name="CreatedNew">一律傳回 false。</param>
        /// <returns>建立的 Mutex 物件, 失敗時為 null</returns>
        public static System.Threading.Mutex MutexSessionIndepend(bool InitialOwned, string MutexName, out bool CreatedNew)
        {
            Mutex mutexNoah = null;
            try
            {
                ConstructorInfo[] infos;
                Type t_Mutex, t_PermDemanded;
                t_Mutex = typeof(System.Threading.Mutex);
                // The non-public constructors of Mutex are reached by reflection to create the
                // mutex.
                infos = t_Mutex.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
                for (int i = 0; i < infos.Length; i++)
                {
                    // The test is on the array length, not on each constructor. When it is three,
                    // each constructor is tried with three arguments; one that rejects them is
                    // logged and the next is tried.
                    if (infos.Length == 3)
                    {
                        // The type is looked up by its strong name. If it resolves, an
                        // unrestricted file permission is asserted; otherwise only write access to
                        // C:\ is asserted.
                        t_PermDemanded = Type.GetType("System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                        if (t_PermDemanded != null)
                            new FileIOPermission(PermissionState.Unrestricted).Assert();
                        else
                            new FileIOPermission(FileIOPermissionAccess.Write, @"C:\").Assert();

                        object[] myobjs = new object[3];
                        // Only the name is passed; InitialOwned does not reach the constructor.
                        myobjs[0] = null;
                        myobjs[1] = MutexName;
                        myobjs[2] = null;
                        try
                        {
                            mutexNoah = infos[i].Invoke(myobjs) as Mutex;
                        }
                        catch (Exception ex)
                        {
                            LogError(string.Format("MutexSessionIndepend({0})", MutexName), ex);
                        }
                        if (mutexNoah != null)
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // On any failure, the error is logged and null is returned.
                LogError(string.Format("MutexSessionIndepend({0})", MutexName), ex);
            }

            CreatedNew = false;
            return mutexNoah;
        }

        /// <summary>
        /// Takes the named mutex; true when another holder has it. MutexSessionIndepend gives null
        /// where Mutex has no such constructor (Mono), and a plain named mutex is used then.
        /// </summary>
        private static bool IsNoahClientRunning()
        {
            bool created;
            mutex = MutexSessionIndepend(true, NoahClientMutexName, out created);
            if (mutex == null)
                mutex = new Mutex(false, NoahClientMutexName);
            try
            {
                Locked = mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                Locked = true;
            }
            return !Locked;
        }

        private static void Cleanup()
        {
            try
            {
                if (mutex != null)
                {
                    if (Locked)
                        mutex.ReleaseMutex();
                    mutex.Close();
                }
            }
            catch (Exception e)
            {
                LogError("Program::Cleanup()", e);
            }
            mutex = null;
            Locked = false;
        }

        internal static void LogInfo(string s) {
            LogManager.GetLogger("Privevex.Noah").Info(s);
        }

        internal static void LogError(string s) {
            LogManager.GetLogger("Privevex.Noah").Error(s);
        }

        internal static void LogError(string s, Exception err) {
            LogManager.GetLogger("Privevex.Noah").Error(s, err);
        }

        /// <summary>
        /// Configures log4net from the executable's config file, or to the console when that file
        /// has no log4net section.
        /// </summary>
        internal static void LoadConfigFile() {
            log4net.Repository.ILoggerRepository repo = LogManager.GetRepository(typeof(Program).Assembly);
            FileInfo config = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            if (config.Exists)
                XmlConfigurator.Configure(repo, config);
            if (!repo.Configured)
                BasicConfigurator.Configure(repo);
        }

        /// <summary>
        /// 程序進入點
        /// </summary>
        static int Main(string[] args) {
            return Main2(args);
        }

        /// <summary>
        /// Runs as a console program with the console switch, else as the NoahClient service
        /// (under mono-service). A second instance is refused.
        /// </summary>
        private static int Main2(string[] args) {
            bool console = Array.Exists(args, a => a.ToLower() == ConsoleSwitch);
            if (console)
                LoadConfigFile();
            try
            {
                if (IsNoahClientRunning())
                {
                    LogError("Program::Main2(), NoahClient is already running");
                    return 2;
                }
                if (console)
                    return RunAsConsoleProgram(Array.FindAll(args, a => a.ToLower() != ConsoleSwitch));
                ServiceBase.Run(new NCService());
                return 0;
            }
            catch (Exception e)
            {
                LogError("Program::Main2()", e);
                return 1;
            }
            finally
            {
                Cleanup();
            }
        }
    }
}
