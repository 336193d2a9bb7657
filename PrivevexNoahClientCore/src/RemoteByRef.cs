using System;
using Privevex.Noah.ClientIF;
namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// This type is designed for subtypes of which 
    /// the reference of the instance can be copied
    /// and distributed over clients.
    /// It is threadsafe.
    /// </summary>
    public class RemoteByRef : MarshalByRefObject
    {
    }
}
