/*
 * Row model for one SIM registration stored through sqlite-net. It holds the telco, dealer,
 * customer details, SIM id, flags kept as ints, the address, three image paths and a numeric
 * creation time.
 */
using System;
using SQLite;

namespace SIMRegister
{
    public class SimRegDAO 
    {
        /// <summary>
        /// SQLite assigns the key on insert because of AutoIncrement.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int telcoId { get; set; }
        public string dealer { get; set; }
        public string surname { get; set; }
        public string firstname { get; set; }
        public string identifier { get; set; }
        public string simid { get; set; }
        public int isSimVip { get; set; }
        public int isSimOld { get; set; }
        public string address { get; set; }
        public string imgSim { get; set; }
        public string imgFace { get; set; }
        public string imgIdentifier { get; set; }
        public long create_datetime { get; set; }

        public String server_create_time;

        public bool isChecked;

        public SimRegDAO()
        {

        }
    }
}
