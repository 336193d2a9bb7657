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

        private static void CtrlCHandler(object sender, ConsoleCancelEventArgs args)
        {
        }

        private static int RunAsConsoleProgram(string[] args)
        {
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
                    // each constructor is tried with three arguments. The first throw leaves the
                    // loop through the catch.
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
                        mutexNoah = infos[i].Invoke(myobjs) as Mutex;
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

        private static bool IsNoahClientRunning()
        {
            return true;
        }

        private static void Cleanup()
        {
        }

        internal static void LogInfo(string s) {
        }

        internal static void LogError(string s) {
        }

        internal static void LogError(string s, Exception err) {
        }

        internal static void LoadConfigFile() {
        }

        /// <summary>
        /// 程序進入點
        /// </summary>
        static int Main(string[] args) {
            return Main2(args);
        }

        private static int Main2(string[] args) {
            return 0;
        }
    }
}
