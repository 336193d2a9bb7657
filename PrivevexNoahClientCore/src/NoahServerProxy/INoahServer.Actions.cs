using System;
using System.Collections.ObjectModel;
using Privevex.Noah.ClientIF;

namespace NoahServerProxy
{
    /// <summary>
    /// Sessions, actions, unbound actions, their archives and the HIPAA log. A call on an action
    /// that does not exist throws NoahException(ActionNotExist).
    /// </summary>
    public partial interface INoahServer
    {
        /// <summary>
        /// Creates a session of the patient, dated CreateDate.
        /// </summary>
        NoahDataObjects.Session AddSession(int PatientID, DateTime CreateDate);

        /// <summary>
        /// Stores a new action with its data blocks and returns it as stored, without the blocks.
        /// A CreateDate left at its default becomes the time of the call.
        /// </summary>
        NoahDataObjects.Action AddAction(NoahDataObjects.Action action);

        /// <summary>
        /// The action without its data blocks; ActionData tells which blocks the server holds.
        /// </summary>
        NoahDataObjects.Action GetAction(int Id);

        byte[] GetActionData(int Id, NoahDataObjects.DataFormat fmt);

        /// <summary>
        /// Saves the action; a data block or reference list left null keeps the stored one, as do
        /// both blocks with UpdateMetaInfoOnly. A change archives the previous state.
        /// </summary>
        NoahDataObjects.Action SaveAction(NoahDataObjects.Action action);

        /// <summary>
        /// Deletes the action and its archive.
        /// </summary>
        void PurgeAction(int Id);

        /// <summary>
        /// The previous states of the action, with their data blocks, oldest first.
        /// </summary>
        ReadOnlyCollection<NoahDataObjects.Action> GetArchivedActions(int Id);

        int AddUnBoundAction(NoahDataObjects.UnBoundAction action);

        /// <summary>
        /// Every unbound action, without the data blocks.
        /// </summary>
        NoahDataObjects.UnBoundAction[] GetUnBoundActions();

        /// <summary>
        /// Saves the unbound action as given; a change archives the previous state and is
        /// notified as EventType.
        /// </summary>
        void SaveUnBoundAction(NoahDataObjects.UnBoundAction action, NCEventType EventType);

        /// <summary>
        /// Deletes the unbound action and its archive when its data type code is DataTypeCode;
        /// true when it did.
        /// </summary>
        bool PurgeUnBoundAction(int Id, short DataTypeCode);

        void HIPAALogEnable(bool Enable);

        bool HIPAALogEnabled();

        void HIPAALogAddRec(NoahDataObjects.HIPAALogRec rec);

        /// <summary>
        /// One page of the records between StartDT and StopDT. ObjNextRec is null for the first
        /// page and is handed back to get the next one; it comes back null after the last page.
        /// </summary>
        NoahDataObjects.HIPAALogRec[] HIPAALogRetrieveRecs(ref object ObjNextRec, DateTime StartDT, DateTime StopDT);
    }
}
