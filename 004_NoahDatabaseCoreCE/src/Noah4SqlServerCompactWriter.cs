using System;
using System.Collections.Generic;
using NoahDatabaseCommon;
using NoahDataInterfaces;
using NoahSystemCS_SharedLib;
using System.Data.SqlServerCe;
using NoahDataInterfaces.Noah4.JSONDataInterface;

using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCE
{
    /// <summary>
    /// Writes migrated data into a SQL Server Compact database through the INoah4Writer interface.
    /// </summary>
    public class Noah4SqlServerCompactWriter : INoah4Writer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Noah4SqlServerCompactWriter()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteAndCompact()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateDatabase()
        {
        }

        SqlCeConnection _connection;

        SqlCeConnection Connection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        /// <summary>
        /// This field backs IdentityInsertOn and starts as false.
        /// </summary>
        bool _identityInsertOn = false;
        public bool IdentityInsertOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        /// <summary>
        /// A stack, so the table names pushed while identity insert is switched on come back off in
        /// reverse order.
        /// </summary>
        Stack<string> IdentityInsertTableNames;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetIdentityInsertOn(String tablename)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetIdentityInsertOff()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PrepareWriter()
        {
        }

        /// <summary>
        /// Part of the INoah4Writer contract, reporting whether the target database already holds
        /// data.
        /// </summary>
        public bool HasDatabaseAlreadyData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUser(UserMigrate user)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUserSetup(UserSetupMigrate usersetup)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutClient(Noah4Patient client)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutSession(SessionMigrate session)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutAction(ActionMigrate action)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutActionReference(ActionReferenceMigrate actionreference)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutClientSetup(ClientSetupMigrate clientsetup)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUnBoundAction(UnboundActionMigrate unboundaction)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUnBoundActionReference(UnBoundActionReferenceMigrate unboundactionreference)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PuteTonaPreferences(eTonaPreferencesMigrate etonapreference)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientNumbering(bool IsAutoNumbering)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsAutoPatientNumbering()
        {
            return true;
        }

        /// <summary>
        /// Takes the table and the identity column name separately from the seed value, so one
        /// routine can serve any table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReseedTable2Value(string tablename, string IDname, int value)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReseedTable(string tablename, string IDname)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReseedPatientTable()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FinishWriter()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutMigrationData(IUserSettings settings)
        {
        }

        /// <summary>
        /// The size figures are returned as double values.
        /// </summary>
        public double MaxDatabaseSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0;
            }
        }

        public double DatabaseSizeFreeDiskSpace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0;
            }
        }

        public double SpaceFactor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0;
            }
        }

    }

}
