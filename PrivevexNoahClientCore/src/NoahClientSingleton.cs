using System;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;


namespace Privevex.Noah.ClientCore
	{
	/// <summary>
	/// Summary description for NoahClientSingleton.
	/// </summary>
	public class NoahClientSingleton
		{
		private static object locker = new object( );

		private ClientRoot m_Root = null;

		/// <summary>
		/// Volatile so that a fully constructed instance is visible to readers that skip the lock.
		/// </summary>
		private static volatile NoahClientSingleton instance;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private NoahClientSingleton() { }

		/// <summary>
		/// Singleton Pattern :
		/// Two step verification for thread safety (i.e. DCL --> Double Check Locking)
		/// </summary>
		public static NoahClientSingleton Instance
			{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
				{
				if (instance == null)
					{
					lock (locker)
						{
						if (instance == null)
							instance = new NoahClientSingleton();
						}
					}
				return instance;
				}
			}

		/// <summary>
		/// Get an existing instance of ClientRoot or create a new one.
		/// The execution is serialized to avoid concurrent creation
		/// of multiple instances.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ClientRoot GetClientRoot( NoahClient nc )
			{
			lock (locker)
				{
				if (m_Root == null)
					{
					m_Root = new ClientRoot(nc);
					Global.g_Root = m_Root;
					m_Root.LoadModules(0);
					}
				return m_Root;
				}
			}
		}
	}
