/*
 * Gives the app one SQLite connection to simregister.db in the app's external files directory,
 * copying that file from a bundled asset of the same name on first use. Callers get the helper
 * through Instance, then list, count, insert, update or delete rows of the simregister table. Each
 * of these calls holds the same static lock that Instance uses. Listing and counting match rows by
 * dealer, while the existence check, update and delete match by id. Two private methods copy
 * SimRegDAO rows into SimInfo objects field by field.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SQLite;
using SIMRegister;

namespace SIMRegister
{
    /// <summary>
    /// Single shared connection to simregister.db; reads, insert, update and delete are
    /// serialized through collisionLock.
    /// </summary>
    public class SqliteHelper
    {
        private static SqliteHelper instance;
        private SQLiteConnection database;

        /// <summary>
        /// The lock is static so that one object guards both creating the instance and every
        /// database call; a per-instance lock could not protect the null check in Instance.
        /// </summary>
        private static Object collisionLock = new Object();

        /// <summary>
        /// The null check is under collisionLock, so only one helper and connection is created.
        /// </summary>
        public static SqliteHelper Instance {
            get {
                lock (collisionLock) {
                    if (instance == null) {
                        instance = new SqliteHelper ();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get a helper, and this runs under collisionLock.
        /// </summary>
        private SqliteHelper ()
        {
            var sqliteFilename = "simregister.db";

            string documentsPath = Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
            string dbPath = Path.Combine (documentsPath, sqliteFilename);

            // The asset is copied only when no file exists at dbPath, so rows saved on the device
            // are not overwritten by the bundled copy on later starts.
            if (!File.Exists (dbPath)) {
                using (var br = new BinaryReader(Android.App.Application.Context.Assets.Open(sqliteFilename)))
                using (var bw = new BinaryWriter(new FileStream(dbPath, FileMode.Create))) {
                    byte[] buffer = new byte[2048];
                    int length = 0;

                    // Read returns 0 at the end of the asset. For a 5000-byte asset the loop
                    // writes 2048, 2048 and then 904 bytes; passing length keeps stale bytes from
                    // the last partial buffer out of the file.
                    while ((length = br.Read(buffer, 0, buffer.Length)) > 0) {
                        bw.Write(buffer, 0, length);
                    }
                }
            }

            // The connection opens after the copy, so it sees the seeded file rather than starting
            // an empty database.
            database = new SQLiteConnection (dbPath, true);
        }

        public List<SimRegDAO> getAllSimInfosOfDealer (string _dealer)
        {
            lock (collisionLock) {
                // Returns the newest rows first by create_datetime; a dealer with no rows gives an
                // empty list.
                var strquery = "SELECT * FROM 'simregister' WHERE dealer=? ORDER BY create_datetime DESC";

                List<SimRegDAO> result = database.Query<SimRegDAO> (strquery, _dealer);

                return result;
            }
        }

        public int getCountOfSavedSimOfDealer (string _dealer)
        {
            lock (collisionLock) {
                // Counts by loading every matching row and taking the list length.
                var strquery = "SELECT * FROM 'simregister' WHERE dealer=?";

                List<SimRegDAO> result = database.Query<SimRegDAO> (strquery, _dealer);

                if (result == null) {
                    return 0;
                }

                return result.Count;
            }
        }

        public void insertSimInfoToDatabase (SimRegDAO simDAO)
        {
            // id is left out of the column list, so the new row's id comes from the table, not
            // from simDAO.id.
            var strquery = "INSERT INTO 'simregister' (telcoId, dealer, surname, firstname, identifier, simid, address, imgSim, imgFace, imgIdentifier, isSimVip, isSimOld, create_datetime)" +
                           " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

            lock (collisionLock) {
                database.Execute (strquery,
                              simDAO.telcoId, simDAO.dealer, simDAO.surname, simDAO.firstname, simDAO.identifier, simDAO.simid,
                              simDAO.address, simDAO.imgSim, simDAO.imgFace, simDAO.imgIdentifier, simDAO.isSimVip, simDAO.isSimOld, simDAO.create_datetime);
            }
        }

        public void updateSimInfoToDatabase (SimRegDAO simDAO)
        {
            // Placeholders are bound by position, so the argument order below must match this
            // column order, with id last for the WHERE clause.
            var strquery = "UPDATE 'simregister' SET telcoId = ?, surname = ?, firstname = ?, identifier = ?, simid = ?, " +
                           "address = ?, imgSim = ?, imgFace = ?, imgIdentifier = ?, isSimVip = ?, isSimOld = ?, " +
                           "dealer = ?, create_datetime = ? where id = ?";

            lock (collisionLock) {
                // If no row has simDAO.id, nothing changes and no error is raised here, because
                // the affected-row count from Execute is discarded.
                database.Execute (strquery,
                              simDAO.telcoId, simDAO.surname, simDAO.firstname, simDAO.identifier, simDAO.simid, 
                              simDAO.address, simDAO.imgSim, simDAO.imgFace, simDAO.imgIdentifier, simDAO.isSimVip, simDAO.isSimOld,
                              simDAO.dealer, simDAO.create_datetime, simDAO.id);
            }
        }

        public int checkSimExisted (SimRegDAO simDAO)
        {
            lock (collisionLock) {
                // Returns how many rows have simDAO.id, so a nonzero result means the record is
                // stored.
                var strquery = "SELECT * FROM 'simregister' WHERE id = ?";

                List<SimRegDAO> result = database.Query<SimRegDAO> (strquery, simDAO.id);

                if (result == null) {
                    return 0;
                }

                return result.Count;
            }
        }

        public void deleteSimInfoFromDatabase (SimRegDAO simDAO)
        {
            var strquery = "DELETE FROM 'simregister' WHERE id = ?";
            lock (collisionLock) {
                // Deleting an id that has no row changes nothing.
                database.Execute (strquery, simDAO.id);
            }
        }

        /// <summary>
        /// Copies every mapped column except create_datetime, which SimInfo has no field for;
        /// isChecked keeps its false default.
        /// </summary>
        private SimInfo _convertSimDAOToSimInfo (SimRegDAO simDAO)
        {
            SimInfo simInfo = new SimInfo ();
            simInfo.id = simDAO.id;
            simInfo.telcoId = simDAO.telcoId;
            simInfo.dealer = simDAO.dealer;
            simInfo.surname = simDAO.surname;
            simInfo.firstname = simDAO.firstname;
            simInfo.identifier = simDAO.identifier;
            simInfo.simid = simDAO.simid;
            simInfo.address = simDAO.address;
            simInfo.imgSim = simDAO.imgSim;
            simInfo.imgFace = simDAO.imgFace;
            simInfo.imgIdentifier = simDAO.imgIdentifier;
            simInfo.isSimVip = simDAO.isSimVip;
            simInfo.isSimOld = simDAO.isSimOld;

            return simInfo;
        }

        /// <summary>
        /// A null input gives an empty list rather than null, so callers can iterate the result
        /// without checking.
        /// </summary>
        private List<SimInfo> _convertListSimDAOToListSimInfo (List<SimRegDAO> listSimDAO)
        {
            List<SimInfo> listSimInfo = new List<SimInfo> ();

            if (listSimDAO != null) {
                foreach (SimRegDAO simDAO in listSimDAO) {
                    listSimInfo.Add (this._convertSimDAOToSimInfo (simDAO));
                }
            }

            return listSimInfo;
        }
    } 
}
