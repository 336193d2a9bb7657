namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// Builds a client object from a server data object (GoList, GoList2).
    /// </summary>
    internal interface IFactory
    {
        void Initialize(object o);
    }

    /// <summary>
    /// A member of a chain that a Notification is offered to, until one handles it.
    /// </summary>
    internal interface IChainOfResponsibility
    {
        bool HandleRequest(Notification nt);
    }
}
