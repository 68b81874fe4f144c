/*
 * Holds one registration record as public fields: ids, a person's names and identifier, the
 * dealer, the address, image references and flags. The constructor gives every field a default.
 */
using System;

using Android.Util;
using Android.App;

namespace SIMRegister
{
    [Serializable]
    public class SimInfo
    {
        public int id;
        public int telcoId;
        public string surname;
        public string dealer;
        public string firstname;
        public string identifier; // cmnd hay ho chieu
        public string simid; // dau so
        public string address;
        public string imgSim;
        public string imgFace;
        public string imgIdentifier;
        public int isSimVip;
        public int isSimOld;
        public bool isChecked;

        /// <summary>
        /// Strings start empty rather than null, so a new record can be saved or shown before every
        /// field is filled. Ids and int flags start at 0.
        /// </summary>
        public SimInfo ()
        {
            id = 0;
            telcoId = 0;
            dealer = "";
            surname = "";
            firstname = "";
            identifier = "";
            simid = "";
            address = "";
            imgSim = "";
            imgFace = "";
            imgIdentifier = "";
            isSimVip = 0;
            isSimOld = 0;
            isChecked = false;
        }
    }
}
