/*
 * Binds a list of SIM registration records to list rows, each showing the SIM number, the customer
 * name, the creation time and a check box. Each row's check box carries its position in its Tag.
 * When the box is toggled, a listener writes the new state into the hosting SIMList activity's
 * simsList at that position. It then enables the submit button only while at least one record is
 * checked. The adapter and the activity must share the same list instance, which SIMList ensures
 * by passing its own simsList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace SIMRegister
{
    public class CheckBoxAdapter : BaseAdapter<SimRegDAO>
    {
        private Android.App.Activity activity;
        private List<SimRegDAO> data;

        public CheckBoxAdapter(Android.App.Activity activity, List<SimRegDAO> data)
        {
            this.activity = activity;
            this.data = data;
        }

        public override SimRegDAO this[int position] { get { return data[position]; } }
        public override int Count { get { return data.Count(); } }
        /// <summary>
        /// The item id is the record's own id field, not its position.
        /// </summary>
        public override long GetItemId(int position) { return data[position].id; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // Android hands back a recycled row when one is available, so a new row is inflated
            // only when none is given.
            if (view == null)
            {
                 view = activity.LayoutInflater.Inflate(Resource.Layout.SimList_CellRow, null);
            }
            SimRegDAO simData = data[position];

            view.FindViewById<TextView>(Resource.Id.simList_CellSimNo).Text = simData.simid;
            view.FindViewById<TextView>(Resource.Id.simList_CellCustName).Text = simData.firstname + " " + simData.surname;
            // create_datetime holds Unix seconds. It is converted to local time and shown as a
            // 12-hour clock time followed by day/month/year.
            string strCurrentDate = SharedData.Instance.FromUnixTimeStamp (simData.create_datetime).ToString ("hh:mm:ss dd/MM/yyyy");
            view.FindViewById<TextView>(Resource.Id.simList_CellTimeStamp).Text = strCurrentDate;

            CheckBox checkBox = view.FindViewById<CheckBox>(Resource.Id.simList_CellCheckbox);
            // The position is stored on the check box so the listener, which has no other link to
            // the row, can find the record.
            checkBox.Tag = position;
            // The old listener is detached first so that restoring a recycled row's state does not
            // fire it and write this value into another record's isChecked.
            checkBox.SetOnCheckedChangeListener(null);
            checkBox.Checked = simData.isChecked;
            checkBox.SetOnCheckedChangeListener(new CheckedChangeListener(activity));

            return view;
        }

        private class CheckedChangeListener : Java.Lang.Object, Android.Widget.CompoundButton.IOnCheckedChangeListener
        {

            private Android.App.Activity activity;

            public CheckedChangeListener(Android.App.Activity activity)
            {
                this.activity = activity;
            }

            public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
            {
                // This reads back the Tag set in GetView. Because the activity is cast to SIMList,
                // the adapter works only when hosted by that activity.
                int position = (int) buttonView.Tag;
                SIMList simList = (SIMList) activity;
                SimRegDAO simData = simList.simsList[position];
                simData.isChecked = isChecked;

                bool isThereAnyChecked = false;
                // The scan stops at the first checked record found.
                foreach (SimRegDAO sim in simList.simsList) {
                    if (sim.isChecked) {
                        isThereAnyChecked = true;
                        break;
                    }
                }

                Button btnSubmit = activity.FindViewById<Button> (Resource.Id.btnSubmitList);
                if (isThereAnyChecked)
                    btnSubmit.Enabled = true;
                else
                    btnSubmit.Enabled = false;
            }
        }
    }
}
